/*
 * Converts world positions to per-axis percentages of the box spanned by minRef and maxRef and
 * back again, and can show how far a position drifts after rounding through that form. Start
 * stores the box once, so both conversions use the references' positions at that moment.
 */
using UnityEngine;

public class PercentPositionHelper : MonoBehaviour
{
    public static PercentPositionHelper instance;

    public Transform minRef;
    public Transform maxRef;
    public Transform illustrator;

    float minX;
    float minY;
    float minZ;

    float rangeX;
    float rangeY;
    float rangeZ;

    private void Awake()
    {
        instance = this;
    }


    private void OnDestroy()
    {
        instance = null;
    }


    void Start()
    {
        minX = minRef.position.x;
        minY = minRef.position.y;
        minZ = minRef.position.z;

        // minRef and maxRef must differ on every axis, or that axis divides by zero.
        rangeX = maxRef.position.x - minX;
        rangeY = maxRef.position.y - minY;
        rangeZ = maxRef.position.z - minZ;
    }



    public Vector3 GetPercentPosition(Vector3 pos)
    {
        var outPos = new Vector3();
        // Example: minX 2 and maxX 12 give rangeX 10, so x 7 maps to 50; points outside the box
        // give values below 0 or above 100.
        outPos.x = (pos.x - minX) * 100 / rangeX;
        outPos.y = (pos.y - minY) * 100 / rangeY;
        outPos.z = (pos.z - minZ) * 100 / rangeZ;

        return outPos;
    }


    public Vector3 GetActualPosition(Vector3 percentPos)
    {
        var outPos = new Vector3();
        // Inverse of GetPercentPosition: 50 percent with rangeX 10 and minX 2 gives 7.
        outPos.x = percentPos.x * rangeX / 100 + minX;
        outPos.y = percentPos.y * rangeY / 100 + minY;
        outPos.z = percentPos.z * rangeZ / 100 + minZ;

        return outPos;
    }


    public void LogError(Vector3 pos)
    {
        var inPos = GetPercentPosition(pos);

        var inPosLim = new Vector3();
        // Casting to int truncates toward zero, keeping two decimals: 33.3379 becomes 33.33.
        inPosLim.x = ((int) (inPos.x * 100)) / 100f;
        inPosLim.y = ((int)(inPos.y * 100)) / 100f;
        inPosLim.z = ((int)(inPos.z * 100)) / 100f;

        var outPos = GetActualPosition(inPosLim);

        Debug.Log("IN: " + pos.ToString() + " :::  OUT" + outPos.ToString());

        // The distance between the input and its round trip is the error of storing percentages to
        // two decimals; the illustrator marker is moved to the rebuilt point.
        var distance = Vector3.Distance(pos, outPos);
        ToastManager.instance.showToast("Pos Error " + distance);

        if (illustrator != null)
        {
            illustrator.gameObject.SetActive(true);
            illustrator.position = outPos;
        }
    }    
}
