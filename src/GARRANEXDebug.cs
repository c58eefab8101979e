using UnityEngine;

/// <summary>
/// The project's logging front; hands on to Unity's Debug.
/// </summary>
public static class GARRANEXDebug
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }

    public static void LogErrorFormat(string format, params object[] args)
    {
        Debug.LogErrorFormat(format, args);
    }
}
