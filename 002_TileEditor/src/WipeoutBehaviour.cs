using UnityEngine;

/// <summary>
/// The wiped-out state the stage puts the contestant in (PlayerBehaviour.eWipeout). Entering it
/// tells the scorers on the character (EnterWipeoutState). Once the replay of the fall has played
/// out, the contestant, live again below the course, reports the wipe-out once more, which ends the
/// replay state.
/// </summary>
public class WipeoutBehaviour : StateBehaviour
{
	bool m_replayed;

	public override void EnterState()
	{
		base.EnterState();
		m_replayed = false;
		SendMessageUpwards("EnterWipeoutState", SendMessageOptions.DontRequireReceiver);
	}

	public void Update()
	{
		if (Replay.Playing)
		{
			m_replayed = true;
		}
		else if (m_replayed)
		{
			CheckForOutOfWorldWipeout();
		}
	}
}
