using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Turns speed into a needle angle and a whole-number label every frame.
/// </summary>
public class Speedometer : MonoBehaviour
{
    public GameObject playerVehicle;
    public TextMeshProUGUI speedLabel;

    public const float MAX_SPEED_ANGLE = -210f;
    public const float ZERO_SPEED_ANGLE = 30f;

    private Transform needleTransform;

    public GameObject needle;

    public float speedMax = 200f;
    public float speed;
    public float speedMultiplier = 2f;

    private  void Awake()
    {
        needleTransform = needle.transform;

    }

    public void Update()
    {

        Debug.Log("SEE ME - ^ needs BaseCarController GameObject with script");
        speed *= speedMultiplier;

        needleTransform.eulerAngles = new Vector3(0, 0, GetSpeedRotation());

        string speedString = Mathf.FloorToInt(speed).ToString();
        speedLabel.text = speedString;

    }

    /// <summary>
    /// Maps speed linearly across 240 degrees: 0 gives 30, speedMax 200 gives -210, and 100 gives
    /// 30 − 0.5 × 240 = -90. Speeds above speedMax turn the needle past -210.
    /// </summary>
    private float GetSpeedRotation()
    {
        float totalAngleSize = 240;
        float speedNormalized = speed / speedMax;
        return ZERO_SPEED_ANGLE - speedNormalized * totalAngleSize;
    }
}
