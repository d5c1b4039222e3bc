/*
 * Shows a remote image on this object's RawImage, adding one if absent. LoadIconByUrl uses a copy
 * cached under persistentDataPath/textures when one exists; otherwise it flags a download, which
 * Update starts as a coroutine on the next frame the object is active. A successful download is
 * shown and written to the cache, so later loads of the same URL read from disk. The cache file
 * name is the URL's string hash, an underscore and the URL's last path segment.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class IconCtrl : MonoBehaviour
{
    public string IconUrl;

    private RawImage raw_image;
    private bool needDownload;

    /// <summary>
    /// Must be called before Update can download, since it sets the URL and the RawImage the
    /// coroutine writes to.
    /// </summary>
    public void LoadIconByUrl(string url)
    {
        IconUrl = url;
        raw_image = transform.gameObject.GetComponent<RawImage>();
        if(raw_image==null)
        {
            raw_image = transform.gameObject.AddComponent<RawImage>();
        }

        if (DynIconHaveExist() == true)
        {
            needDownload = false;
            SetDynTexture();
        }
        else
        {
            needDownload = true;
        }
    }

    void Update()
    {
        if (gameObject.activeSelf == false)
        {
            return;

        }

        if (needDownload == true)
        {
            // The flag is cleared before starting, so each load leads to at most one request.
            needDownload = false;
            StartCoroutine(RequestIcon());
        }
    }

    public IEnumerator RequestIcon()
    {
        using UnityWebRequest iconRequest = UnityWebRequest.Get(IconUrl);
        // On any failure the error is logged and the image is left unchanged.
        iconRequest.timeout = 5;  // 下载请求最长时间 5秒
        yield return iconRequest.SendWebRequest();

        if (iconRequest.result != UnityWebRequest.Result.Success)
        {
            TraceLog.Instance.Log(IconUrl + " download error : " + iconRequest.error, LogLevel.Error, true);
            yield break;
        }

        byte[] bytes = iconRequest.downloadHandler.data;
        // LoadImage resizes the empty texture to the decoded image's size.
        Texture2D icon = new Texture2D(0, 0);
        icon.LoadImage(bytes);
        raw_image.texture = icon;

        SaveFileByte(bytes);
    }

    public bool DynIconHaveExist()
    {
        // Example: a URL ending in /car.png maps to <hash>_car.png.
        string filename = IconUrl.Substring(IconUrl.LastIndexOf("/") + 1);
        string material_key = IconUrl.GetHashCode().ToString() + "_" + filename;

        string save_path = Application.persistentDataPath + "/textures/" + material_key;
        if (File.Exists(save_path))
        {
            return true;
        }
        return false;
    }

    public void SetDynTexture()
    {
        byte[] bytes = LoadFileBytes();
        Texture2D icon = new Texture2D(0, 0);
        icon.LoadImage(bytes);
        raw_image.texture = icon;
    }

    public bool SaveFileByte(byte[] bytes)
    {
        string save_patch = Application.persistentDataPath + "/textures";
        if (!Directory.Exists(save_patch))
        {
            Directory.CreateDirectory(save_patch);
        }

        string filename = IconUrl.Substring(IconUrl.LastIndexOf("/") + 1);
        string material_key = IconUrl.GetHashCode().ToString() + "_" + filename;

        string save_path = Application.persistentDataPath + "/textures/" + material_key;
        // Null bytes mean remove any cached copy; this still counts as success.
        if (bytes == null)
        {
            if (File.Exists(save_path))
            {
                File.Delete(save_path);
            }
            return true;
        }

        try
        {
            using FileStream fs = File.Create(save_path);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }
        catch (System.Exception e)
        {
            string exceptionStr = "SAVE_FILE_FAIL:["+e.Message+"], path:" + save_path;
            // A failed write removes any partial file, so a later DynIconHaveExist does not find a
            // broken cache entry.
            if (File.Exists(save_path))
            {
                File.Delete(save_path);
            }
            if (File.Exists(save_path))
            {
                File.Delete(save_path);
            }

            TraceLog.Instance.Log(exceptionStr, LogLevel.Error, true);
            return false;
        }
        return true;
    }

    public byte[] LoadFileBytes()
    {
        string filename = IconUrl.Substring(IconUrl.LastIndexOf("/") + 1);
        string material_key = IconUrl.GetHashCode().ToString() + "_" + filename;

        string save_path = Application.persistentDataPath + "/textures/" + material_key;
        if (File.Exists(save_path))
        {
            return File.ReadAllBytes(save_path);
        }
        // Null when no cached file exists.
        return null;
    }
}
