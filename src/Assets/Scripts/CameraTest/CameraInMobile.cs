/*
 * Shows the device camera on a quad parented to a scene camera on Android and iOS. Init, started
 * from Start, builds the hidden quad, opens a WebCamTexture through CreateWebCamera, waits for
 * real frame sizes and scales the quad to cover the view. Update then shows the quad once the
 * first frame arrives and calls UpdatePanel whenever the video rotation or the camera aspect
 * changes. UpdatePanel depends on the scale and positions that Init stores in m_OriginTrans,
 * m_HorizontalPos and m_VerticalPos.
 */
using UnityEngine;
using System.Collections;


public class CameraInMobile : MonoBehaviour
{
    public Camera m_Cam;
    public bool m_IsFront;
    /// <summary>
    /// Base panel scale saved by Init; UpdatePanel mirrors a copy of it, so repeated calls never
    /// stack flips.
    /// </summary>
    private Vector3 m_OriginTrans = Vector3.one;
    private float m_TextureWidth;
    private float m_TextureHeight;
    /// <summary>
    /// Width-to-height ratio used for the requested texture size; on Android, Init replaces it with
    /// the real texture's ratio.
    /// </summary>
    private float m_WHRate = 1.7777778f;
    private Vector3 m_VerticalPos = Vector3.zero;
    private Vector3 m_HorizontalPos = Vector3.zero;

    public WebCamTexture m_WebCam;
    private float m_Asp;
    private bool m_IsShow;
    private float m_CamAngle;

    private MeshRenderer m_Render;
    private Transform m_PanelTrans;

