using System.Collections.Generic;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 导出插件接口
    /// </summary>
    public interface IExportPlugin : IPlugin
    {
        /// <summary>
        /// 支持的导出格式
        /// </summary>
        IEnumerable<string> SupportedExportFormats { get; }

        /// <summary>
        /// 导出数据集合到文件
        /// </summary>
        ExportResult Export<T>(string filePath, IEnumerable<T> data, ExportOptions options) where T : class;

        /// <summary>
        /// 导出单个对象到文件
        /// </summary>
        ExportResult Export<T>(string filePath, T data, ExportOptions options) where T : class;
    }
}
