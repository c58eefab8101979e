using UnityEngine;

/// <summary>
/// Android Bridge.
/// </summary>
public class LoggerBridge : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Takes one string, the shape UnitySendMessage calls need, and writes it to the Unity log.
    /// </summary>
    public void doLog(string msg)
    {
        Debug.Log(msg);
    }
}
