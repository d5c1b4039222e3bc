/// <summary>
/// AR模式：真实AR(ARCore)或虚拟AR
/// </summary>
public enum ARMode
{
    None,
    Real,
    Virtual
}
