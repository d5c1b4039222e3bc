/*
 * Shows the webcam on a quad in the editor. It builds a hidden quad at a fixed 500 units in front
 * of the camera, opens a WebCamTexture and scales the quad so the feed covers the view while
 * keeping the texture's ratio. Adjust runs from Start, and again whenever both the camera aspect
 * and the screen size have changed. Each run releases the old webcam before creating a new one.
 * Update shows the quad once the first frame is delivered.
 */
using UnityEngine;
using System.Collections;

public class CameraInPC : MonoBehaviour {
    public Camera m_Cam;
    public bool m_IsFront;
    private float m_TextureWidth;
    private float m_TextureHeight;

    public WebCamTexture m_WebCam;
    private float m_Asp;
    private bool m_IsShow;
    private float m_ScreenWidth;
    private float m_ScreenHeight;
    private float m_HalfHeight;

    private MeshRenderer m_Render;
    private Transform m_PanelTrans;

    private const float c_MaxHeight = 720f;
    private const float c_WHRate = 1.7777778f;
    private const float c_HorizontalLength = 500f;


    // Use this for initialization
    void Start () 
    {
        // Snapshotting aspect and screen size lets Update detect a resize later.
        m_Asp = m_Cam.aspect;

        m_ScreenWidth = Screen.width;
        m_ScreenHeight = Screen.height;
        GameObject _Panel = GameObject.CreatePrimitive(PrimitiveType.Quad);
        m_IsShow = false;
        _Panel.SetActive(false);
        _Panel.GetComponent<MeshCollider>().enabled = false;

        m_PanelTrans = _Panel.transform;
        m_Render = _Panel.GetComponent<MeshRenderer>();
        m_Render.material = new Material(Shader.Find("Legacy Shaders/Diffuse"));
        m_PanelTrans.SetParent(m_Cam.transform);
        _Panel.layer = m_Cam.gameObject.layer;

        m_PanelTrans.localPosition = Vector3.forward * c_HorizontalLength;

        // The rotation is fixed; nothing here reacts to video rotation.
        m_PanelTrans.localEulerAngles = new Vector3(90 , 0 , 180);

        StartCoroutine(Adjust());
    }

    private void OnDestroy()
    {
        if( null != m_PanelTrans )
        {
            // The material and quad created in Start are destroyed only if Start got as far as
            // creating the panel.
            Destroy(m_Render.material);
            Destroy(m_PanelTrans.gameObject);
        }

        ReleaseWebCamera();
    }

    // Update is called once per frame
    void Update () 
    {
        // Adjust re-snapshots these values before its first yield, so one resize starts it once
        // rather than every frame.
        if(m_Asp !=  m_Cam.aspect)
        {
            if( m_ScreenHeight != Screen.height || m_ScreenWidth != Screen.width)
            {
                StartCoroutine(Adjust());
            }
        }

        if (m_IsShow == false && null != m_WebCam && true == m_WebCam.didUpdateThisFrame)
        {
            m_IsShow = true;
            m_PanelTrans.gameObject.SetActive(true);
        }
    }

    private IEnumerator Adjust()
    {

        m_Asp = m_Cam.aspect;
        m_ScreenWidth = Screen.width;
        m_ScreenHeight = Screen.height;

        // The requested height is the screen width capped at 720, so a 1920-wide window asks for
        // 1280x720.
        m_TextureHeight = m_ScreenWidth;
        m_TextureHeight = m_TextureHeight > c_MaxHeight ? c_MaxHeight : m_TextureHeight;
        m_TextureWidth = m_TextureHeight * c_WHRate;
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


        // The half height of the view at 500 units is computed once and reused, so the field of
        // view is read only the first time.
        if( m_HalfHeight <= 0 )
        {
            m_HalfHeight = c_HorizontalLength * Mathf.Tan(m_Cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
        // With a 60 degree field of view the half height is about 288.7; for aspect 1.6 and a
        // 1280x720 texture, _Width = max(923.8, 1026.4) = 1026.4 and _Height = 577.4, giving scale
        // (102.64, 1, 57.74).
        float _Width = Mathf.Max(m_HalfHeight * 2 * m_Asp, m_HalfHeight * 2 * m_TextureWidth / m_TextureHeight);
        float _Height = _Width * m_TextureHeight / m_TextureWidth;
        m_PanelTrans.localScale = new Vector3(_Width / 10, 1, _Height / 10);
    }

    private IEnumerator CreateWebCamera()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        // Without webcam permission nothing is created, and Adjust exits at its null check.
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            WebCamDevice[] _Devices = WebCamTexture.devices;

            if (null == _Devices || 0 == _Devices.Length)
            {
                Debug.LogError("Not Support Camera.");
                yield break;
            }

            string _CamName = "";
            // The first device with matching facing wins; otherwise the first listed device is
            // used.
            for (int i = 0; i < _Devices.Length; i++)
            {
                if (_Devices[i].isFrontFacing == m_IsFront)
                {
                    _CamName = _Devices[i].name;
                    break;
                }
            }

            if ("" == _CamName)
            {
                _CamName = _Devices[0].name;
            }
            yield return null;
            // The size and 60 fps are only a request; Adjust reads the real size afterwards.
            m_WebCam = new WebCamTexture(_CamName, (int)m_TextureWidth, (int)m_TextureHeight, 60);
            m_WebCam.Play();
            yield return null;
            m_Render.material.mainTexture = m_WebCam;
        }

    }

    private void ReleaseWebCamera()
    {
        if (null == m_WebCam)
        {
            return;
        }
        m_WebCam.Stop();
        Destroy(m_WebCam);
        m_WebCam = null;
    }
}
