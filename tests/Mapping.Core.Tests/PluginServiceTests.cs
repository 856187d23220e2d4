/*
 * Tests the PluginService registry: that the first registration of an id or a format wins, that
 * unregistering removes only the plugin's own formats, that disposal goes on past a throwing
 * plugin, and how lookups normalize their keys. Every new PluginService already holds the CSV
 * plugin, which is why CSV and csv appear in the expected lists, except after Dispose.
 */
using System;
using System.Linq;
using Mapping.Abstractions.PluginModel;
using Mapping.Core.Services;
using Xunit;

namespace Mapping.Core.Tests
{
    /// <summary>
    /// 插件注册表与格式查找的测试
    /// </summary>
    public class PluginServiceTests
    {
        /// <summary>
        /// 先注册的标识和格式保留，双向插件填入两个字典
        /// </summary>
        [Fact]
        public void RegisterPlugin_KeepsFirstIdAndFirstFormat()
        {
            using (var service = new PluginService())
            {
                // Registering null is expected to throw ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => service.RegisterPlugin(null));

                // Beta declares "XML" in upper case, yet lookups with "xml" find it and the format
                // lists show "xml", so formats are expected to be lowercased when registered.
                var beta = new TestPlugin("Beta", PluginType.Both, "XML", "json");
                service.RegisterPlugin(beta);
                // The second Beta repeats an existing id and is ignored as a whole: its yaml
                // lookup returns null and yaml appears in no list.
                service.RegisterPlugin(new TestPlugin("Beta", PluginType.Both, "yaml"));
                var alpha = new TestPlugin("Alpha", PluginType.Both, "xml", "ini");
                // Alpha's xml collides with Beta's and Beta keeps it, so Alpha gains only ini.
                service.RegisterPlugin(alpha);

                Assert.Same(beta, service.GetImportPluginForExtension("xml"));
                Assert.Same(beta, service.GetExportPluginForFormat("xml"));
                Assert.Same(alpha, service.GetExportPluginForFormat("ini"));
                Assert.Null(service.GetImportPluginForExtension("yaml"));
                // The plugin names come back sorted, and the duplicate Beta is listed once.
                Assert.Equal(new[] { "Alpha", "Beta", "CSV" }, service.GetAvailablePlugins().Select(m => m.Name));
                Assert.Equal(new[] { "csv", "ini", "json", "xml" }, service.GetSupportedImportFormats());
                Assert.Equal(new[] { "csv", "ini", "json", "xml" }, service.GetSupportedExportFormats());
            }
        }

        /// <summary>
        /// 卸载只移除该插件拥有的格式并释放它，未知标识返回 false
        /// </summary>
        [Fact]
        public void UnregisterPlugin_RemovesOnlyOwnFormatsAndDisposes()
        {
            using (var service = new PluginService())
            {
                var beta = new TestPlugin("Beta", PluginType.Both, "xml", "json");
                var alpha = new TestPlugin("Alpha", PluginType.Both, "xml", "ini");
                service.RegisterPlugin(beta);
                service.RegisterPlugin(alpha);

                // Removing Beta drops xml completely even though Alpha also declared it; the
                // lookup does not fall back to Alpha.
                Assert.True(service.UnregisterPlugin("Beta"));
                Assert.True(beta.Disposed);
                Assert.False(alpha.Disposed);
                Assert.Null(service.GetImportPluginForExtension("xml"));
                Assert.Null(service.GetExportPluginForFormat("json"));
                Assert.Same(alpha, service.GetImportPluginForExtension("ini"));
                // A second unregister of the same id finds nothing and returns false.
                Assert.False(service.UnregisterPlugin("Beta"));
            }
        }

        /// <summary>
        /// 释放时越过抛出异常的插件，之后清空所有字典
        /// </summary>
        [Fact]
        public void Dispose_ContinuesPastThrowingPluginAndClears()
        {
            // This service is not in a using block because the test disposes it directly and then
            // inspects the emptied service.
            var service = new PluginService();
            var throwing = new TestPlugin("Throwing", PluginType.Both, "xml") { ThrowOnDispose = true };
            var other = new TestPlugin("Other", PluginType.Both, "json");
            service.RegisterPlugin(throwing);
            service.RegisterPlugin(other);

            // The throwing plugin is registered first; "other" still being disposed, with no
            // exception escaping, shows that Dispose continues past the failure.
            service.Dispose();

            Assert.True(throwing.Disposed);
            Assert.True(other.Disposed);
            // The CSV plugin loaded at construction is gone too, so all three lists are empty.
            Assert.Empty(service.GetAvailablePlugins());
            Assert.Empty(service.GetSupportedImportFormats());
            Assert.Empty(service.GetSupportedExportFormats());
        }

        /// <summary>
        /// 导入查找去掉点并转小写，导出查找只转小写
        /// </summary>
        [Fact]
        public void FormatLookup_NormalizesExtensionButNotExportFormat()
        {
            using (var service = new PluginService())
            {
                var plugin = new TestPlugin("Xml", PluginType.Both, "xml");
                service.RegisterPlugin(plugin);

                // Import lookup strips a leading dot and lowercases the key; null and "" return
                // null rather than throwing.
                Assert.Same(plugin, service.GetImportPluginForExtension(".XML"));
                Assert.Same(plugin, service.GetImportPluginForExtension("xml"));
                Assert.Null(service.GetImportPluginForExtension(null));
                Assert.Null(service.GetImportPluginForExtension(""));
                Assert.Same(plugin, service.GetExportPluginForFormat("XML"));
                // Export lookup only lowercases, so a key with a dot finds nothing.
                Assert.Null(service.GetExportPluginForFormat(".xml"));
                Assert.Null(service.GetExportPluginForFormat(""));
            }
        }
    }
}
