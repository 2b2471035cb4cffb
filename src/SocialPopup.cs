using UnityEngine;
using System;

public class SocialPopup : MonoBehaviour
{
	// Event for handling when the popup closes that passes if the popup was yes and the social network
	public event Action<bool, SocialNetwork> popupClosed;
	
	// Sprite text object that displays the message
	[SerializeField]private SpriteText m_MessageText;
	// Sprite text object that display the prompt
	[SerializeField]private SpriteText m_PromptText;
	
	// Message string
	private string m_Message;
	// Network
	private SocialNetwork m_Network;
	
	// Event to call when posting is completed
	private Action<bool, SocialNetwork> m_postCompletion;
	
	// Flag indicating that the Yes button was pressed
	private bool m_pressedYes = false;
	
	// Set the post completion event
	/// <summary>
	/// Assigns a post completion function to this popup
	/// </summary>
	/// <param name='_postCompletion'>Post completion event to call on completion</param>
	public void SetPostCompletion(Action<bool, SocialNetwork> _postCompletion)
	{
		// set internal variables
		m_postCompletion = _postCompletion;
	}
	
	// Set the message
	/// <summary>
	/// Sets the message to display.
	/// </summary>
	/// <param name='net'>Social network</param>
	/// <param name='msg'>Message to display</param>
	public void SetMessage(SocialNetwork net, string msg)
	{
		// Moves the whole hierarchy onto the UI layer so the popup renders with the other UI
		// elements.
		Utils.SetLayerRecursively(gameObject, LayerMask.NameToLayer("UI"));
		
		// set internal network variable
		m_Network = net;
		
		// set message
		m_Message = msg;
		
		// set text
		if(m_MessageText != null)
		{
			UI.SetText(m_MessageText, msg, false);
		}
		
		// Either text object may be left unassigned; each is filled only when present.
		if(m_PromptText != null)
		{
			UI.SetText(m_PromptText, SocialSettings.Instance.GetPrompt(net), false, true);
		}
	}
	
	// Handle when player posts
	private void Yes()
	{
		// Stays null when no completion callback is set, so PostMessage receives no callback at
		// all.
		Action<bool> onPostCompletion = null;
		if(m_postCompletion != null)
		{
			// assign post completion for closing the popup
			PostCompletionHandler handler = new PostCompletionHandler(m_Network, m_postCompletion);
			// The bound handler captures the network at press time, so the callback never touches
			// this popup after it is destroyed.
			onPostCompletion = handler.OnPostCompletion;
		}
		
		// post the message
		if(!Social.Instance.PostMessage(m_Network, m_Message, onPostCompletion))
		{
			// handle error
			Debug.Log("Failed to start posting");
			
			// call post completion event
			if(m_postCompletion != null)
				m_postCompletion(false, m_Network);
		}
		
		// indicate that yes was pressed
		m_pressedYes = true;
		    
		// Setting the flag after PostMessage is fine because popupClosed only fires once the
		// delayed close runs, so listeners always see the final value. Closing does not wait for
		// the post to finish; the completion callback may arrive after the popup is destroyed,
		// which is why the handler holds its own copy of the network and callback.
		Invoke("ClosePopup", UI.HandleButtonPress());
	}
	
	// Handle when player closes without posting
	private void No()
	{
		// post completion event
		if(m_postCompletion != null)
			m_postCompletion(false, m_Network);
		
		// indicate that yes was not pressed
		m_pressedYes = false;
		
		// The failure report goes out right away, before the close delay and animation.
		Invoke("ClosePopup", UI.HandleButtonPress());
	}
	
    // Close the popup
    private void ClosePopup()
    {
		// Two delays in sequence: first the button press delay, then the reverse animation length,
		// before the popup destroys itself.
		Invoke("_closePopup", Anim.Reverse(gameObject));
    }
	
	// Closes the popup and invokes the popupClosed event
	private void _closePopup()
	{
		// call the popup closed event
		if(popupClosed != null)
			popupClosed(m_pressedYes, m_Network);
		
		// destroy the popup
		UnityEngine.Object.Destroy(gameObject);
	}
	
	// Forwards the posting result together with the network it was posted to
	private class PostCompletionHandler
	{
		// Network
		private SocialNetwork m_Network;
		// Event to call when posting is completed
		private Action<bool, SocialNetwork> m_postCompletion;
		
		public PostCompletionHandler(SocialNetwork _Network, Action<bool, SocialNetwork> _postCompletion)
		{
			m_Network = _Network;
			m_postCompletion = _postCompletion;
		}
		
		public void OnPostCompletion(bool _success)
		{
			if(m_postCompletion != null)
				m_postCompletion(_success, m_Network);
		}
	}
}
