using UnityEngine;

public class KnockoutAttempts : MonoBehaviour
{
	[SerializeField]
	private string[]	m_attemptTextIds;
		
	// Use this for initialization
	void Awake ()
	{
		// Indexed by attempts used, so m_attemptTextIds needs one entry per possible attempt
		// count.
		GetComponentInChildren<SpriteText>().text = Language.Get(m_attemptTextIds[GameManager.Instance.CurrentLevel.m_numAttempts]);
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
