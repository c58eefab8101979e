/*
 * Persistent singleton that runs Resources.UnloadUnusedAssets on a randomised interval.
 * okForSceneChange is false only while a pass is running. InvokeWhenOK runs a callback at once
 * when that flag is true and otherwise queues it on onUnloadComplete. The queued callbacks fire
 * and are cleared when the pass finishes or when StopRepeatUnload is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GARRANEXResourceUnloader : MonoBehaviour
{
		public static GARRANEXResourceUnloader instance;

		bool okForSceneChange = true;

		public float baseFrequency = 30;

		public System.Action onUnloadComplete;

		// Use this for initialization
		void Awake()
		{
				//singleton
				if (instance == null)
				{
						instance = this;
				}
				else if (instance != this)
				{
						Destroy(gameObject);
				}

				DontDestroyOnLoad(gameObject);

				// Debug builds unload twice as often by default.
				if (Debug.isDebugBuild)
				{
						baseFrequency = 15;
				}
		}

		public void StartRepeatUnload()
		{
				// Clears any running loop first, so repeated calls leave only one unload loop.
				StopAllCoroutines();       
				StartCoroutine("UnloadUnusedRepeat");
		}

		public void StopRepeatUnload()
		{
				// Stopping mid-pass would otherwise leave the flag false and queued callbacks
				// waiting forever, so both are settled here.
				okForSceneChange = true;
				StopAllCoroutines();
				onUnloadComplete?.Invoke();
				onUnloadComplete = null;
		}

		IEnumerator UnloadUnusedRepeat()
		{
				// Integer Random.Range excludes its maximum, so the wait is baseFrequency −10 to
				// +9 seconds. Example: 30 gives 20 to 39 s.
				yield return new WaitForSecondsRealtime(baseFrequency + Random.Range(-10, 10));
				while (true)
				{
						okForSceneChange = false;
						yield return Resources.UnloadUnusedAssets();

						if (onUnloadComplete != null)
						{
								onUnloadComplete();
								onUnloadComplete = null;
						}

						okForSceneChange = true;

						yield return new WaitForSecondsRealtime(baseFrequency + Random.Range(-10, 10));
				}
		}

		public void InvokeWhenOK(System.Action callback)
		{
				if (okForSceneChange)
				{
						if (callback != null)
						{
								callback();
						}
				}
				else
				{
						onUnloadComplete += callback;
				} 

		}

}
