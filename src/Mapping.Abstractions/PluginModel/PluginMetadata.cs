using System.Collections.Generic;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 插件元数据
    /// </summary>
    public class PluginMetadata
    {
        /// <summary>
        /// 插件标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 插件名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 插件类型
        /// </summary>
        public PluginType Type { get; set; }

        /// <summary>
        /// 支持的格式
        /// </summary>
        public List<string> SupportedFormats { get; set; }
    }
}
