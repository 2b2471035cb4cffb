/*
 * StartLoading plays the loading animation and moves the named front-end background under this
 * object, so it is carried along with the loading screen kept by DisplayLoadingScreen. StartGame
 * starts the scene load through FrontendManager, removes the back button and switches to the loop
 * clip.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour 
{
	[SerializeField]private AnimationClip m_loopAnimation;

	[SerializeField] private string m_FrontendBGName;
	

	// Use this for initialization
	void Awake () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	public void StartLoading()
	{
		animation.Play();
		// Find returns null if no active object has this name.
		GameObject frontEndRoot = GameObject.Find(m_FrontendBGName);
		frontEndRoot.transform.parent = transform;
	}
	
	private void StartGame()
	{
		FrontendManager.Instance.LoadGame();
		Destroy(FrontendManager.Instance.BackButton);
		animation.Play(m_loopAnimation.name);
	}

}
