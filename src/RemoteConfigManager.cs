using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;

public class RemoteConfigManager : MonoBehaviour
{
    // we can define struct here, but it is not recommended to create plugin objects
    public struct userAttributes { }
    public struct appAttributes { }

    public static RemoteConfigManager instance;

    userAttributes nullUserAttr = new userAttributes();
	appAttributes nullAppAttr = new appAttributes();

    public static bool isRemote = false;

    public GameObject fetchIndicator;

    void Awake() {

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
		// Add a listener to apply settings when successfully retrieved 

		ConfigManager.FetchCompleted += HandleConfigResponse;
        StartCoroutine(CheckForNewDataRepeat());
    }

    void HandleConfigResponse(ConfigResponse response)
    {
        if (response.requestOrigin == ConfigOrigin.Remote)
        {
            isRemote = true;
            callBackOnRemoteFetch?.Invoke(true);
            callBackOnRemoteFetch = null;

            if (fetchIndicator) {
                fetchIndicator.SetActive(true);
                StartCoroutine(DeactivateIndicator());
            }
        }
        else
        {
            // cleared first: the callback may fetch again with a new one
            var callback = callBackOnRemoteFetch;
            callBackOnRemoteFetch = null;
            callback?.Invoke(false);
        }
    }

    IEnumerator DeactivateIndicator() {
        yield return new WaitForSecondsRealtime(2);
        if (fetchIndicator) {
            fetchIndicator.SetActive(false);
        }
    }

    public void FetchRemoteConfig()
    {
       
        // fetch config after user, app attributes have been set
        ConfigManager.FetchConfigs<userAttributes, appAttributes>(nullUserAttr, nullAppAttr);
        
    }

    Action<bool> callBackOnRemoteFetch = null; 
    public void FetchRemoteConfig(Action<bool>callback)
    {
       
        callBackOnRemoteFetch = callback;
        // fetch config after user, app attributes have been set
        ConfigManager.FetchConfigs<userAttributes, appAttributes>(nullUserAttr, nullAppAttr);
        
    }

    IEnumerator CheckForNewDataRepeat() {

        yield return new WaitForSecondsRealtime(10); 

        while (true) {
            FetchRemoteConfig();    
            yield return new WaitForSecondsRealtime(300); 
        }
        
    }
}
