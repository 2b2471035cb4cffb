/*
 * Pauses the required AudioSource while Replay reports that a replay is playing and calls Play
 * when it stops, subscribing in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

[RequireComponent( typeof( AudioSource ) )]
[AddComponentMenu("Audio/PauseAudioDuringReplay")]
public class PauseAudioDuringReplay : MonoBehaviour {
	
	void Awake() {
		Replay.OnReplayPlaying += OnReplayPlaying;
	}
	private void OnDestroy() {
		Replay.OnReplayPlaying -= OnReplayPlaying;
	}
	
	// Pause audio while a replay is playing
	void OnReplayPlaying( bool _playing ) {
		if( _playing ) {
			audio.Pause();
		} else {
			audio.Play();
		}
	}
}
