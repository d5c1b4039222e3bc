/// <summary>
/// 服务器返回的玩偶模型数据
/// </summary>
public class ARModel
{
    /// <summary>
    /// Filled by AROtherBoxScene.ParseData. fileModName comes from the JSON key "unityModName".
    /// </summary>
    public int id;
    public string fileMod;
    public string imgGrid;
    /// <summary> Addressables中的模型名字 </summary>
    public string fileModName;
    public string seriesName;
    public string styleName;
    /// <summary> 截图路径 </summary>
    public string imgPath;
    /// <summary> 是否还在列表中显示（未放入展馆） </summary>
    public bool showModel = true;
}
