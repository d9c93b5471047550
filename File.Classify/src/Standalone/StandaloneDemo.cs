/*
 * A console walkthrough that prints sample path templates, extension-based rule matches, further
 * template scenarios and a fixed feature list, in that order. It does not call
 * ClassificationEngine or VariableSystem. Instead, each section builds its own variable dictionary
 * or anonymous rule list and uses the private ResolvePath and FindMatchingRule helpers at the end
 * of the class. The sections share no state, and an exception stops all remaining sections before
 * the final key wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using File.Classify.Models;
using File.Classify.Services;

namespace File.Classify.Standalone
{
    /// <summary>
    /// 文件分类器独立演示程序
    /// 展示变量系统、分类逻辑和核心功能
    /// </summary>
    public static class StandaloneDemo
    {
        public static void RunDemo()
        {
            // Set first so the Chinese text and emoji are written as UTF-8 rather than in the
            // console's default encoding.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Console.WriteLine("===================================");
            Console.WriteLine("       文件分类器 - 独立演示        ");
            Console.WriteLine("===================================\n");

            // One try covers all four sections, so an error in an early section skips the later
            // ones and only its message is printed.
            try
            {
                DemoVariableSystem();
                DemoClassificationLogic();
                DemoPathGeneration();
                ShowFeatureSummary();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ 演示过程中发生错误: {ex.Message}");
            }

            Console.WriteLine("\n按任意键退出...");
            // This sits outside the try; Console.ReadKey throws when console input is redirected.
            Console.ReadKey();
        }

        /// <summary>
        /// 演示变量系统功能
        /// </summary>
        private static void DemoVariableSystem()
        {
            Console.WriteLine("🔧 变量系统演示");
            Console.WriteLine("================");

            // The sample data is an anonymous object, not a FileInfo. Size 2097152 is 2 × 1024 ×
            // 1024, which FormatSize prints as "2 MB".
            var sampleFile = new
            {
                Name = "重要报告_2024年度.pdf",
                NameWithoutExt = "重要报告_2024年度",
                Extension = ".pdf",
                Size = 2097152L, // 2 MB
                CreationTime = new DateTime(2024, 3, 15, 14, 30, 0),
                DirectoryPath = @"C:\Users\张三\Downloads"
            };

            Console.WriteLine($"📄 示例文件: {sampleFile.Name}");
            Console.WriteLine($"📅 创建时间: {sampleFile.CreationTime:yyyy-MM-dd HH:mm}");
            Console.WriteLine($"📊 文件大小: {FormatSize(sampleFile.Size)}\n");

            // Keys are placeholder names without braces. Month and Day are zero-padded (March
            // gives "03"), and MonthName follows the current culture. The folder entries come from
            // the running user's environment, with Downloads built by appending "Downloads" to the
            // profile folder.
            var variables = new Dictionary<string, string>
            {
                ["FileName"] = sampleFile.NameWithoutExt,
                ["FileExt"] = sampleFile.Extension.TrimStart('.'),
                ["FileFullName"] = sampleFile.Name,
                ["Year"] = sampleFile.CreationTime.Year.ToString(),
                ["Month"] = sampleFile.CreationTime.Month.ToString("D2"),
                ["Day"] = sampleFile.CreationTime.Day.ToString("D2"),
                ["MonthName"] = sampleFile.CreationTime.ToString("MMMM"),
                ["Date"] = sampleFile.CreationTime.ToString("yyyy-MM-dd"),
                ["Documents"] = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                ["Pictures"] = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                ["Desktop"] = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                ["Downloads"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
            };

            // A placeholder with no dictionary entry is left as written. The third template uses
            // no folder variable, so its result keeps the fixed D: root.
            var templates = new[]
            {
                @"{Documents}\{Year}年文档\{Month}月\{FileName}",
                @"{Pictures}\PDF文档\{Year}\{MonthName}",
                @"D:\整理后\按日期分类\{Date}\{FileName}",
                @"{Desktop}\临时文件\{FileExt}类型\{FileName}"
            };

            foreach (var template in templates)
            {
                // Each template is resolved independently against the same dictionary, so results
                // differ only by template.
                string result = ResolvePath(template, variables);
                Console.WriteLine($"📂 模板: {template}");
                Console.WriteLine($"   ➜ 结果: {result}\n");
            }
        }

        /// <summary>
        /// 演示分类逻辑功能
        /// </summary>
        private static void DemoClassificationLogic()
        {
            Console.WriteLine("⚙️ 分类逻辑演示");
            Console.WriteLine("================");

            // All four anonymous rules have the same shape, so they form one array, which
            // FindMatchingRule accepts as dynamic[].
            var rules = new[]
            {
                new { Name = "📸 图片文件", Extensions = new[] { "jpg", "jpeg", "png", "gif", "bmp" }, Target = @"{Pictures}\{Year}\{MonthName}" },
                new { Name = "📄 PDF文档", Extensions = new[] { "pdf" }, Target = @"{Documents}\PDF文档\{Year}" },
                new { Name = "🎵 音乐文件", Extensions = new[] { "mp3", "wav", "flac", "aac" }, Target = @"{Music}\{FileExt}格式" },
                new { Name = "📦 压缩文件", Extensions = new[] { "zip", "rar", "7z", "tar" }, Target = @"{Downloads}\压缩包\{Date}" }
            };

            // Ext is given without a dot, as in the rule lists; the .docx entry appears in no rule
            // and takes the no-match branch.
            var testFiles = new[]
            {
                new { Name = "春游照片.jpg", Ext = "jpg" },
                new { Name = "工作报告.pdf", Ext = "pdf" },
                new { Name = "背景音乐.mp3", Ext = "mp3" },
                new { Name = "项目文件.zip", Ext = "zip" },
                new { Name = "文档.docx", Ext = "docx" }
            };

            Console.WriteLine("🔍 文件分类匹配结果:\n");

            foreach (var file in testFiles)
            {
                var matchedRule = FindMatchingRule(file.Ext, rules);
                if (matchedRule != null)
                {
                    Console.WriteLine($"✅ {file.Name}");
                    Console.WriteLine($"   └─ 匹配规则: {matchedRule.Name}");
                    // Target is printed as the raw template, braces included, because nothing
                    // resolves it in this section.
                    Console.WriteLine($"   └─ 目标路径: {matchedRule.Target}");
                }
                else
                {
                    Console.WriteLine($"❌ {file.Name} - 无匹配规则");
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// 演示路径生成功能
        /// </summary>
        private static void DemoPathGeneration()
        {
            Console.WriteLine("📁 路径生成演示");
            Console.WriteLine("===============");

            // The third scenario uses DateTime.Now, so its output varies between runs. Its .pptx
            // extension is not listed in GetFileCategory, so FileCategory takes the catch-all
            // value.
            var scenarios = new[]
            {
                new
                {
                    Desc = "按年月整理图片",
                    Template = @"{Pictures}\{Year}年照片\{MonthName}\{FileName}",
                    File = new { Name = "family_photo.jpg", Time = new DateTime(2024, 8, 15) }
                },
                new
                {
                    Desc = "工作文档归档",
                    Template = @"{Documents}\工作文档\{Year}\Q{Quarter}季度\{FileName}",
                    File = new { Name = "quarterly_report.pdf", Time = new DateTime(2024, 9, 1) }
                },
                new
                {
                    Desc = "按文件类型分类",
                    Template = @"D:\分类存储\{FileCategory}\{FileExt}格式\{FileName}",
                    File = new { Name = "presentation.pptx", Time = DateTime.Now }
                }
            };

            foreach (var scenario in scenarios)
            {
                Console.WriteLine($"📋 场景: {scenario.Desc}");
                Console.WriteLine($"   模板: {scenario.Template}");

                // Pictures and Documents are fixed sample paths here, unlike the environment
                // lookups in DemoVariableSystem. Quarter uses integer division, so September gives
                // (9 - 1) / 3 + 1 = 3 and August gives 3 as well.
                var vars = new Dictionary<string, string>
                {
                    ["FileName"] = Path.GetFileNameWithoutExtension(scenario.File.Name),
                    ["FileExt"] = Path.GetExtension(scenario.File.Name).TrimStart('.'),
                    ["Year"] = scenario.File.Time.Year.ToString(),
                    ["MonthName"] = scenario.File.Time.ToString("MMMM"),
                    ["Quarter"] = ((scenario.File.Time.Month - 1) / 3 + 1).ToString(),
                    ["FileCategory"] = GetFileCategory(Path.GetExtension(scenario.File.Name)),
                    ["Pictures"] = @"C:\Users\用户\Pictures",
                    ["Documents"] = @"C:\Users\用户\Documents"
                };

                string result = ResolvePath(scenario.Template, vars);
                Console.WriteLine($"   ➜ 生成: {result}\n");
            }
        }

        /// <summary>
        /// 显示功能特性总结
        /// </summary>
        private static void ShowFeatureSummary()
        {
            // Prints fixed text only; nothing in this method exercises or checks the listed
            // features.
            Console.WriteLine("📋 软件功能特性");
            Console.WriteLine("===============");
            Console.WriteLine("✨ 核心功能:");
            Console.WriteLine("   • 🔄 智能变量系统 - 40+ 内置变量，支持路径、时间、文件属性等");
            Console.WriteLine("   • 🎯 灵活规则引擎 - 多种匹配模式：精确、包含、通配符、正则表达式");
            Console.WriteLine("   • 📊 文件信息提取 - 自动识别MIME类型、文件大小、创建时间等");
            Console.WriteLine("   • 🗂️ 自动路径生成 - 根据变量模板自动创建目标文件夹结构");
            Console.WriteLine("");
            Console.WriteLine("🚀 高级功能:");
            Console.WriteLine("   • 📱 现代化界面 - 基于Avalonia UI + Semi Design风格");
            Console.WriteLine("   • 👀 实时文件监控 - 自动监控指定文件夹的文件变化");
            Console.WriteLine("   • 📦 批量处理 - 支持一次处理数千个文件");
            Console.WriteLine("   • ⚙️ 配置管理 - 导入/导出配置，规则备份恢复");
            Console.WriteLine("   • 🔧 操作选项 - 支持移动、复制、删除、重命名操作");
            Console.WriteLine("");
            Console.WriteLine("🛡️ 安全特性:");
            Console.WriteLine("   • 🔒 文件占用检测 - 确保文件不被其他程序使用");
            Console.WriteLine("   • 📝 操作日志 - 详细记录所有文件操作历史");
            Console.WriteLine("   • ↩️ 重名处理 - 自动处理目标位置文件重名冲突");
            Console.WriteLine("   • ⏱️ 延时处理 - 避免频繁操作，确保文件写入完成");
        }

        /// <summary>
        /// 路径解析方法
        /// </summary>
        private static string ResolvePath(string template, Dictionary<string, string> variables)
        {
            // Each entry replaces every "{Key}" occurrence using ordinal, case-sensitive matching.
            // So "{year}" is not replaced by the Year entry, while "{Year}年" with Year 2024
            // becomes "2024年".
            string result = template;
            foreach (var kvp in variables)
            {
                result = result.Replace($"{{{kvp.Key}}}", kvp.Value);
            }
            return result;
        }

        /// <summary>
        /// 查找匹配的规则
        /// </summary>
        private static dynamic FindMatchingRule(string extension, dynamic[] rules)
        {
            // Rules are tried in array order, and the first one listing the extension wins; null
            // means none did.
            foreach (var rule in rules)
            {
                foreach (var ext in rule.Extensions)
                {
                    // Casting the dynamic element to string binds the call to the string overload.
                    // The comparison ignores case, so "JPG" matches "jpg".
                    if (string.Equals((string)ext, extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return rule;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获取文件类别
        /// </summary>
        private static string GetFileCategory(string extension)
        {
            // Expects the extension with its leading dot, as Path.GetExtension returns it; an
            // empty or unlisted extension falls to the last arm.
            return extension.ToLower() switch
            {
                ".jpg" or ".png" or ".gif" or ".bmp" or ".jpeg" => "图片",
                ".pdf" or ".doc" or ".txt" or ".docx" => "文档",
                ".mp3" or ".wav" or ".aac" or ".flac" => "音频",
                ".mp4" or ".mkv" or ".mov" or ".avi" => "视频",
                ".tar" or ".zip" or ".rar" or ".7z" => "压缩包",
                _ => "其他"
            };
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        private static string FormatSize(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;
            // Divides by 1024 until the value drops below 1024 or reaches TB. So 2097152 becomes
            // 2048, then 2, and prints "2 MB", while 1536 prints "1.5 KB".
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            // The 0.## format shows at most two decimals and drops trailing zeros.
            return $"{len:0.##} {sizes[order]}";
        }
    }
}
