/*
 * Compares the main camera's position with a target in two ways: one test looks only at the
 * ground-plane axes, and the other at straight-line distance plus whether the target lies inside
 * the view. Both return false when no camera is tagged MainCamera.
 */
using UnityEngine;

/// <summary>
/// 主相机（手机）与物体的距离判断
/// </summary>
public class CameraDistance
{
    /// <summary>
    /// 相机在XZ平面上是否靠近pos
    /// </summary>
    public static bool IsXZCloseCamera(Vector3 pos, float dx, float dz)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }
        Vector3 camPos = cam.transform.position;
        // Height is ignored: with the camera at (1, 5, 0), pos (0, 0, 0) and dx = dz = 1, the
        // result is true.
        return Mathf.Abs(camPos.x - pos.x) <= dx && Mathf.Abs(camPos.z - pos.z) <= dz;
    }

    /// <summary>
    /// 相机是否在dist距离内并且物体在视野中
    /// </summary>
    public static bool IsCloseAndVisableCamera(Transform target, float dist)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return false;
        }
        if (Vector3.Distance(cam.transform.position, target.position) > dist)
        {
            return false;
        }
        Vector3 viewPos = cam.WorldToViewportPoint(target.position);
        // A viewport z above 0 means the point is in front of the camera, and x and y within 0..1
        // mean it falls inside the screen rectangle.
        return viewPos.z > 0 && viewPos.x >= 0 && viewPos.x <= 1 && viewPos.y >= 0 && viewPos.y <= 1;
    }
}
