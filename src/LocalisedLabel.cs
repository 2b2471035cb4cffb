/*
 * Sets the SpriteText to the localised string for m_stringID on Awake, and runs in edit mode too,
 * so the editor shows the same text.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteText))]
[ExecuteInEditMode]
public class LocalisedLabel : MonoBehaviour
{
	public string 	m_stringID;
	
	// Use this for initialization
	void Awake ()
	{
		SpriteText spriteText = GetComponent<SpriteText>();
		spriteText.Text = Language.Get(m_stringID);
	}
}
