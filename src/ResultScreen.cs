/*
 * On start during a show, asks the show for the player's rank in the current round, using the
 * level's last time and type. Restart loads the main menu.
 */
using UnityEngine;

public class ResultScreen : MonoBehaviour
{
	// Use this for initialization
	void Start ()
    {
        if (GameManager.Instance.CurrentShow != null)
        {
            bool localPlayerFinishedFirst = true;

            LevelData level = GameManager.Instance.CurrentLevel;
            GameManager.Instance.CurrentShow.GetPlayerRankForRound(level.m_lastTime, level.m_type, ref localPlayerFinishedFirst);
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    void Restart()
    {
        Application.LoadLevel("MainMenu");
    }
}
