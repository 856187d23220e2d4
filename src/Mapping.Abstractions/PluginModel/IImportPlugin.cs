using System.Collections.Generic;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 导入插件接口
    /// </summary>
    public interface IImportPlugin : IPlugin
    {
        /// <summary>
        /// 支持的导入格式
        /// </summary>
        IEnumerable<string> SupportedImportFormats { get; }

        /// <summary>
        /// 从文件导入数据
        /// </summary>
        ImportResult<T> Import<T>(string filePath, ImportOptions options) where T : class;
    }
}
