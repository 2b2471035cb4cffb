/*
 * Sends replay server traffic through a single WWW request at a time: downloading a replay,
 * creating an entry, posting replay data and posting a JPEG picture. Each operation starts a
 * coroutine that replaces m_replayRequest. IsDone, Progress, ReplayData, ReplayId and Error all
 * read that current request, so starting a new operation hides the previous one's result. Awake
 * switches to the production URL when m_useProdServer is set.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using UnityEngine;

public class ReplayTransfer : MonoBehaviour {
	public bool m_useProdServer;

	public string m_serverUrl = "http://localhost/";
	public string m_prodServerUrl = "http://www.replayhost.example/replay-app/";

	WWW m_replayRequest;

	string m_facebookUserId;
	string m_lastCreatedReplayId;

	public void Awake () {
		if(m_useProdServer) {
			m_serverUrl = m_prodServerUrl;
		}
	}

	public bool IsDone {
		get {
			if (m_replayRequest != null)
            {
				return m_replayRequest.isDone;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Converts WWW progress to a whole percentage, for example 0.456 becomes 45. It reads 0 when
	/// there is no request.
	/// </summary>
	public int Progress {
		get {
			if (m_replayRequest != null) {
				return (int) (m_replayRequest.progress * 100);
			}
			return 0;
		}
	}

	public byte[] ReplayData {
		get {
			if (m_replayRequest != null) {
				return m_replayRequest.bytes;
			}
			return null;
		}
	}

	/// <summary>
	/// The response body as text. It holds the created id after CreateReplayEntry finishes.
	/// </summary>
	public string ReplayId {
		get {
			if (m_replayRequest != null) {
				return m_replayRequest.text;
			}
			return null;
		}
	}
	
	public string Error {
		get {
			if (m_replayRequest != null) {
				return m_replayRequest.error;
			}
			return null;
		}
	}

	/// <summary>
	/// StartCoroutine runs the coroutine up to its first yield at once, so m_replayRequest is
	/// already the new request when this returns.
	/// </summary>
	public void DownloadReplay (string replayId) {
		StartCoroutine("GetReplayData", replayId);
	}
	
	IEnumerator GetReplayData (string replayId) {
		m_replayRequest = new WWW(m_serverUrl + "getReplay.php?replayId=" + replayId);
		yield return m_replayRequest;
	}

	public void CreateReplayEntry () {
		StartCoroutine("PrecreateReplay");
	}

	IEnumerator PrecreateReplay () {
		m_replayRequest = new WWW(m_serverUrl + "createReplayEntry.php");
		yield return m_replayRequest;
	}

	public void UploadReplay (string facebookUserId, byte[] content) {
		m_facebookUserId = facebookUserId;
		// Callers upload as soon as the entry request is done, so its answer is the id just created.
		m_lastCreatedReplayId = ReplayId;
		StartCoroutine("PostReplay", content);
	}
	
	IEnumerator PostReplay (byte[] content) {
		WWWForm postForm = new WWWForm();
		postForm.AddBinaryData("rawData", content);
		string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		// The whole URL, including the local time, is escaped with EscapeUriString, so the space
		// in the timestamp is sent as %20.
		m_replayRequest = new WWW(Uri.EscapeUriString(m_serverUrl + "postReplay.php" + "?replayId=" + m_lastCreatedReplayId + "&facebookId=" + m_facebookUserId + "&time=" + time), postForm);
		yield return m_replayRequest;
	}
	
	/// <summary>
	/// Clearing the request makes IsDone false and every result null while the picture loads and
	/// encodes.
	/// </summary>
	public void UploadPicture (string filepath) {
		m_replayRequest = null;
		StartCoroutine("LoadPicture", filepath);
	}
	
	public IEnumerator LoadPicture (string filepath) {
		m_replayRequest = null;
		
		WWW www = new WWW("file://" + filepath);
		yield return www;
		
		// Halves each dimension with caps of 512 by 384. For example, a 2048x1536 source becomes
		// 512x384 and an 800x600 source becomes 400x300.
		// Each read of www.texture makes a new texture, so it is read once and destroyed once scaled.
		Texture2D source = www.texture;
		Texture2D tex = ScaleTexture( source, Mathf.Min(source.width / 2, 512), Mathf.Min(source.height / 2, 384) );
		Destroy(source);
		
		// Encodes at quality 80 and yields each frame until the encoder reports it is done.
		JPGEncoder jpgEncoder = new JPGEncoder(tex, 80);
		
		jpgEncoder.doEncoding();
		
		while(!jpgEncoder.isDone) {
			yield return null;
		}
		
		WWWForm postForm = new WWWForm();
		postForm.AddBinaryData("rawData", jpgEncoder.GetBytes());
		
		m_replayRequest = new WWW(m_serverUrl + "postPicture.php", postForm);
		print("SENDDDDD");
		yield return m_replayRequest;
		
		// Runs after the upload finishes. It releases the file loader and the scaled texture, then
		// deletes the local picture file.
		www.Dispose();
		Destroy(tex);
		File.Delete(filepath);
		yield return null;
	}

	/// <summary>
	/// incX reduces to 1 / targetWidth, so each output pixel is sampled at normalized coordinates
	/// (column / width, row / height). The index px gives column px % width and row px / width. For
	/// example, with width 400 and height 300, px 401 samples (0.0025, 1/300). GetPixels(0) covers
	/// only the top mip level, which has width × height pixels.
	/// </summary>
	Texture2D ScaleTexture (Texture2D source, int targetWidth, int targetHeight) {
		Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
		Color[] rpixels = result.GetPixels(0);
		float incX = ((float) 1 / source.width) * ((float) source.width / targetWidth);
		float incY = ((float) 1 / source.height) * ((float) source.height / targetHeight);
		
		for(int px = 0; px < rpixels.Length; px++)
		{
			rpixels[px] = source.GetPixelBilinear(incX * ((float) px % targetWidth),
				incY * Mathf.Floor(px / targetWidth));
		}
		result.SetPixels(rpixels, 0);
		result.Apply();
		
		return result;
	}
}
