using UnityEngine;
 
public class LevelSelect : MonoBehaviour 
{
	[SerializeField]string 	levelToStart;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	/// <summary>
	/// Reached only by name, such as a button or message callback.
	/// </summary>
	private void StartGame()
	{
		Application.LoadLevel(levelToStart);
	}
}
