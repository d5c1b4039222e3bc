/*
 * Reads the whole screen into an RGB texture, encodes it as PNG, and writes it into a capture
 * folder under the persistent data path, naming the file with the local time down to the
 * millisecond. Any exception is logged, saved to the trace file, and turned into an empty string.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// 截屏工具
/// </summary>
public class ScreenCaptureUtil
{
    /// <summary>
    /// 截取屏幕保存为PNG，返回图片路径，失败返回空字符串
    /// </summary>
    public static string Capture()
    {
        try
        {
            int width = Screen.width;
            int height = Screen.height;
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();
            byte[] bytes = tex.EncodeToPNG();
            // The PNG bytes are already held in memory, so the texture can be destroyed before the
            // file is written.
            UnityEngine.Object.Destroy(tex);

            string dir = Application.persistentDataPath + "/capture";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The stamp is 17 digits, from the year down to the millisecond, prefixed by AR_.
            string path = dir + "/AR_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png";
            File.WriteAllBytes(path, bytes);
            return path;
        }
        catch (Exception e)
        {
            TraceLog.Instance.Log("[ScreenCaptureUtil] Capture 失败 " + e.Message, LogLevel.Error, true);
            return "";
        }
    }
}
