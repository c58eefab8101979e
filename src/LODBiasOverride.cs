/*
 * Replaces the global QualitySettings.lodBias with targetLODBias while this object lives, and
 * restores the earlier value when it is destroyed.
 */
using UnityEngine;

public class LODBiasOverride : MonoBehaviour
{
    public float targetLODBias = 2.0f;

    float oldLODBias;

    void Start()
    {
        oldLODBias = QualitySettings.lodBias;
        QualitySettings.lodBias = targetLODBias;
    }

    private void OnDestroy() {
        QualitySettings.lodBias = oldLODBias;
    }
}
