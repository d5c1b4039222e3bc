/// <summary>
/// 引导图类型
/// </summary>
public enum GuideType
{
    /// <summary>
    /// Values follow the order, so ARCamera is 0 and ARRoom is 1. Reordering changes any stored
    /// ints.
    /// </summary>
    ARCamera,
    ARRoom
}
