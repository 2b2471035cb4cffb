/*
 * Additively loads the scene named "game" when this component starts.
 */
using UnityEngine;

public class LoadGameScene : MonoBehaviour {

	void Start () {
		Application.LoadLevelAdditive("game");
	}
	
	void Update () {
	}


}
