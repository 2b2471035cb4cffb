/*
 * Drives a ReplayTransfer on the same GameObject from two IMGUI columns: the left creates a replay
 * entry and then uploads the typed text as UTF-8 bytes, and the right downloads a replay by id and
 * shows it as text. ReplayTransfer tracks only its latest request, so the flags decide which
 * column reads its status each frame. Uploading takes two steps: the entry request must finish
 * before UploadReplay takes its answer as the id. The upload's response text then replaces the
 * Replay Id field, so it can be downloaded straight away.
 */
using System;
using System.Text;
using UnityEngine;



/// <summary>
/// Debug GUI to exercise upload and download by hand.
/// </summary>
public class ReplayTransferSample : MonoBehaviour {

	/// <summary>
	/// Looked up in Start, so a ReplayTransfer must sit on the same GameObject or every button call
	/// throws.
	/// </summary>
	ReplayTransfer m_replayTransfer;
	string m_replayData = "Insert replay data";
	string m_facebookUserId = "userId";
	string m_replayId = "6";
	
	bool m_isUploading;
	bool m_isDownloading;
	bool m_isCreatingEntry;
	/// <summary>
	/// Set once the upload's response is copied, so later frames don't overwrite edits to the
	/// Replay Id field.
	/// </summary>
	bool m_replaydIdRetrieved;

	void Start () {
		m_replayTransfer = GetComponent<ReplayTransfer>();
	}
	
	void OnGUI () {
	
			GUILayout.BeginArea(new Rect(0, 0, 200, Screen.height));
			
			GUILayout.Label("FacebookUserId");
			m_facebookUserId = GUILayout.TextField(m_facebookUserId);

			GUILayout.Label("Replay Data");
			m_replayData = GUILayout.TextField(m_replayData);
			
			if (GUILayout.Button("Upload Replay"))
            {
				m_replayTransfer.CreateReplayEntry();
				m_isCreatingEntry = true;
				m_isDownloading = false;
				// Cleared so this upload's answer can be copied into the field again.
				m_replaydIdRetrieved = false;
			}
			
			// Once the entry exists, the upload starts under the id it answered; a failed entry
			// request is shown as the upload's error and nothing is uploaded.
			if (m_isCreatingEntry && m_replayTransfer.IsDone) {
				m_isCreatingEntry = false;
				m_isUploading = true;
				if (m_replayTransfer.Error == null) {
					UTF8Encoding encoding = new UTF8Encoding();
					m_replayTransfer.UploadReplay(m_facebookUserId, encoding.GetBytes(m_replayData));
				}
			}
			
			if (m_isUploading) {
				GUILayout.Label("Progress : " + m_replayTransfer.Progress + "%");
				if (m_replayTransfer.Error != null) {
					GUILayout.Label(m_replayTransfer.Error);
				}

				// ReplayId is read once, when the upload finishes.
				if (m_replayTransfer.IsDone && !m_replaydIdRetrieved) {
					m_replayId = m_replayTransfer.ReplayId;
					m_replaydIdRetrieved = true;
				}
			}
			
			GUILayout.EndArea();

			GUILayout.BeginArea(new Rect(Screen.width - 200, 0, 200, Screen.height));

			GUILayout.Label("Replay Id");
			m_replayId = GUILayout.TextField(m_replayId);
			
			if (GUILayout.Button("Download Replay"))
            {
				m_replayTransfer.DownloadReplay(m_replayId);
				m_isDownloading = true;
				// A download replaces the tracked request, so the upload column stops reading
				// status that is no longer its own.
				m_isUploading = false;
			}

			if (m_isDownloading)
            {
				GUILayout.Label("Progress : " + m_replayTransfer.Progress + "%");
				if (m_replayTransfer.IsDone)
                {
					if (m_replayTransfer.Error != null)
                    {
						GUILayout.Label(m_replayTransfer.Error);
					}
					else
                    {
						UTF8Encoding encoding = new UTF8Encoding();
						// Decoded as UTF-8, matching how the upload encoded the typed text.
						GUILayout.Label(encoding.GetString(m_replayTransfer.ReplayData));
					}
				}
			}
			
			GUILayout.EndArea();
	}
}
