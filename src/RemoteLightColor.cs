using UnityEngine;
using Unity.RemoteConfig;
using Managers;

public class RemoteLightColor : MonoBehaviour
{
    public Light thisLight;
    public string remoteKey;
    float colorVal;
    // Start is called before the first frame update
    void Start()
    {
       
        colorVal = ConfigManager.appConfig.GetInt(remoteKey, 100) / 255f;

        thisLight.color = new Color(colorVal, colorVal, colorVal);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
