/*
 * Sends every message to the Unity console at its level and, when save is set, appends a
 * timestamped line to trace.log in the persistent data folder; a failed write is reported to the
 * console instead of being thrown. Instance stays null until Init runs, so callers need Init
 * first.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// 日志：Trace输出到Debug.Log，Error输出到Debug.LogError，需要保存的写入persistentDataPath下的日志文件
/// </summary>
public class TraceLog
{
    public static TraceLog Instance;

    public static void Init()
    {
        if (Instance == null)
        {
            Instance = new TraceLog();
        }
    }

    public void Log(string msg, LogLevel level, bool save = false)
    {
        if (level == LogLevel.Error)
        {
            Debug.LogError(msg);
        }
        else
        {
            Debug.Log(msg);
        }

        if (save)
        {
            try
            {
                // Each line reads as the local time to the millisecond, then the level in
                // brackets, then the message.
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg + "\n";
                File.AppendAllText(Path.Combine(Application.persistentDataPath, "trace.log"), line);
            }
            catch (Exception e)
            {
                Debug.LogError("[TraceLog] 写日志文件失败 " + e.Message);
            }
        }
    }
}
