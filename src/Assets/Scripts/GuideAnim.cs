/*
 * Plays a list of textures on the attached RawImage as a looping flipbook; Close records the guide
 * as finished before destroying the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuideAnim : MonoBehaviour
{
    public List<Texture> textures;
    public int FrameCount;

    private RawImage rawImage;
    private int index;
    private float lastTime;

    void Start()
    {
        index = 0;
        rawImage = GetComponent<RawImage>();
        rawImage.texture = textures[index];
    }

    void Update()
    {
        float t = Time.time;
        // FrameCount is frames per second: 10 gives a new texture every 0.1 s, wrapping to the
        // first after the last.
        float delta = 1f / FrameCount;
        if (t - lastTime > delta)
        {
            index = ++index % textures.Count;
            lastTime = t;
            rawImage.texture = textures[index];
        }
    }

    public void Close()
    {
        GameDataManager.FinishGuide();
        DestroyImmediate(this.gameObject);
    }
}
