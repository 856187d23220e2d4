/*
 * Resolves a file-format plugin through IPluginService and runs that plugin's synchronous Import
 * or Export on a thread-pool thread with Task.Run, returning the outcome as an ImportResult or
 * ExportResult. Import picks the plugin by the file's extension and export by a format name the
 * caller passes in. Both return early with an error message when no plugin matches. Exceptions are
 * caught and turned into an error entry with Success set to false, so callers read failures from
 * the result instead of catching them. Batch import runs the single-file import for each path, and
 * the format listings read plugin metadata rather than the registered format keys.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mapping.Abstractions.PluginModel;

namespace Mapping.Core.Services
{
    /// <summary>
    /// 导入导出服务
    /// </summary>
    public class ImportExportService
    {
        /// <summary>
        /// Supplies the plugin lookups and metadata; every plugin choice in this class goes through
        /// it.
        /// </summary>
        private readonly IPluginService _pluginService;
        private readonly ILogger<ImportExportService> _logger;

        /// <summary>
        /// The logger is optional; when it is null, every log call is skipped through the
        /// null-conditional operator.
        /// </summary>
        public ImportExportService(IPluginService pluginService, ILogger<ImportExportService> logger = null)
        {
            _pluginService = pluginService;
            _logger = logger;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        public async Task<ImportResult<T>> ImportDataAsync<T>(string filePath, ImportOptions options = null) where T : class
        {
            // The early exits below return this fresh object, so the message they add is its only
            // content.
            var result = new ImportResult<T>();

            try
            {
                if (!File.Exists(filePath))
                {
                    result.Errors.Add($"文件不存在: {filePath}");
                    return result;
                }

                // Path.GetExtension keeps the leading dot, so "data.CSV" gives ".CSV", and the
                // plugin service trims the dot and lower-cases it before lookup; a path with no
                // extension yields an empty string, which finds no plugin.
                var extension = Path.GetExtension(filePath);
                var plugin = _pluginService.GetImportPluginForExtension(extension);
                
                if (plugin == null)
                {
                    result.Errors.Add($"不支持的文件格式: {extension}");
                    return result;
                }

                _logger?.LogInformation("开始导入文件: {FilePath}，使用插件: {PluginName}", filePath, plugin.Metadata.Name);

                // 使用插件导入数据
                result = await Task.Run(() => plugin.Import<T>(filePath, options));

                // The awaited call above replaces the local result with the plugin's own, so from
                // here on the plugin decides Success, Data and Errors.
                if (result.Success)
                {
                    _logger?.LogInformation("导入成功: {FilePath}，导入 {Count} 条记录", filePath, result.Data.Count);
                }
                else
                {
                    _logger?.LogWarning("导入失败: {FilePath}，错误: {Errors}", filePath, string.Join("; ", result.Errors));
                }
            }
            catch (Exception ex)
            {
                // If the exception comes after the plugin has returned, the message is appended to
                // the plugin's result; otherwise it goes into the fresh one.
                result.Success = false;
                result.Errors.Add($"导入过程中发生错误: {ex.Message}");
                _logger?.LogError(ex, "导入文件 {FilePath} 时发生错误", filePath);
            }

            return result;
        }

        /// <summary>
        /// 导出数据（支持 IEnumerable）
        /// </summary>
        public async Task<ExportResult> ExportDataAsync<T>(string filePath, IEnumerable<T> data, string format, ExportOptions options = null) where T : class
        {
            var result = new ExportResult();

            try
            {
                // A null plugin covers both an unknown format and a null or empty one; the error
                // text shows the format exactly as the caller gave it.
                var plugin = _pluginService.GetExportPluginForFormat(format);
                
                if (plugin == null)
                {
                    result.Errors.Add($"不支持的导出格式: {format}");
                    return result;
                }

                // 确保目录存在
                var directory = Path.GetDirectoryName(filePath);
                // GetDirectoryName gives an empty string for a bare file name such as "out.xlsx",
                // meaning the current directory, so nothing is created; CreateDirectory also
                // builds any missing parent folders.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                _logger?.LogInformation("开始导出数据到: {FilePath}，使用插件: {PluginName}", filePath, plugin.Metadata.Name);

                // 使用插件导出数据
                result = await Task.Run(() => plugin.Export<T>(filePath, data, options));

                // FileSize is filled only when the plugin reports success and the path it returned
                // exists. A success whose file cannot be found falls into the warning branch but
                // keeps Success as the plugin set it.
                if (result.Success && File.Exists(result.FilePath))
                {
                    // 获取文件大小
                    result.FileSize = new FileInfo(result.FilePath).Length;
                    _logger?.LogInformation("导出成功: {FilePath}，文件大小: {Size} 字节", result.FilePath, result.FileSize);
                }
                else
                {
                    _logger?.LogWarning("导出失败: {FilePath}，错误: {Errors}", filePath, string.Join("; ", result.Errors));
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Errors.Add($"导出过程中发生错误: {ex.Message}");
                _logger?.LogError(ex, "导出到 {FilePath} 时发生错误", filePath);
            }

            return result;
        }

        /// <summary>
        /// 导出数据（支持单个对象）
        /// </summary>
        public async Task<ExportResult> ExportDataAsync<T>(string filePath, T data, string format, ExportOptions options = null) where T : class
        {
            // Follows the same steps as the sequence overload; the only difference is that one
            // object is handed to the plugin's Export.
            var result = new ExportResult();

            try
            {
                var plugin = _pluginService.GetExportPluginForFormat(format);
                
                if (plugin == null)
                {
                    result.Errors.Add($"不支持的导出格式: {format}");
                    return result;
                }

                // 确保目录存在
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                _logger?.LogInformation("开始导出数据到: {FilePath}，使用插件: {PluginName}", filePath, plugin.Metadata.Name);

                // 使用插件导出数据（传输单个对象）
                result = await Task.Run(() => plugin.Export<T>(filePath, data, options));

                if (result.Success && File.Exists(result.FilePath))
                {
                    // 获取文件大小
                    result.FileSize = new FileInfo(result.FilePath).Length;
                    _logger?.LogInformation("导出成功: {FilePath}，文件大小: {Size} 字节", result.FilePath, result.FileSize);
                }
                else
                {
                    _logger?.LogWarning("导出失败: {FilePath}，错误: {Errors}", filePath, string.Join("; ", result.Errors));
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Errors.Add($"导出过程中发生错误: {ex.Message}");
                _logger?.LogError(ex, "导出到 {FilePath} 时发生错误", filePath);
            }

            return result;
        }

        /// <summary>
        /// 批量导入数据
        /// </summary>
        public async Task<List<ImportResult<T>>> BatchImportAsync<T>(List<string> filePaths, ImportOptions options = null) where T : class
        {
            // Every file's import starts at once, with no limit on how many run together. Because
            // ImportDataAsync catches its own exceptions, one bad file does not fault the batch,
            // and Task.WhenAll keeps the results in the order of filePaths.
            var tasks = filePaths.Select(filePath => 
                ImportDataAsync<T>(filePath, options));

            var results = await Task.WhenAll(tasks);
            return results.ToList();
        }

        /// <summary>
        /// 获取支持的导入格式
        /// </summary>
        public IEnumerable<string> GetSupportedImportFormats()
        {
            // Built from each plugin's metadata Type and SupportedFormats, not from the service's
            // lower-cased lookup table, so Distinct is case-sensitive here: "CSV" and "csv" from
            // two plugins are both listed.
            return _pluginService.GetAvailablePlugins()
                .Where(p => p.Type == PluginType.Import || p.Type == PluginType.Both)
                .SelectMany(p => p.SupportedFormats)
                .Distinct()
                .OrderBy(f => f);
        }

        /// <summary>
        /// 获取支持的导出格式
        /// </summary>
        public IEnumerable<string> GetSupportedExportFormats()
        {
            // Works like the import listing but keeps plugins typed Export or Both.
            return _pluginService.GetAvailablePlugins()
                .Where(p => p.Type == PluginType.Export || p.Type == PluginType.Both)
                .SelectMany(p => p.SupportedFormats)
                .Distinct()
                .OrderBy(f => f);
        }
    }
}
