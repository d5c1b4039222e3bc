/*
 * Each frame, when two or more fingers that did not start over UI are down, turns the object about
 * its own up axis, opposite in sign to the fingers' screen twist.
 */
using Lean.Touch;
using UnityEngine;

/// <summary>
/// 双指旋转模型（绕自身向上的轴）
/// </summary>
public class CustomRorate : MonoBehaviour
{
    public LeanFingerFilter Use = new LeanFingerFilter(true);

    void Update()
    {
        var fingers = Use.UpdateAndGetFingers();
        if (fingers.Count < 2)
        {
            return;
        }

        float twist = LeanGesture.GetTwistDegrees(fingers);
        if (twist != 0f)
        {
            transform.Rotate(new Vector3(0, -twist, 0));
        }
    }
}
