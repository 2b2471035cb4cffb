/// <summary>
/// Receives the named inputs that the gestures recognise.
/// </summary>
public interface IUserInput
{
    void HandleInput(string inputName, float value);
}
