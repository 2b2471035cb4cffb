/*
 * Keeps the screen orientation in line with the Android system auto-rotate setting. Init creates a
 * GameObject that persists across scene loads, and the setting is read at Start and again on each
 * resume. When the system setting is off, the screen is locked to landscape. When it is on,
 * Unity's AutoRotation is used.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{
	/// <summary>
	/// Each call creates another GameObject with this component.
	/// </summary>
	public static void Init() {
		var instance = new GameObject("AutoRotation");
		instance.AddComponent<AutoRotation>();
	}

	void Awake() {
		DontDestroyOnLoad(gameObject);
	}
	
	void Start() {
		SetupAutoRotation();
	}
	
	/// <summary>
	/// Runs only on resume (false), so a change made to the system setting while the app was in the
	/// background is picked up.
	/// </summary>
	void OnApplicationPause(bool _pause) {
		if (!_pause) {
			SetupAutoRotation();
		}
	}
	
	void SetupAutoRotation() {
		using (AndroidJavaClass systemClass = new AndroidJavaClass("android.provider.Settings$System")) {
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				
				if (systemClass == null) {
					Debug.Log("Unable to get 'android.provider.Settings$System'", this);
					return;
				}
				
				if (playerClass == null) {
					Debug.Log("Unable to get 'com.unity3d.player.UnityPlayer'", this);
					return;
				}
				
				var playerActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
				
				if (playerActivity == null) {
					Debug.Log("Unable to get 'currentActivity'", this);
					return;
				}
				
			   var contentResolver = playerActivity.Call<AndroidJavaObject>("getContentResolver");
				
				if (contentResolver == null) {
					Debug.Log("Unable to get content resolver", this);
					return;
				}
				
				var rotationSetting = systemClass.GetStatic<string>("ACCELEROMETER_ROTATION");
				// Settings.System.getInt returns the stored ACCELEROMETER_ROTATION value, and 0
				// means system auto-rotate is off.
				var value = systemClass.CallStatic<int>("getInt", contentResolver, rotationSetting);
				
				if (value == 0) {
					// Accelerometer rotation is turned OFF - maybe we're on a Nexus 7
					
					var screenOrientation = Screen.orientation;
					// LandscapeRight is kept if already current; any other orientation, portrait
					// included, becomes LandscapeLeft.
					switch(screenOrientation) {
					case(ScreenOrientation.LandscapeRight):
						Screen.orientation = ScreenOrientation.LandscapeRight;
						break;
					default:
						Screen.orientation = ScreenOrientation.LandscapeLeft;
						break;
					}                    
					
				} else {
					//Seems to be enabled, just do normal (AutoRotation)
					
					Screen.orientation = ScreenOrientation.AutoRotation;
					
				}
				
			}
		}
	}
}
