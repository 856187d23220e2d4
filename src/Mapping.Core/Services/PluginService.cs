/*
 * Discovers, registers and indexes plugins. The constructor makes sure a Plugins folder exists
 * under the application base directory, then creates each concrete IPlugin type found, first in
 * this assembly and then in each DLL beneath that folder. Each plugin whose Initialize returns
 * true goes through RegisterPlugin, which files it by Metadata.Id and by each lower-cased format
 * it reports as an import or export plugin. Lookups by extension or format read those format
 * tables, while unregistering and disposal remove entries and dispose the plugins. Because every
 * table uses TryAdd, the first plugin to claim an Id or a format keeps it.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mapping.Abstractions.PluginModel;
using Mapping.Core.Extensions;

namespace Mapping.Core.Services
{
    /// <summary>
    /// 插件服务实现
    /// </summary>
    public class PluginService : IPluginService
    {
        /// <summary>
        /// Keyed by Metadata.Id; holds every registered plugin and is the source for
        /// GetAvailablePlugins and Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<string, IPlugin> _plugins = new ConcurrentDictionary<string, IPlugin>();
        /// <summary>
        /// Keyed by lower-cased import format, each mapping to the first registered plugin that
        /// listed it; the export table below works the same way.
        /// </summary>
        private readonly ConcurrentDictionary<string, IImportPlugin> _importPlugins = new ConcurrentDictionary<string, IImportPlugin>();
        private readonly ConcurrentDictionary<string, IExportPlugin> _exportPlugins = new ConcurrentDictionary<string, IExportPlugin>();
        private readonly ILogger<PluginService> _logger;
        private readonly string _pluginsDirectory;

        public PluginService(ILogger<PluginService> logger = null)
        {
            _logger = logger;

            // Fixed to a Plugins folder next to the application's base directory, created during
            // construction so it exists before scanning.
            _pluginsDirectory = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory, "Plugins");

            // 确保插件目录存在
            if (!Directory.Exists(_pluginsDirectory))
            {
                Directory.CreateDirectory(_pluginsDirectory);
            }

            // 加载插件
            LoadPlugins();
        }

        /// <summary>
        /// 加载插件（统一入口，按优先级加载）
        /// </summary>
        private void LoadPlugins()
        {
            // Internal plugins load first, and TryAdd keeps the first entry, so they win any Id or
            // format clash with a DLL plugin; if both claim "csv", csv lookups go to the internal
            // one.
            try
            {
                // 1. 先加载内部插件
                LoadInternalPlugins();

                // 2. 再加载外部插件（从插件目录加载 DLL）
                LoadExternalPlugins();

                _logger?.LogInformation("已加载 {Count} 个插件", _plugins.Count);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "加载插件时发生错误");
            }
        }

        /// <summary>
        /// 加载内部插件（从当前程序集）
        /// </summary>
        private void LoadInternalPlugins()
        {
            try
            {
                // 从当前程序集加载内部插件
                var pluginTypes = Assembly.GetExecutingAssembly()
                    .GetTypes()
                    .Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);

                // Activator.CreateInstance needs a public parameterless constructor. A type
                // without one, or whose Initialize throws, is logged and skipped without stopping
                // the loop, while a false from Initialize skips the type silently.
                foreach (var type in pluginTypes)
                {
                    try
                    {
                        var plugin = Activator.CreateInstance(type) as IPlugin;
                        if (plugin != null && plugin.Initialize())
                        {
                            RegisterPlugin(plugin);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "初始化内部插件 {Type} 失败", type.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "加载内部插件失败");
            }
        }

        /// <summary>
        /// 加载外部插件（扫描插件目录及其子目录中的 DLL）
        /// </summary>
        private void LoadExternalPlugins()
        {
            if (!Directory.Exists(_pluginsDirectory)) return;

            // AllDirectories includes subfolders, so plugin DLLs may sit in their own folders
            // beneath Plugins.
            var dllFiles = Directory.GetFiles(_pluginsDirectory, "*.dll", SearchOption.AllDirectories);
            foreach (var dllFile in dllFiles)
            {
                try
                {
                    // A file that is not a loadable assembly, or whose GetTypes fails, is caught
                    // by the outer handler, and only that file is skipped.
                    var assembly = Assembly.LoadFrom(dllFile);
                    var pluginTypes = assembly.GetTypes()
                        .Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);

                    foreach (var type in pluginTypes)
                    {
                        try
                        {
                            var plugin = Activator.CreateInstance(type) as IPlugin;
                            if (plugin != null && plugin.Initialize())
                            {
                                RegisterPlugin(plugin);
                                _logger?.LogInformation("成功加载插件: {PluginName} ({PluginId})", plugin.Metadata.Name, plugin.Metadata.Id);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogError(ex, "初始化插件 {Type} 失败", type.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "加载插件文件 {File} 失败", dllFile);
                }
            }
        }

        /// <summary>
        /// 获取所有可用插件
        /// </summary>
        public IEnumerable<PluginMetadata> GetAvailablePlugins()
        {
            // Sorted by display name, not by Id.
            return _plugins.Values.Select(p => p.Metadata).OrderBy(m => m.Name);
        }

        /// <summary>
        /// 注册插件
        /// </summary>
        public void RegisterPlugin(IPlugin plugin)
        {
            // A null plugin throws, whereas a duplicate Id below is ignored.
            if (plugin == null)
                throw new ArgumentNullException(nameof(plugin));

            // If the Id is already taken, TryAdd fails and nothing else happens: the plugin's
            // formats are not indexed and no log entry is written.
            var metadata = plugin.Metadata;

            // 添加到总插件字典
            if (_plugins.TryAdd(metadata.Id, plugin))
            {
                // 根据插件类型添加到对应的字典
                if (plugin is IImportPlugin importPlugin)
                {
                    // A plugin can be both an import and an export plugin. Each format is
                    // lower-cased so lookups ignore case, and a format already held by another
                    // plugin stays with that plugin.
                    foreach (var format in importPlugin.SupportedImportFormats)
                    {
                        _importPlugins.TryAdd(format.ToLowerInvariant(), importPlugin);
                    }
                }

                if (plugin is IExportPlugin exportPlugin)
                {
                    foreach (var format in exportPlugin.SupportedExportFormats)
                    {
                        _exportPlugins.TryAdd(format.ToLowerInvariant(), exportPlugin);
                    }
                }

                _logger?.LogInformation("插件注册成功: {Name} ({Id})", metadata.Name, metadata.Id);
            }
        }

        /// <summary>
        /// 卸载插件
        /// </summary>
        public bool UnregisterPlugin(string pluginId)
        {
            // Returns false and changes nothing when the Id is not registered.
            if (_plugins.TryRemove(pluginId, out var plugin))
            {
                // 从导入插件字典中移除
                var importFormats = _importPlugins
                    .Where(kv => kv.Value.Metadata.Id == pluginId)
                    .Select(kv => kv.Key)
                    .ToList();

                // Only formats currently mapped to this plugin are removed; a format it listed but
                // lost to an earlier plugin stays with that plugin. A removed format is not handed
                // to another registered plugin that also lists it, so it stays unsupported until
                // something registers it again.
                foreach (var format in importFormats)
                {
                    _importPlugins.TryRemove(format, out _);
                }

                // 从导出插件字典中移除
                var exportFormats = _exportPlugins
                    .Where(kv => kv.Value.Metadata.Id == pluginId)
                    .Select(kv => kv.Key)
                    .ToList();

                foreach (var format in exportFormats)
                {
                    _exportPlugins.TryRemove(format, out _);
                }

                // 释放插件资源
                plugin.Dispose();

                _logger?.LogInformation("插件卸载成功: {PluginId}", pluginId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 根据文件扩展名获取导入插件
        /// </summary>
        public IImportPlugin GetImportPluginForExtension(string extension)
        {
            // A null, empty or unregistered extension returns null. The leading dot is trimmed and
            // the case folded, so ".XLSX" becomes "xlsx".
            if (string.IsNullOrEmpty(extension))
                return null;

            var normalized = extension.TrimStart('.').ToLowerInvariant();
            return _importPlugins.GetValueOrDefault(normalized);
        }

        /// <summary>
        /// 根据格式获取导出插件
        /// </summary>
        public IExportPlugin GetExportPluginForFormat(string format)
        {
            // Unlike the import lookup, no dot is trimmed here, so ".csv" finds nothing while
            // "CSV" matches "csv".
            if (string.IsNullOrEmpty(format))
                return null;

            var normalized = format.ToLowerInvariant();
            return _exportPlugins.GetValueOrDefault(normalized);
        }

        /// <summary>
        /// 获取支持的导入格式列表
        /// </summary>
        public IEnumerable<string> GetSupportedImportFormats()
        {
            // Lists the lower-cased lookup keys, so each format appears once however the plugins
            // spelled it.
            return _importPlugins.Keys.OrderBy(k => k);
        }

        /// <summary>
        /// 获取支持的导出格式列表
        /// </summary>
        public IEnumerable<string> GetSupportedExportFormats()
        {
            return _exportPlugins.Keys.OrderBy(k => k);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Each plugin's Dispose runs in its own try, so one failing plugin does not stop the
            // others. The tables are cleared afterwards, leaving the service with no plugins, and
            // nothing in this class loads them again.
            foreach (var plugin in _plugins.Values)
            {
                try
                {
                    plugin.Dispose();
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "释放插件 {PluginId} 时发生错误", plugin.Metadata.Id);
                }
            }

            _plugins.Clear();
            _importPlugins.Clear();
            _exportPlugins.Clear();
        }
    }
}
