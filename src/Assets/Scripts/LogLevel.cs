/// <summary>
/// Picks between Debug.Log and Debug.LogError inside TraceLog.Log.
/// </summary>
public enum LogLevel
{
    Trace,
    Error
}
