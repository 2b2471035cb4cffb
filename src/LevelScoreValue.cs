using UnityEngine;

/// <summary>
/// The points for each landing, trick and feat of the course, kept on the GameManager object
/// where the scorers look them up.
/// </summary>
public class LevelScoreValue : MonoBehaviour
{
    // Landings and hits (ImpactScores); impactScore grows with each hit of one wipeout.
    public int impactScore;
    public int facePlantScore;
    public int headbangerScore;
    public int splatScore;
    public int gutbusterScore;
    public int rearendScore;
    public int splitsScore;
    public int swandiveScore;
    public int feetFirstScore;
    public int bellyFlopScore;
    public int backbreakerScore;
    public int cannonballScore;
    public int starfishScore;

    // Tricks in the air (SpinScores); spinScore grows with each half turn.
    public int spinScore;
    public int reversalScore;

    // The course (LevelScores).
    public int obstacleClearedScore;
    public int dryRunScore;
    public int perfectRunScore;
    public int bounceComboScore;
    public int foldScore;

    // Distance run (points per unit) and time in the air (points per second past minAirtime).
    public float progressScore;
    public float minAirtime;
    public float airtimeScore;

    public int GetProgressScore(float distance)
    {
        return (int)(distance * progressScore);
    }

    public int GetAirtimeScore(float airtime)
    {
        return airtime < minAirtime ? 0 : (int)((airtime - minAirtime) * airtimeScore);
    }
}
