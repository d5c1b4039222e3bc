/*
 * Shows a panel with a guide image. Init hides the panel and downloads a JSON config chosen by
 * m_type, then InitUI sizes the grid cell to the image's aspect ratio and loads the image from its
 * URL. Show and Close only switch the panel on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using Unity.VisualScripting;
using UnityEngine.Networking;
public class ARBoxGudieUI : MonoBehaviour
{
  ARBoxGuideConfig m_ARBoxGuideConfig;
  public GameObject GuidePanel;
  public GridLayoutGroup GuideGridLayoutGroup;
  public RawImage GuideImage;

  public GuideType m_type;
  public void Init()
  {
    GuidePanel.SetActive(false);
    StartCoroutine(RequestGuideConfig());

  }
  public void Show()
  {
    GuidePanel.SetActive(true);
  }
  public void Close()
  {
    GuidePanel.SetActive(false);
  }

  void InitUI()
  {
    if (m_ARBoxGuideConfig != null)
    {
      // The cell is 600 wide with its height scaled by height over width; a 1080×1920 config gives
      // about 600×1066.7. The fields are floats, so the division is not an integer division.
      GuideGridLayoutGroup.cellSize = new Vector2(600, 600 * (m_ARBoxGuideConfig.height / m_ARBoxGuideConfig.width));
      GuideImage.AddComponent<IconCtrl>().LoadIconByUrl(m_ARBoxGuideConfig.imgUrl);
    }
  }

  private IEnumerator RequestGuideConfig()
  {
    string requestUrl = AppConst.GuideUrlPre;
    // For any other type, the request goes to the bare prefix.
    if (m_type == GuideType.ARCamera)
    {
      requestUrl += "ARCameraGuide.json";
    }
    else if (m_type == GuideType.ARRoom)
    {
      requestUrl += "ARRoomGuide.json";
    }
    using (UnityWebRequest webRequest = UnityWebRequest.Get(requestUrl))
    {
      webRequest.timeout = 5;
      yield return webRequest.SendWebRequest();

      if (webRequest.result != UnityWebRequest.Result.Success)
      {
        string trace = "[ARBox] RequestGuideConfig" + webRequest.error + "\n" + webRequest.error;
        TraceLog.Instance.Log(trace, LogLevel.Error, true);
      }
      else
      {
        // 获取结果
        string results = webRequest.downloadHandler.text;
        if (results == null)
        {
          yield break;
        }
        TraceLog.Instance.Log("[ARBox] RequestGuideConfig ParseData 请求数据Json" + results, LogLevel.Trace, true);
        // Fills width, height and imgUrl from fields of the same name.
        m_ARBoxGuideConfig = JsonMapper.ToObject<ARBoxGuideConfig>(results);
        InitUI();
      }
    }
  }
}
