/*
 * Test double that implements both plugin interfaces. Its id, which doubles as its name, its type
 * and its formats come from the constructor. Its import and both export overloads always throw,
 * each with its own message, so tests can tell which path ran. Dispose records the call and can
 * throw on request, for the disposal tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mapping.Abstractions.PluginModel;

namespace Mapping.Core.Tests
{
    /// <summary>
    /// 测试插件：同时实现导入和导出，元数据类型由测试指定，导入导出时抛出异常
    /// </summary>
    public class TestPlugin : IImportPlugin, IExportPlugin
    {
        /// <summary>
        /// 以标识（兼作名称）、类型和格式创建插件
        /// </summary>
        public TestPlugin(string id, PluginType type, params string[] formats)
        {
            // Formats are kept exactly as given, without lowercasing. Both format properties
            // return this same list whatever the Type, so the import and export lists can differ
            // only through Metadata.Type.
            Metadata = new PluginMetadata { Id = id, Name = id, Type = type, SupportedFormats = formats.ToList() };
        }

        /// <summary>
        /// 插件元数据
        /// </summary>
        public PluginMetadata Metadata { get; }

        /// <summary>
        /// 支持的导入格式
        /// </summary>
        public IEnumerable<string> SupportedImportFormats => Metadata.SupportedFormats;

        /// <summary>
        /// 支持的导出格式
        /// </summary>
        public IEnumerable<string> SupportedExportFormats => Metadata.SupportedFormats;

        /// <summary>
        /// 是否已释放
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// 释放时是否抛出异常
        /// </summary>
        public bool ThrowOnDispose { get; set; }

        /// <summary>
        /// 初始化插件
        /// </summary>
        public bool Initialize() => true;

        /// <summary>
        /// 导入时抛出异常
        /// </summary>
        public ImportResult<T> Import<T>(string filePath, ImportOptions options) where T : class
            => throw new InvalidOperationException("import failed");

        /// <summary>
        /// 导出集合时抛出异常
        /// </summary>
        public ExportResult Export<T>(string filePath, IEnumerable<T> data, ExportOptions options) where T : class
            => throw new InvalidOperationException("export list failed");

        /// <summary>
        /// 导出单个对象时抛出异常
        /// </summary>
        public ExportResult Export<T>(string filePath, T data, ExportOptions options) where T : class
            => throw new InvalidOperationException("export item failed");

        /// <summary>
        /// 记录释放，按需抛出异常
        /// </summary>
        public void Dispose()
        {
            // Disposed is set before the optional throw, so a test can see that the call happened
            // even when it throws.
            Disposed = true;
            if (ThrowOnDispose)
                throw new InvalidOperationException("dispose failed");
        }
    }
}
