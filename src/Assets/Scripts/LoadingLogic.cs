/*
 * Spins a loading icon at rotateSpeed degrees per second around the screen axis and shows an
 * optional status text, empty at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingLogic : MonoBehaviour
{
    public float rotateSpeed = 300f;
    public GameObject LoadingIcon;
    public Text LoadingDesc;

    private void Awake()
    {
        LoadingDesc.text = "";
    }

    public void SetLoadingDesc(string desc)
    {
        LoadingDesc.text = desc;
    }

    private void Update()
    {
        LoadingIcon.transform.Rotate(-Vector3.forward * rotateSpeed * Time.deltaTime);
    }
}
