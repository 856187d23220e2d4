// 替身：代替外部的格式插件（外部代码在此无法获得），只实现 Mapping.Core 调用的成员。
// 纯手写的逗号分隔值读写，不加引号、不转义，部署时作为独立 DLL 放入 Plugins 文件夹。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mapping.Abstractions.PluginModel;

namespace CsvPlugin
{
    /// <summary>
    /// CSV 导入导出插件（替身）
    /// </summary>
    public class CsvFormatPlugin : IImportPlugin, IExportPlugin
    {
        /// <summary>
        /// 插件元数据
        /// </summary>
        public PluginMetadata Metadata { get; } = new PluginMetadata
        {
            Id = "csv",
            Name = "CSV",
            Type = PluginType.Both,
            SupportedFormats = new List<string> { "csv" }
        };

        /// <summary>
        /// 支持的导入格式
        /// </summary>
        public IEnumerable<string> SupportedImportFormats => Metadata.SupportedFormats;

        /// <summary>
        /// 支持的导出格式
        /// </summary>
        public IEnumerable<string> SupportedExportFormats => Metadata.SupportedFormats;

        /// <summary>
        /// 初始化插件
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// 按表头列名把每一行读入 T 的公共属性
        /// </summary>
        public ImportResult<T> Import<T>(string filePath, ImportOptions options) where T : class
        {
            var lines = File.ReadAllLines(filePath);
            var columns = lines.Length > 0 ? lines[0].Split(',') : new string[0];
            var result = new ImportResult<T> { Success = true, Data = new List<T>() };

            foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
            {
                var item = Activator.CreateInstance<T>();
                var values = line.Split(',');
                for (var i = 0; i < columns.Length && i < values.Length; i++)
                {
                    var property = typeof(T).GetProperty(columns[i]);
                    if (property != null && property.CanWrite)
                    {
                        property.SetValue(item, Convert.ChangeType(values[i], property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }

                result.Data.Add(item);
            }

            return result;
        }

        /// <summary>
        /// 写出 T 的公共属性表头，每个对象一行
        /// </summary>
        public ExportResult Export<T>(string filePath, IEnumerable<T> data, ExportOptions options) where T : class
        {
            var properties = typeof(T).GetProperties();
            var lines = new List<string> { string.Join(",", properties.Select(p => p.Name)) };
            lines.AddRange(data.Select(item => string.Join(",",
                properties.Select(p => Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture)))));

            File.WriteAllLines(filePath, lines);
            return new ExportResult { Success = true, FilePath = filePath };
        }

        /// <summary>
        /// 通过集合导出写出单个对象
        /// </summary>
        public ExportResult Export<T>(string filePath, T data, ExportOptions options) where T : class
        {
            return Export<T>(filePath, new[] { data }, options);
        }

        /// <summary>
        /// 释放资源（无资源可释放）
        /// </summary>
        public void Dispose()
        {
        }
    }
}