    private const float c_MaxHeight = 720f;
    private const float c_HorizontalLength = 500f;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(Init());
    }

    private void OnDestroy()
    {
        if (null != m_PanelTrans)
        {
            UnityEngine.Object.DestroyImmediate(m_Render.material);
            UnityEngine.Object.DestroyImmediate(m_PanelTrans.gameObject);
        }

        ReleaseWebCamera();
    }

    // Update is called once per frame
    void Update()
    {
        if( IsScreenChange() )
        {
            UpdatePanel();
        }

        // m_IsShow makes this one-shot: the quad stays hidden until the webcam delivers its first
        // frame and is then activated once.
        if( m_IsShow == false && null != m_WebCam && true == m_WebCam.didUpdateThisFrame )
        {
            m_IsShow = true;
            m_PanelTrans.gameObject.SetActive(true);
        }
    }

    private bool IsScreenChange()
    {
        if (null != m_WebCam)
        {
            // A change is only reported once a webcam exists, which is after Init has assigned
            // m_PanelTrans.
            if (m_WebCam.videoRotationAngle != m_CamAngle || m_Asp != m_Cam.aspect)
            {
                return true;
            }
        }
        return false;
    }

    private void UpdatePanel()
    {
        // Storing the current aspect and angle keeps IsScreenChange false until one of them
        // changes again.
        m_Asp = m_Cam.aspect;
        m_CamAngle = m_WebCam.videoRotationAngle;

        // The pitch offsets the video rotation: an angle of 90 gives (0, -90, 90), and 0 gives the
        // (90, -90, 90) that Init starts with.
        Vector3 _Angle = new Vector3(90 - m_CamAngle, -90, 90);
        m_PanelTrans.localEulerAngles = _Angle;
        if (m_IsFront)
        {
            Vector3 _Orgin = m_OriginTrans;
            // For the front camera the image is mirrored along z when the video is rotated by 90
            // or 270, and along x otherwise.
            if (90 == m_WebCam.videoRotationAngle || 270 == m_WebCam.videoRotationAngle)
            {
                _Orgin.z *= -1;
            }
            else
            {
                _Orgin.x *= -1;
            }
            m_PanelTrans.localScale = _Orgin;
        }

        // Landscape (aspect above 1) uses the fixed 500-unit distance; portrait uses the distance
        // computed in Init.
        m_PanelTrans.localPosition = m_Cam.aspect > 1 ? m_HorizontalPos : m_VerticalPos;
    }

    private IEnumerator Init()
    {
        GameObject _Panel = GameObject.CreatePrimitive(PrimitiveType.Quad);
        m_IsShow = false;
        _Panel.SetActive(false);
        _Panel.GetComponent<MeshCollider>().enabled = false;

        yield return null;
        m_PanelTrans = _Panel.transform;
        m_Render = _Panel.GetComponent<MeshRenderer>();
        m_Render.material = new Material(Shader.Find("Legacy Shaders/Diffuse"));
        m_PanelTrans.SetParent(m_Cam.transform);
        _Panel.layer = m_Cam.gameObject.layer;

        m_HorizontalPos = Vector3.forward * c_HorizontalLength;

        m_PanelTrans.localEulerAngles = new Vector3(90 , -90 , 90);

        // The requested height is the shorter screen side capped at 720, and the width follows the
        // ratio, so a 1080x2340 screen asks for 1280x720.
        m_TextureHeight = Screen.height < Screen.width ? Screen.height : Screen.width;
        m_TextureHeight = m_TextureHeight > c_MaxHeight ? c_MaxHeight : m_TextureHeight;
        m_TextureWidth = m_TextureHeight * m_WHRate;
        yield return null;
        ReleaseWebCamera();
        yield return null;
        yield return CreateWebCamera();

        if (null == m_WebCam)
        {
            yield break;
        }
        //第一帧到来之前宽高是16x16的占位值
        while (m_WebCam.width <= 16)
        {
            yield return null;
        }

        m_TextureWidth = m_WebCam.width;
        m_TextureHeight = m_WebCam.height;

        // Only Android takes the ratio from the actual texture; iOS keeps the default ratio.
        if (RuntimePlatform.Android == Application.platform )
        {
            m_WHRate = m_TextureWidth / m_TextureHeight;
        }
        // Aspect is folded to a value of at least 1, so portrait and landscape give the same cover
        // size.
        float _FullAsp =  m_Cam.aspect > 1 ? m_Cam.aspect : 1f/m_Cam.aspect;
        
        float _TanHalfFov = Mathf.Tan(m_Cam.fieldOfView * 0.5f * Mathf.Deg2Rad);

        // With a 60 degree field of view, _TanHalfFov is about 0.577 and the view is about 577
        // units tall at 500 units; for aspect 2 and a 1280x720 texture, _FullWidth = max(1155,
        // 1026) = 1155 and _FullHeight = 1155 / 1.778 ≈ 650.
        float _FullHeight = c_HorizontalLength * _TanHalfFov * 2;
        float _FullWidth = Mathf.Max(_FullHeight * _FullAsp, _FullHeight * m_WHRate);
        _FullHeight = _FullWidth / m_WHRate;
        if (RuntimePlatform.IPhonePlayer == Application.platform)
        {
            // iOS negates the z scale, mirroring the quad along that axis compared with the other
            // platforms.
            m_PanelTrans.localScale = new Vector3(_FullWidth / 10, 1, -_FullHeight / 10);
        }
        else
        {
            m_PanelTrans.localScale = new Vector3(_FullWidth / 10, 1, _FullHeight / 10);
        }
        m_OriginTrans = m_PanelTrans.localScale;

        // The distance at which half of _FullWidth fills half the vertical field of view; in the
        // example above, 1155 / 2 / 0.577 ≈ 1000 units.
        m_VerticalPos = Vector3.forward * _FullWidth / 2 / _TanHalfFov;
        yield return null;
        UpdatePanel();
        yield return null;
    }

    private IEnumerator CreateWebCamera()
    {
        // If the user denies access, m_WebCam stays null and Init stops at its null check.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            WebCamDevice[] _Devices = WebCamTexture.devices;

            if (null == _Devices || 0 == _Devices.Length)
            {
                Debug.LogError("Not Support Camera.");
                yield break;
            }

            string _CamName = "";
            // Picks the first device whose facing matches m_IsFront and falls back to the first
            // device when none matches.
            for (int i = 0; i < _Devices.Length; i++)
            {
                if (_Devices[i].isFrontFacing == m_IsFront)
                {
                    _CamName = _Devices[i].name;
                    break;
                }
            }

            if( "" == _CamName )
            {
                _CamName = _Devices[0].name;
            }
            yield return null;
            // The size and 60 fps are only a request; Init reads the actual size from the texture
            // afterwards.
            m_WebCam = new WebCamTexture(_CamName, (int)m_TextureWidth, (int)m_TextureHeight, 60);
            m_WebCam.Play();
            yield return null;
            m_Render.material.mainTexture = m_WebCam;
        }
        
    }

    private void ReleaseWebCamera()
    {
        // No-op when no webcam exists; otherwise the webcam is stopped, destroyed and the field
        // cleared, so later checks see null.
        if (null == m_WebCam)
        {
            return;
        }
        m_WebCam.Stop();
        Destroy(m_WebCam);
        m_WebCam = null;
    }
}
