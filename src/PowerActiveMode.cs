/// <summary>
/// eTimed powers are fired from the HUD's button, last a while and then cool down; ePassive ones
/// always apply and only show their effect when they come into play.
/// </summary>
public enum PowerActiveMode
{
    eTimed,
    ePassive
}
