/// <summary>
/// Queue mode in which new messages are added to TTS queue.
///  Add    - new messages are added to end of queue.
///  Flush  - drop everything and start saying new messages immediately.
/// </summary>
public enum TTSQueueMode
{
    /// <summary>
    /// Flush is 0, so a default-initialized TTSQueueMode drops the queue.
    /// </summary>
    Flush = 0,
    Add = 1
}
