/*
 * Pressing K requests a token, using a random number from 1 to 999 as both uid and channel name.
 * The round-trip time in milliseconds, or the error message, is then shown as a toast.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Managers;
using Serializables;

public class AgoraTokenHelper : MonoBehaviour
{   
    void Start() {}

    // Update is called once per frame
    void Update(){

        if(Input.GetKeyDown("k")){
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            string uid = UnityEngine.Random.Range(1, 1000).ToString();

            FirebaseManager.instance.tokenManager.GetAgToken(uid, uid, (AgTokenResponse response) => {
                stopwatch.Stop();
                ToastManager.instance.showToast("TOKEN time = " + stopwatch.ElapsedMilliseconds);
            }, error => {
                Debug.Log(error);
                ToastManager.instance.ShowToast(error.Message);
            });
        }
        
    }
}
