/*
 * Each frame, when two or more fingers that did not start over UI are down, multiplies the local
 * scale by their spread ratio since the last frame.
 */
using Lean.Touch;
using UnityEngine;

/// <summary>
/// 双指缩放模型
/// </summary>
public class CustomPitchScale : MonoBehaviour
{
    public LeanFingerFilter Use = new LeanFingerFilter(true);

    void Update()
    {
        var fingers = Use.UpdateAndGetFingers();
        if (fingers.Count < 2)
        {
            return;
        }

        float pinch = LeanGesture.GetPinchScale(fingers);
        if (pinch != 1f)
        {
            transform.localScale *= pinch;
        }
    }
}
