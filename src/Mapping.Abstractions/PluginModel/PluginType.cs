namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 插件类型
    /// </summary>
    public enum PluginType
    {
        /// <summary>
        /// 导入
        /// </summary>
        Import,

        /// <summary>
        /// 导出
        /// </summary>
        Export,

        /// <summary>
        /// 导入和导出
        /// </summary>
        Both
    }
}
