/*
 * Bootstraps the app on Awake. It initializes analytics, logging and SceneMG, creates the MG
 * object that hosts NativeBridge, then opens the demo or the center scene.
 */
using UnityEngine;

public class EntranceMg : MonoBehaviour
{
    void Awake()
    {
        DataAnalysis.Init();
        TraceLog.Init();
        GameObject go = new GameObject();
        go.name = "MG";
        go.AddComponent<NativeBridge>();
        SceneMG.Init();

        if (AppConst.IsDemo)
        {
            SceneMG.LoadSceneByName("DemoScene");
        }
        else
        {
            SceneMG.LoadSceneByName("CenterScene");
        }
    }
}
