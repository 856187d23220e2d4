using System;
using System.Collections.Generic;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 插件服务接口
    /// </summary>
    public interface IPluginService : IDisposable
    {
        /// <summary>
        /// 获取所有可用插件
        /// </summary>
        IEnumerable<PluginMetadata> GetAvailablePlugins();

        /// <summary>
        /// 注册插件
        /// </summary>
        void RegisterPlugin(IPlugin plugin);

        /// <summary>
        /// 卸载插件
        /// </summary>
        bool UnregisterPlugin(string pluginId);

        /// <summary>
        /// 根据文件扩展名获取导入插件
        /// </summary>
        IImportPlugin GetImportPluginForExtension(string extension);

        /// <summary>
        /// 根据格式获取导出插件
        /// </summary>
        IExportPlugin GetExportPluginForFormat(string format);

        /// <summary>
        /// 获取支持的导入格式列表
        /// </summary>
        IEnumerable<string> GetSupportedImportFormats();

        /// <summary>
        /// 获取支持的导出格式列表
        /// </summary>
        IEnumerable<string> GetSupportedExportFormats();
    }
}
