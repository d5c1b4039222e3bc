// Helpers for the scene builders: UI objects at screen positions (pixels, 1080 x 1920), cameras and
// plain objects, as the scenes' files would hold them.
using Lean.Touch;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// All positions are screen pixels on a 1080 x 1920 layout, and each one is set as an absolute
/// world position, not relative to the parent.
/// </summary>
public static class Ui
{
    public const float W = 1080, H = 1920;

    /// <summary>
    /// The root is a parentless, screen-sized Rect centered at (540, 960).
    /// </summary>
    public static GameObject Canvas() { return Rect("Canvas", null, W / 2, H / 2, W, H); }

    /// <summary>A UI object whose center is at screen point (x, y).</summary>
    public static GameObject Rect(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        // Passing typeof(RectTransform) makes the transform a RectTransform from the start, which
        // is what lets the cast to set sizeDelta succeed.
        GameObject go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        // This is set after parenting and in world space, so (x, y) stays an absolute screen point
        // wherever the parent is; that is why callers pass the same coordinates for a child as for
        // its parent.
        go.transform.position = new Vector3(x, y, 0);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>A UI object with an Image (it catches touches).</summary>
    public static GameObject Panel(string name, Transform parent, float x, float y, float w, float h, bool active = true)
    {
        GameObject go = Rect(name, parent, x, y, w, h, active);
        // The Image makes the object a raycast target, so it catches touches.
        go.AddComponent<Image>();
        return go;
    }

    public static Text Label(string name, Transform parent, float x, float y, string text = "", float w = 400, float h = 60)
    {
        Text t = Rect(name, parent, x, y, w, h).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Button Button(string name, Transform parent, float x, float y, UnityAction onClick, float w = 200, float h = 100, bool active = true)
    {
        Button b = Panel(name, parent, x, y, w, h, active).AddComponent<Button>();
        // A null onClick leaves the button with no listener, so a caller can attach one later.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>A toast: TipInfo (inactive) with its Info text.</summary>
    public static GameObject Tip(Transform parent, string name = "TipInfo")
    {
        // The toast is centered at y 700 and starts inactive; its 780 x 100 Info label sits inside
        // the 800 x 120 panel.
        GameObject tip = Panel(name, parent, W / 2, 700, 800, 120, false);
        Label("Info", tip.transform, W / 2, 700, "", 780, 100);
        return tip;
    }

    public static LoadingLogic Loading(Transform parent)
    {
        GameObject go = Rect("Loading", parent, W / 2, H / 2, 300, 300);
        LoadingLogic loading = go.AddComponent<LoadingLogic>();
        // The icon sits at the center of the 300 x 300 loading view, and the description sits 120
        // pixels below it.
        loading.LoadingIcon = Rect("LoadingIcon", go.transform, W / 2, H / 2, 120, 120);
        loading.LoadingDesc = Label("LoadingDesc", go.transform, W / 2, H / 2 - 120);
        return loading;
    }

    /// <summary>A horizontal ScrollRect whose Content lines up its children from the left edge.</summary>
    public static ScrollRect Scroll(string name, Transform parent, float x, float y, float w, float h, float spacing = 20)
    {
        GameObject go = Panel(name, parent, x, y, w, h);
        ScrollRect sr = go.AddComponent<ScrollRect>();
        sr.horizontal = true;
        sr.vertical = false;
        // Content starts with zero width, with its center on the viewport's left edge: x = 540 and
        // w = 1000 place it at x = 40, and the HorizontalLayoutGroup then lays the items out from
        // there.
        GameObject content = Rect("Content", go.transform, x - w / 2, y, 0, h);
        content.AddComponent<HorizontalLayoutGroup>().spacing = spacing;
        sr.content = (RectTransform)content.transform;
        return sr;
    }

    public static Camera MainCamera(Vector3 position, Vector3 euler, Transform parent = null)
    {
        GameObject go = new GameObject("Main Camera");
        // The MainCamera tag is what lets Camera.main find this camera.
        go.tag = "MainCamera";
        if (parent != null) go.transform.SetParent(parent, false);
        // The position is set in world space after parenting, so inside ARRig the given point is
        // the camera's world position, not an offset from the origin.
        go.transform.position = position;
        go.transform.eulerAngles = euler;
        return go.AddComponent<Camera>();
    }

    /// <summary>The AR session, and its origin (raycast and plane managers) holding the phone's camera.</summary>
    public static GameObject ARRig(Vector3 cameraPosition, Vector3 cameraEuler)
    {
        // The session and the origin are separate root objects; Hall finds the session again by
        // the name "AR Session".
        Obj("AR Session").AddComponent<UnityEngine.XR.ARFoundation.ARSession>();
        GameObject origin = Obj("AR Session Origin");
        origin.AddComponent<UnityEngine.XR.ARFoundation.ARRaycastManager>();
        origin.AddComponent<UnityEngine.XR.ARFoundation.ARPlaneManager>();
        MainCamera(cameraPosition, cameraEuler, origin.transform);
        return origin;
    }

    public static GameObject Obj(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static LeanTouch LeanTouch() { return new GameObject("LeanTouch").AddComponent<LeanTouch>(); }
}
