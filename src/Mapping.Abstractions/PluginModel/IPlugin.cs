using System;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 插件基础接口
    /// </summary>
    public interface IPlugin : IDisposable
    {
        /// <summary>
        /// 插件元数据
        /// </summary>
        PluginMetadata Metadata { get; }

        /// <summary>
        /// 初始化插件，返回 false 时插件不被注册
        /// </summary>
        bool Initialize();
    }
}
