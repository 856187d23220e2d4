/*
 * Tests that ImportExportService reports failures in the returned Errors lists rather than
 * throwing. Each test registers a TestPlugin, whose import and export always throw, alongside the
 * CSV plugin that every PluginService already holds. Format-list tests check that formats are
 * taken from plugin metadata, filtered by plugin type, de-duplicated and sorted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mapping.Abstractions.PluginModel;
using Mapping.Core.Services;
using Xunit;

namespace Mapping.Core.Tests
{
    /// <summary>
    /// 导入导出服务的错误路径与格式列表测试
    /// </summary>
    public class ImportExportServiceTests
    {
        /// <summary>
        /// Returns the full path of a new uniquely named directory under the temp folder; nothing
        /// here deletes it.
        /// </summary>
        private static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// 文件不存在、扩展名不支持、插件抛出异常都作为错误返回
        /// </summary>
        [Fact]
        public async Task ImportDataAsync_ReportsErrors()
        {
            using (var plugins = new PluginService())
            {
                // The xml format maps to a plugin that throws, which exercises the service's
                // exception path.
                plugins.RegisterPlugin(new TestPlugin("Failing", PluginType.Both, "xml"));
                var service = new ImportExportService(plugins);
                var directory = NewDirectory();
                var xml = Path.Combine(directory, "data.xml");
                var txt = Path.Combine(directory, "data.txt");
                // Both files have to exist so that the missing-file check passes and the service
                // goes on to the extension lookup and the plugin.
                File.WriteAllText(xml, "x");
                File.WriteAllText(txt, "x");

                // Three failures in order: none.xml does not exist, .txt has no import plugin, and
                // .xml reaches the throwing plugin, whose message is wrapped after a fixed prefix.
                var missing = await service.ImportDataAsync<string>(Path.Combine(directory, "none.xml"));
                var unsupported = await service.ImportDataAsync<string>(txt);
                var failed = await service.ImportDataAsync<string>(xml);

                Assert.False(missing.Success);
                Assert.StartsWith("文件不存在: ", missing.Errors.Single());
                Assert.Equal("不支持的文件格式: .txt", unsupported.Errors.Single());
                Assert.False(failed.Success);
                Assert.Equal("导入过程中发生错误: import failed", failed.Errors.Single());
            }
        }

        /// <summary>
        /// 两种导出：格式不支持作为错误返回，先创建目录，插件抛出异常时 Success 为 false
        /// </summary>
        [Fact]
        public async Task ExportDataAsync_ReportsErrors()
        {
            using (var plugins = new PluginService())
            {
                plugins.RegisterPlugin(new TestPlugin("Failing", PluginType.Both, "xml"));
                var service = new ImportExportService(plugins);
                // Neither the list nor the item subdirectory exists yet; the checks at the end
                // expect the service to create them even though the plugin then throws.
                var listPath = Path.Combine(NewDirectory(), "list", "out.xml");
                var itemPath = Path.Combine(NewDirectory(), "item", "out.xml");

                // ".xml" fails because export lookup lowercases the format but keeps the dot,
                // while "XML" below matches the registered xml format.
                var unsupportedList = await service.ExportDataAsync<string>(listPath, new[] { "a" }, ".xml");
                var unsupportedItem = await service.ExportDataAsync(itemPath, "a", "json");
                // The two plugin messages differ, which shows that a collection reaches the list
                // overload and a single string reaches the item overload.
                var failedList = await service.ExportDataAsync<string>(listPath, new[] { "a" }, "xml");
                var failedItem = await service.ExportDataAsync(itemPath, "a", "XML");

                Assert.Equal("不支持的导出格式: .xml", unsupportedList.Errors.Single());
                Assert.Equal("不支持的导出格式: json", unsupportedItem.Errors.Single());
                Assert.False(failedList.Success);
                Assert.Equal("导出过程中发生错误: export list failed", failedList.Errors.Single());
                Assert.True(Directory.Exists(Path.GetDirectoryName(listPath)));
                Assert.False(failedItem.Success);
                Assert.Equal("导出过程中发生错误: export item failed", failedItem.Errors.Single());
                Assert.True(Directory.Exists(Path.GetDirectoryName(itemPath)));
            }
        }

        /// <summary>
        /// 支持的格式来自元数据，按插件类型筛选，去重并排序
        /// </summary>
        [Fact]
        public void SupportedFormats_ComeFromMetadataByPluginType()
        {
            using (var plugins = new PluginService())
            {
                // The expected lists trace as follows: import = csv from the CSV plugin + Reader
                // (xml, ini) + Both (yaml, xml), giving csv, ini, xml, yaml; export = csv + Writer
                // (json, xml) + Both, giving csv, json, xml, yaml.
                plugins.RegisterPlugin(new TestPlugin("Reader", PluginType.Import, "xml", "ini"));
                plugins.RegisterPlugin(new TestPlugin("Writer", PluginType.Export, "json", "xml"));
                plugins.RegisterPlugin(new TestPlugin("Both", PluginType.Both, "yaml", "xml"));
                var service = new ImportExportService(plugins);

                Assert.Equal(new[] { "csv", "ini", "xml", "yaml" }, service.GetSupportedImportFormats());
                Assert.Equal(new[] { "csv", "json", "xml", "yaml" }, service.GetSupportedExportFormats());
            }
        }
    }
}
