/*
 * End-to-end tests that build a real PluginService, which the first test expects to load the CSV
 * plugin from the Plugins folder under the application base directory. The tests drive
 * ImportExportService through the CSV plugin. One test plants a file that is not an assembly to
 * check that loading skips it. The other exports to a fresh temp directory and reads the files
 * back, singly and in a batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mapping.Core.Services;
using Xunit;

namespace Mapping.Core.Tests
{
    /// <summary>
    /// 通过 Plugins 文件夹中的 CSV 插件完成的端到端测试
    /// </summary>
    public class EndToEndTests
    {
        /// <summary>
        /// 测试记录
        /// </summary>
        public class Person
        {
            /// <summary>
            /// 姓名
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 年龄
            /// </summary>
            public int Age { get; set; }
        }

        /// <summary>
        /// 启动时从 Plugins 文件夹加载 CSV 插件，跳过不是程序集的 DLL
        /// </summary>
        [Fact]
        public void PluginService_LoadsCsvPluginAndSkipsBrokenDll()
        {
            // The broken DLL stays in Plugins/broken after the test, so every later PluginService
            // in the run also has to skip it.
            var broken = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Plugins", "broken"));
            File.WriteAllText(Path.Combine(broken.FullName, "NotAnAssembly.dll"), "not an assembly");

            using (var plugins = new PluginService())
            {
                // The lookup is given a leading dot. The Same check expects one CSV instance to
                // serve both the import and the export lookup.
                var csv = plugins.GetImportPluginForExtension(".csv");
                Assert.Equal("csv", csv.Metadata.Id);
                Assert.Same(csv, plugins.GetExportPluginForFormat("csv"));
            }
        }

        /// <summary>
        /// 导出集合和单个对象，再单独导入和批量导入
        /// </summary>
        [Fact]
        public async Task ExportThenImport_RoundTripsThroughCsvPlugin()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The out subdirectory does not exist yet, so the export has to create it.
            var all = Path.Combine(root, "out", "all.csv");
            var first = Path.Combine(root, "out", "first.csv");
            var people = new List<Person> { new Person { Name = "Alice", Age = 34 }, new Person { Name = "Bob", Age = 27 } };

            using (var plugins = new PluginService())
            {
                var service = new ImportExportService(plugins);

                var exportedAll = await service.ExportDataAsync<Person>(all, people, "csv");
                // This export uses the single-object overload, so first.csv holds one row and
                // all.csv holds two; the batch of first then all is therefore expected to give
                // counts 1, 2 in list order.
                var exportedFirst = await service.ExportDataAsync(first, people[0], "csv");
                var imported = await service.ImportDataAsync<Person>(all);
                var batch = await service.BatchImportAsync<Person>(new List<string> { first, all });

                Assert.True(exportedAll.Success);
                // The CSV plugin returns FileSize 0, so this check passes only if the service
                // measures the written file afterwards.
                Assert.Equal(new FileInfo(all).Length, exportedAll.FileSize);
                Assert.True(exportedFirst.Success);
                Assert.Equal(new FileInfo(first).Length, exportedFirst.FileSize);
                Assert.True(imported.Success);
                Assert.Equal(new[] { "Alice 34", "Bob 27" }, imported.Data.Select(p => $"{p.Name} {p.Age}"));
                Assert.Equal(new[] { 1, 2 }, batch.Select(r => r.Data.Count));
                Assert.Equal("Alice", batch[0].Data.Single().Name);
            }

            // The cleanup is skipped if an assertion above throws, which leaves the temp folder
            // behind.
            Directory.Delete(root, true);
        }
    }
}
