namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 导入选项
    /// </summary>
    public class ImportOptions
    {
    }
}
