/*
 * Toggles two lists of objects from one remote config boolean, which is read once in Start and
 * counts as false when the key is absent. Later config fetches are not reapplied here.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.RemoteConfig;
using Managers;

public class RemoteEnableDisable : MonoBehaviour
{
    public string remoteConfigKey;

    public List<GameObject> enableThese = new List<GameObject>();
    public List<GameObject> disableThese = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        // True activates enableThese and deactivates disableThese, while false or a missing key
        // does the reverse. Every loop skips null entries.
        if (ConfigManager.appConfig.GetBool(remoteConfigKey, false))
        {

            foreach (GameObject go in enableThese) {
                if (go != null) {
                    go.SetActive(true);
                }
            }

           foreach (GameObject go2 in disableThese) {
                if (go2 != null) {
                    go2.SetActive(false);
                }
            }

        } else {
            foreach (GameObject go in enableThese) {
                if (go != null) {
                    go.SetActive(false);
                }
            }

           foreach (GameObject go2 in disableThese) {
                if (go2 != null) {
                    go2.SetActive(true);
                }
            }
        }
    }
}
