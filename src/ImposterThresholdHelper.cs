/*
 * Keeps the screen-height threshold for the imposter LOD of other players' models in step with how
 * many other players are present. Every 10 real-time seconds, or 0.1 s after UpdateImposterWDelay
 * starts, the child count of the other-player container is mapped to a bucket. Only when the
 * bucket changes is a new height written into LOD index 2 of each qualifying LODGroup under every
 * child. The per-target coroutine applies the last chosen height, currentImposterTransition, to a
 * single object after a random delay. The static instance is set in Awake and cleared in
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;
using Photon.Pun;

public class ImposterThresholdHelper : MonoBehaviour
{

    /// <summary>
    /// Height last written to LOD 2. It starts at 0.06, the value of the smallest bucket, so
    /// per-target updates before any recalculation still use a sensible value.
    /// </summary>
    float currentImposterTransition = 0.06f;
    /// <summary>
    /// Set to -1 so that it matches no real bucket, which means the first call with at least one
    /// player always writes heights.
    /// </summary>
    int prevImposterTier = -1;

    public static ImposterThresholdHelper instance;

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        instance = null;
    }

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(UpdateImposterThresholdRepeat());
    }

    IEnumerator UpdateImposterThresholdRepeat() {
        while (true) {
            // Real-time wait, so the 10 s period is unaffected by Time.timeScale.
            yield return new WaitForSecondsRealtime(10f);

            UpdateImposterTransition();
        }
    }

    /// <summary>
    /// Public coroutine; callers must run it through StartCoroutine for the delay to happen.
    /// </summary>
    public IEnumerator UpdateImposterWDelay() {
        yield return new WaitForSecondsRealtime(0.1f);
        UpdateImposterTransition();
    }

    public void UpdateImposterTransition() {
        int newTier = -1;

        int numPlayers = EnvSceneReferences.instance.otherPlayerContainer.childCount;

        // An empty container returns early and leaves prevImposterTier as it was.
        if (numPlayers == 0) {
            return;
        }

        // The comparisons are strict, so 261 players gives bucket 250 and exactly 260 gives 200.
        // The bucket numbers are only compared with each other, never used as heights.
        if (numPlayers > 260) {
            // largest bucket
            newTier = 250;
        } else if (numPlayers > 210) {
            newTier = 200;
        } else if (numPlayers > 160) {
            newTier = 150;
        } else if (numPlayers > 110) {
            newTier = 100;
        } else {
            // fallback
            newTier = 0;
        }

        // Objects added without a bucket change keep their own LOD 2 height unless they are passed
        // to SetImposterForThisCoroutine.
        if (prevImposterTier != newTier) {
            prevImposterTier = newTier;

            // recalc
            if (numPlayers > 260) {
                // largest bucket
                SetImposterTransitionHeight(0.24f);
                return;
            } else if (numPlayers > 210) {
                SetImposterTransitionHeight(0.15f);
                return;
            } else if (numPlayers > 160) {
                SetImposterTransitionHeight(0.12f);
                return;
            } else if (numPlayers > 110) {
                SetImposterTransitionHeight(0.10f);
                return;
            } else {
                // fallback
                SetImposterTransitionHeight(0.06f);
                return;
            }
        }
    }

    void SetImposterTransitionHeight(float height) {
        currentImposterTransition = height;

        // update all children with new imp
        foreach (Transform t in EnvSceneReferences.instance.otherPlayerContainer) {
            
            LODGroup[] lg = t.GetComponentsInChildren<LODGroup>();
            // replace its third index with new additional LOD bracket
            foreach (LODGroup l in lg) {

                // GetLODs returns a copy, so the edit takes effect only through the SetLODs call
                // below.
                var lods = l.GetLODs();

                // A LOD 0 height above 0.2 is the test for a group that carries an imposter. Such
                // groups need at least three LODs or lods[2] throws.
                if (lods[0].screenRelativeTransitionHeight > 0.2f) {
                    // it has an imp already
                    lods[2].screenRelativeTransitionHeight = currentImposterTransition;
                    l.SetLODs(lods);
                }
            }
        }
    }

    // For just 1 item
    public void SetImposterForThisCoroutine(Transform target) {
        StartCoroutine(SetImposterThresholdForThisCR(target));
    }

    IEnumerator SetImposterThresholdForThisCR(Transform target) {
        // A random 0.1–1 s real-time delay, so objects set up together are not all rewritten in
        // the same frame.
        yield return new WaitForSecondsRealtime(Random.Range(0.1f, 1f));
        SetImposterTransitionHeightForThis(target);
    }

    void SetImposterTransitionHeightForThis(Transform target) {
        LODGroup[] lg = target.GetComponentsInChildren<LODGroup>();

        // GetComponentsInChildren returns an empty array when nothing matches; either case exits
        // with no change.
        if (lg == null || lg.Length == 0)
            return;

        // update all children with new imp
        foreach (LODGroup l in lg) {
            var lods = l.GetLODs();

            // Same imposter test as the container-wide pass: groups at or below 0.2 are skipped.
            if (lods[0].screenRelativeTransitionHeight <= 0.2f)
                continue;

            // it has an imp already
            lods[2].screenRelativeTransitionHeight = currentImposterTransition;
            l.SetLODs(lods);
        }
    }
}
