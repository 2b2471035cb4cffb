/// <summary>
/// Data that saves itself to PlayerPrefs and loads itself back, under keys that start with rootKey.
/// </summary>
public interface ISerializable
{
    void Serialize(string rootKey);
    void Deserialize(string rootKey);
}
