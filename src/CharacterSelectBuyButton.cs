using UnityEngine;

/// <summary>
/// A buy button of the character and hat panels: it comes and goes with its Button clips and shows
/// the icon of the item it buys.
/// </summary>
public class CharacterSelectBuyButton : MonoBehaviour
{
    public Renderer m_icon;

    /// <summary>
    /// Shows or hides the button with its enter or exit clip, or at once when immediate (or when it
    /// has no clips).
    /// </summary>
    public static void ShowBuyButton(GameObject go, bool show, bool immediate = false)
    {
        Button button = go.GetComponent<Button>();
        if (immediate || button == null)
        {
            go.SetActiveRecursively(show);
        }
        else if (show)
        {
            go.SetActiveRecursively(true);
            button.PlayEnterAnim();
        }
        else
        {
            button.PlayExitAnim(true);
        }
    }

    public static void HideBuyButton(GameObject go)
    {
        ShowBuyButton(go, false);
    }

    public void SetShopItem(ItemDataBank.ShopItem item)
    {
        m_icon.material = item.IconMaterial;
    }
}
