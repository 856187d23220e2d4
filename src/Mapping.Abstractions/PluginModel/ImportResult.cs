using System.Collections.Generic;

namespace Mapping.Abstractions.PluginModel
{
    /// <summary>
    /// 导入结果
    /// </summary>
    public class ImportResult<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 导入的数据
        /// </summary>
        public List<T> Data { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();
    }
}
