using UnityEngine;

/// <summary>
/// The wiped-out state the stage puts the contestant in (PlayerBehaviour.eWipeout). Entering it
/// tells the scorers on the character (EnterWipeoutState); a contestant put in this state in the
/// frame it is created (a loaded replay) tells them at its first Update, once their Start has run.
/// Once the replay of the fall has played out, the contestant, live again below the course,
/// reports the wipe-out once more, which ends the replay state.
/// </summary>
public class WipeoutBehaviour : StateBehaviour
{
	bool m_replayed;
	int m_createdFrame;
	bool m_tellScorers;

	public void Awake()
	{
		m_createdFrame = Time.frameCount;
	}

	public override void EnterState()
	{
		base.EnterState();
		m_replayed = false;
		m_tellScorers = Time.frameCount == m_createdFrame;
		if (!m_tellScorers)
		{
			SendMessageUpwards("EnterWipeoutState", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Update()
	{
		if (m_tellScorers)
		{
			m_tellScorers = false;
			SendMessageUpwards("EnterWipeoutState", SendMessageOptions.DontRequireReceiver);
		}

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
