/// <summary>
/// Guide settings read from JSON: image dimensions for the aspect ratio, plus the image URL.
/// </summary>
public class ARBoxGuideConfig
{
  public float width;
  public float height;
  public string imgUrl;
}
