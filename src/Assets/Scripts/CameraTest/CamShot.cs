/*
 * Attaches a platform-specific webcam helper to this GameObject: CameraInPC in the Unity editor,
 * CameraInMobile on Android or iOS, and nothing on any other platform. It passes the target camera
 * and the front/back choice into the helper, keeps the helper in m_Component, and destroys or
 * swaps it when the camera is switched or this object is destroyed.
 */
using UnityEngine;

public class CamShot : MonoBehaviour {
    public Camera m_Cam;
    public bool m_IsFront;

    private Component m_Component;

 

    // Use this for initialization
    void Awake () {
        if( null == m_Cam ) {
            // With no camera assigned, the scene's main camera is used before any helper is
            // created.
            m_Cam = Camera.main;
        }
        StartCam();
    }
	
	void OnDestroy () {
	    if( null != m_Component ) {
            Destroy(m_Component);
        }
    }

    public void StartCam() {
        // Fields are set right after AddComponent; the helper reads them in its Start, which runs
        // later.
        if (IsEditor()) { /// in Editor
            CameraInPC _Cam = gameObject.AddComponent<CameraInPC>();
            _Cam.m_Cam = m_Cam;
            _Cam.m_IsFront = m_IsFront;
            m_Component = _Cam;
        } else if (IsMobile()) { /// in Mobile
            CameraInMobile _Cam = gameObject.AddComponent<CameraInMobile>();
            _Cam.m_Cam = m_Cam;
            _Cam.m_IsFront = m_IsFront;
            m_Component = _Cam;
        }
    }

    /// <summary>
    /// Returns the active helper's texture, which stays null until that helper's coroutine has
    /// created it.
    /// </summary>
    public WebCamTexture Texture() {
        if (IsEditor()) {
            return (m_Component as CameraInPC).m_WebCam; 
        } else {
            return (m_Component as CameraInMobile).m_WebCam;
        }
    }

    public void ChangeCam() {
        if( null != m_Component) {
            // Destroy is deferred to the end of the frame, so the old helper's OnDestroy, which
            // releases its webcam and panel, runs after the new helper has been added.
            Destroy(m_Component);
        }
        m_IsFront = !m_IsFront;
        StartCam();
    }

    /// <summary>
    /// 是否运行在移动平台(Android/iOS)
    /// </summary>
    /// <returns></returns>
    public static bool IsMobile()
    {
        return RuntimePlatform.Android == Application.platform || RuntimePlatform.IPhonePlayer == Application.platform;
    }
    /// <summary>
    /// 是否运行在Editor模式下
    /// </summary>
    public static bool IsEditor()
    {
        return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.LinuxEditor;
    }
}
