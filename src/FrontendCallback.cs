/*
 * Button handler that switches the FrontendManager to TargetPage.
 */
using UnityEngine;


public class FrontendCallback : MonoBehaviour
{
    public FrontendManager.ePages TargetPage;


    public void OnButtonClick()
    {
        FrontendManager.Instance.SetState( TargetPage );
    }
}
