/// <summary>
/// How steady the player stands; eNone means no override.
/// </summary>
public enum BalanceState
{
    eNone,
    eStable,
    eUnsteady
}
