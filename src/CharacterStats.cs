using UnityEngine;

/// <summary>
/// The character page's stats view: shows the current character's speed, agility and stamina
/// ratings each time the page changes character.
/// </summary>
public class CharacterStats : MonoBehaviour
{
    public SpriteText m_speed;
    public SpriteText m_agility;
    public SpriteText m_stamina;

    void OnCharacterChange()
    {
        CharacterAttributes attributes = GameManager.Instance.CurrentCharacter.m_attributes;
        m_speed.Text = attributes.m_speedRating.ToString();
        m_agility.Text = attributes.m_agilityRating.ToString();
        m_stamina.Text = attributes.m_staminaRating.ToString();
    }
}
