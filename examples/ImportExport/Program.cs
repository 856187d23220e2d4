/*
 * Demo console program that takes an output directory followed by one or more input files. It
 * lists the registered plugins and the import and export formats, then batch-imports the files as
 * Person records and prints each record and error. It then exports every collected record, and
 * separately the first one, as CSV into the output directory. It exits with 2 on too few arguments
 * and with 0 otherwise, even when imports or exports report failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mapping.Abstractions.PluginModel;
using Mapping.Core.Services;

namespace ImportExport
{
    /// <summary>
    /// 示例记录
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
    /// 示例：批量导入文件，再导出全部记录和第一条记录
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 用法：OUTDIR FILE...
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            // args[0] is the output directory and every later argument is an input file, so at
            // least two arguments are needed.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("用法: dotnet run --project examples/ImportExport -- OUTDIR FILE...");
                return 2;
            }

            // The PluginService is disposed at the end of this block, so all imports and exports
            // have to finish inside it.
            using (var pluginService = new PluginService())
            {
                var service = new ImportExportService(pluginService);
                foreach (var plugin in pluginService.GetAvailablePlugins())
                {
                    Console.WriteLine($"插件: {plugin.Name} ({plugin.Id}), {plugin.Type}");
                }

                Console.WriteLine($"导入格式: {string.Join(", ", service.GetSupportedImportFormats())}");
                Console.WriteLine($"导出格式: {string.Join(", ", service.GetSupportedExportFormats())}");

                var files = args.Skip(1).ToList();
                var results = await service.BatchImportAsync<Person>(files);
                var people = new List<Person>();
                // results[i] is paired with files[i], which relies on BatchImportAsync returning
                // one result per file in input order; the end-to-end test expects counts 1 then 2
                // for the inputs first.csv, all.csv.
                for (var i = 0; i < files.Count; i++)
                {
                    Console.WriteLine($"{files[i]}: Success={results[i].Success}");
                    // ImportResult.Data has no initializer, so a result can carry null Data; the
                    // empty list makes such a file contribute no rows.
                    foreach (var person in results[i].Data ?? new List<Person>())
                    {
                        Console.WriteLine($"  {person.Name}, {person.Age}");
                        people.Add(person);
                    }

                    results[i].Errors.ForEach(e => Console.WriteLine($"  错误: {e}"));
                }

                Print(await service.ExportDataAsync<Person>(Path.Combine(args[0], "all.csv"), people, "csv"));
                // Here a single Person, not a list, is passed, so the call binds to the
                // single-object overload with T inferred as Person; when no rows were imported,
                // FirstOrDefault passes null.
                Print(await service.ExportDataAsync(Path.Combine(args[0], "first.csv"), people.FirstOrDefault(), "csv"));
            }

            return 0;
        }

        /// <summary>
        /// Reports one export result: its Success flag, path and size, then one line per error.
        /// </summary>
        private static void Print(ExportResult result)
        {
            Console.WriteLine($"导出: Success={result.Success}, FilePath={result.FilePath}, FileSize={result.FileSize}");
            result.Errors.ForEach(e => Console.WriteLine($"  错误: {e}"));
        }
    }
}
