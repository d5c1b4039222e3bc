// Stand-in for AR Foundation: the availability check follows the phone setting the host chooses,
// raycasts hit the floor plane y = 0 along Camera.main's ray through the touch.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.ARSubsystems
{
    public enum TrackableType { None = 0, PlaneWithinPolygon = 1, PlaneWithinBounds = 2, PlaneWithinInfinity = 4, Planes = 7, All = 127 }
}

namespace UnityEngine.XR.ARFoundation
{
    using UnityEngine.XR.ARSubsystems;

    public enum ARSessionState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public class ARSession : MonoBehaviour
    {
        public static ARSessionState state { get; internal set; }

        public static IEnumerator CheckAvailability()
        {
            state = ARSessionState.CheckingAvailability;
            yield return null;
            // This never gives Unsupported: a host without AR support gets NeedsInstall, while AR
            // Foundation reports Unsupported for such a device.
            state = Host.ARSupported ? ARSessionState.Ready : ARSessionState.NeedsInstall;
        }

        public void Reset()
        {
            Debug.Log("[ARSession] Reset");
            if (state == ARSessionState.SessionTracking) state = ARSessionState.SessionInitializing;
        }
    }

    public struct ARRaycastHit
    {
        public Pose pose;
        public float distance;
        public ARRaycastHit(Pose pose, float distance) { this.pose = pose; this.distance = distance; }
    }

    public class ARRaycastManager : MonoBehaviour
    {
        /// <summary>Hits the floor plane y = 0 through the screen point, seen from the main camera.</summary>
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes = TrackableType.All)
        {
            // trackableTypes is ignored and no planes are tracked; the only possible hit is the
            // endless floor y = 0.
            hitResults.Clear();
            Camera cam = Camera.main;
            if (cam == null) return false;
            Ray ray = cam.ScreenPointToRay(screenPoint);
            if (ray.direction.y > -1e-5f) return false;
            float t = -ray.origin.y / ray.direction.y;
            if (t <= 0) return false;
            hitResults.Add(new ARRaycastHit(new Pose(ray.GetPoint(t), Quaternion.identity), t));
            return true;
        }
    }

    public class ARPlaneManager : MonoBehaviour
    {
        public bool trackablesActive { get; private set; } = true;
        public void SetTrackablesActive(bool active) { trackablesActive = active; }
    }
}
