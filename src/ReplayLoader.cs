/*
 * Creates the achievement and game managers from their prefabs if no instances exist, then asks
 * the ReplayTransfer on the same object to download replay "110". Update polls the download. A
 * valid replay is passed to GameManager, after which the game scene is loaded additively and this
 * loader destroys itself.
 */
using UnityEngine;
using System.IO;

public class ReplayLoader : MonoBehaviour {
	public GameObject m_GameManager;
	public GameObject m_AchievementManager;

	private ReplayTransfer m_replayTransfert;

	// Use this for initialization
	void Start () {
		m_replayTransfert = GetComponent<ReplayTransfer>();

		if(!AchievementManager.Instance)
		{
			Instantiate(m_AchievementManager);
		}

		if (!GameManager.Instance)
		{
			Instantiate (m_GameManager);
		}

		LoadReplay("110");
	}

	void LoadReplay (string replayId) {
		m_replayTransfert.DownloadReplay(replayId);
	}

	void Update () {
		if (m_replayTransfert.IsDone) { 
			if (m_replayTransfert.Error == null) {
				MemoryStream stream = new MemoryStream(m_replayTransfert.ReplayData);
				if (ReplaySystem.Load(stream, null)) {
					// ReplaySystem.Load reads from the stream, so the position is reset to 0
					// before the whole buffer is copied out for GameManager.
					byte[] data = new byte[stream.Length];
					stream.Position = 0;
					stream.Read(data, 0, (int) stream.Length);
					if (GameManager.Instance.SetLoadReplayData(data, false))
                    {
						Application.LoadLevelAdditive("game");
						Destroy(gameObject);
					}
					else
                    {
						Debug.LogError("Failed to load replay", this);
					}
				}
				else
                {
					Debug.LogError("Failed to load replay", this);
				}
				stream.Close();
			}
			else {
				Debug.Log ("ERROR");
				Debug.Log (m_replayTransfert.Error);
			}
		}
	}
}
