/*
 * Holds app-wide static state and two PlayerPrefs flags, guide finished and ARCore finished,
 * stored as the strings true or false.
 */
using UnityEngine;

public class GameDataManager : MonoBehaviour
{
    public static string UID = "";

    public static ARMode m_ARMode = ARMode.None;

    public static bool NeedCheck = true;

    #region MONO

    public static void FinishGuide()
    {
        PlayerPrefs.SetString("GuideFinish", "true");
    }

    public static bool IsGuideFinish()
    {
        try
        {
            // A missing key reads as an empty string, which bool.Parse rejects, so an unset flag
            // returns false.
            return bool.Parse(PlayerPrefs.GetString("GuideFinish"));
        }
        catch
        {
            return false;
        }
    }

    public static void FinishARCore()
    {
        PlayerPrefs.SetString("FinishARCore", "true");
    }

    public static void ClearFinishARCore()
    {
        PlayerPrefs.SetString("FinishARCore", "false");
    }

    public static bool IsFinishARCore()
    {
        try
        {
            return bool.Parse(PlayerPrefs.GetString("FinishARCore"));
        }
        catch
        {
            return false;
        }
    }

    #endregion
}
