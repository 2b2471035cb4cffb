/*
 * Builds the legal page's scroll list at start. It adds a title item, joins every paragraph into a
 * single text item separated by blank lines, and adds a version item. All three are tinted with
 * m_textColour. The back button is then shown and the list scrolled.
 */
using UnityEngine;

public class LegalMenu : UIPage
{
	public string		m_titleLoc;
	public string[]		m_paragraphLoc;
	public GameObject	m_titlePrefab;
	public GameObject	m_paragraphPrefab;
	public GameObject	m_versionNumber;
	public UIScrollList	m_scroller;
	public Color		m_textColour;


	// Use this for initialization
	void Start ()
	{	
		GameObject granularItemObj = Instantiate(m_titlePrefab) as GameObject;
		SpriteText spriteText = granularItemObj.GetComponentInChildren<SpriteText>();		
		spriteText.Text = "\n" + Language.Get(m_titleLoc) + "\n";
		spriteText.Color = m_textColour;
		m_scroller.AddItem(granularItemObj);
		
		string fullText = string.Empty;
		
		foreach (string text in m_paragraphLoc)
		{
			// Every paragraph, including the last, is followed by two newlines.
			fullText += Language.Get(text) + "\n\n";
		}
			
		granularItemObj = Instantiate(m_paragraphPrefab) as GameObject;
		spriteText = granularItemObj.GetComponentInChildren<SpriteText>();
		spriteText.Text = fullText;		
		spriteText.Color = m_textColour;
		m_scroller.AddItem(granularItemObj);		
		
		// The version item keeps its prefab text; only its colour changes.
		granularItemObj = Instantiate(m_versionNumber) as GameObject;
		spriteText = granularItemObj.GetComponentInChildren<SpriteText>();		
		spriteText.Color = m_textColour;
		m_scroller.AddItem(granularItemObj);
		
		ShowBackButton(true,false);
		// Jumps to position 0.4, then scrolls to the first item over one second.
		m_scroller.ScrollListTo(0.4f);
		m_scroller.ScrollToItem(0,1.0f);
	}
}
