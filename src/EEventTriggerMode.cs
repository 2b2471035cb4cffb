/// <summary>
/// Which contact callback makes a StageEventTrigger raise its event.
/// </summary>
public enum EEventTriggerMode
{
    OnTriggerEnter,
    OnTriggerStay,
    OnTriggerExit,
    OnColliderEnter,
    OnColliderStay,
    OnColliderExit
}
