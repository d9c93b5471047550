/*
 * Prints a console walkthrough of the classifier's parts: path templates resolved against a
 * hand-built file record, a set of sample rules, MIME type and category lookup for sample names,
 * and one rule matched against a few files. RunDemo calls the four demos in a fixed order inside
 * one try block, so an exception in any of them skips the rest and the feature summary, and only
 * its message is printed. Each demo builds its own services and sample data and shares no state
 * with the others. FileInfo here is the project's model type, aliased above, not
 * System.IO.FileInfo.
 */
using System;
using System.Collections.Generic;
using File.Classify.Models;
using File.Classify.Services;
using FileInfo = File.Classify.Models.FileInfo;

namespace File.Classify
{
    /// <summary>
    /// 核心功能演示类
    /// </summary>
    public static class CoreDemo
    {
        /// <summary>
        /// 运行核心功能演示
        /// </summary>
        public static void RunDemo()
        {
            Console.WriteLine("===================================");
            Console.WriteLine("       文件分类器 - 核心演示        ");
            Console.WriteLine("===================================\n");

            // One handler covers all four demos and reports only ex.Message, so no stack trace or
            // inner exception is shown.
            try
            {
                // 演示变量系统
                DemoVariableSystem();

                // 演示分类引擎
                DemoClassificationEngine();

                // 演示文件信息提取
                DemoFileInfoExtraction();

                // 演示规则匹配
                DemoRuleMatching();

                Console.WriteLine("\n✅ 所有核心功能演示完成！");
                Console.WriteLine("\n📋 软件特性总结:");
                Console.WriteLine("   • 智能变量系统 - 支持40+个内置变量");
                Console.WriteLine("   • 灵活规则引擎 - 支持多种匹配模式");
                Console.WriteLine("   • 文件信息提取 - 自动识别文件类型和属性");
                Console.WriteLine("   • 路径解析功能 - 自动创建目标文件夹结构");
                Console.WriteLine("   • 现代化界面 - 基于Avalonia + Semi Design");
                Console.WriteLine("   • 批量处理 - 支持大量文件同时分类");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"❌ 演示过程中发生错误: {ex.Message}");
            }

            // This runs whether or not a demo failed, holding the console open until a key is
            // pressed.
            Console.WriteLine("\n按任意键退出...");
            Console.ReadKey();
        }

        /// <summary>
        /// 演示变量系统
        /// </summary>
        private static void DemoVariableSystem()
        {
            Console.WriteLine("🔧 变量系统演示");
            Console.WriteLine("================");

            // The sample record is filled in by hand rather than read from disk, so the templates
            // resolve against fixed values except LastWriteTime, which comes from the clock.
            var variableSystem = new VariableSystem();

            // 创建示例文件信息
            var sampleFile = new FileInfo
            {
                Name = "重要报告_2024年度.pdf",
                NameWithoutExtension = "重要报告_2024年度",
                Extension = ".pdf",
                Size = 2048 * 1024, // 2MB
                CreationTime = new DateTime(2024, 3, 15, 14, 30, 0),
                LastWriteTime = DateTime.Now,
                DirectoryPath = @"C:\Users\张三\Downloads",
                ContentType = "application/pdf"
            };

            // 演示路径解析
            string[] testPaths = {
                @"{Documents}\{Year}年文档\{Month}月\{FileName}",
                @"{Pictures}\{FileCategory}\{Year}\{MonthName}",
                @"D:\整理后\按日期分类\{Date}\{FileName}",
                @"{Desktop}\临时文件\{FileExt}类型\{FileName}"
            };

            Console.WriteLine($"📄 示例文件: {sampleFile.Name}");
            // The yyyy-MM-dd HH:mm format prints the sample's creation time as 2024-03-15 14:30.
            Console.WriteLine($"📅 创建时间: {sampleFile.CreationTime:yyyy-MM-dd HH:mm}");
            Console.WriteLine($"📊 文件大小: {sampleFile.FormattedSize}\n");

            foreach (var path in testPaths)
            {
                // Each template mixes brace placeholders with literal folder text; the third
                // starts from a fixed drive path and the others start from a placeholder.
                var resolved = variableSystem.ResolvePath(path, sampleFile);
                Console.WriteLine($"📂 模板: {path}");
                Console.WriteLine($"   ➜ 结果: {resolved}\n");
            }
        }

        /// <summary>
        /// 演示分类引擎
        /// </summary>
        private static void DemoClassificationEngine()
        {
            Console.WriteLine("⚙️ 分类引擎演示");
            Console.WriteLine("================");

            var engine = new ClassificationEngine();

            // 创建示例规则
            var rules = new List<ClassificationRule>
            {
                new ClassificationRule
                {
                    // The three rules differ in match pattern (Wildcard, Exact, Wildcard) and in
                    // operation (Move, Move, Copy), and are numbered by Priority 1 to 3.
                    Name = "📸 图片文件整理",
                    Description = "将图片文件按年月整理到Pictures文件夹",
                    Priority = 1,
                    TargetPath = @"{Pictures}\{Year}年\{MonthName}\{FileName}",
                    IsEnabled = true,
                    Operation = FileOperationType.Move,
                    Conditions = new List<MatchCondition>
                    {
                        new MatchCondition
                        {
                            // The Wildcard conditions pack several extensions into one
                            // semicolon-separated Value, written without a leading dot.
                            Type = ConditionType.FileExtension,
                            Pattern = MatchPattern.Wildcard,
                            Value = "jpg;jpeg;png;gif;bmp;webp;tiff",
                            CaseSensitive = false
                        }
                    }
                },
                new ClassificationRule
                {
                    Name = "📄 PDF文档归档",
                    Description = "将PDF文档按类别整理",
                    Priority = 2,
                    TargetPath = @"{Documents}\PDF文档\{Year}年\{Month}月",
                    IsEnabled = true,
                    Operation = FileOperationType.Move,
                    Conditions = new List<MatchCondition>
                    {
                        new MatchCondition
                        {
                            // Unlike the image and music rules, this target path ends at the month
                            // folder and has no {FileName}.
                            Type = ConditionType.FileExtension,
                            Pattern = MatchPattern.Exact,
                            Value = "pdf"
                        }
                    }
                },
                new ClassificationRule
                {
                    Name = "🎵 音乐文件整理",
                    Description = "整理各种格式的音乐文件",
                    Priority = 3,
                    TargetPath = @"{Music}\按类型分类\{FileExt}格式\{FileName}",
                    IsEnabled = true,
                    Operation = FileOperationType.Copy,
                    Conditions = new List<MatchCondition>
                    {
                        new MatchCondition
                        {
                            Type = ConditionType.FileExtension,
                            Pattern = MatchPattern.Wildcard,
                            Value = "mp3;wav;flac;aac;ogg;wma"
                        }
                    }
                }
            };

            Console.WriteLine($"📋 已创建 {rules.Count} 条分类规则:\n");
            foreach (var rule in rules)
            {
                Console.WriteLine($"   {rule.Name}");
                Console.WriteLine($"   └─ 目标: {rule.TargetPath}");
                // The enum is turned into its label here, e.g. the music rule's Copy prints as
                // 复制文件.
                Console.WriteLine($"   └─ 操作: {GetOperationDisplayName(rule.Operation)}\n");
            }
        }

        /// <summary>
        /// 演示文件信息提取
        /// </summary>
        private static void DemoFileInfoExtraction()
        {
            Console.WriteLine("📊 文件信息提取演示");
            Console.WriteLine("==================");

            var fileInfoService = new FileInfoService();
            var mimeService = new MimeTypeService();

            // 模拟不同类型的文件
            var sampleFiles = new[]
            {
                ("春游照片.jpg", ".jpg", 3 * 1024 * 1024L),
                ("工作报告.pdf", ".pdf", 1 * 1024 * 1024L),
                ("背景音乐.mp3", ".mp3", 5 * 1024 * 1024L),
                ("项目代码.zip", ".zip", 10 * 1024 * 1024L)
            };

            // Each size carries the L suffix, so the tuple element is a long and passes straight
            // to FormatFileSize(long).
            foreach (var (name, ext, size) in sampleFiles)
            {
                // The category is derived from the MIME type, not from the extension, so the two
                // lookups must run in this order; the extension is passed with its leading dot.
                var mimeType = mimeService.GetMimeType(ext);
                var category = mimeService.GetFileCategory(mimeType);
                // For the photo, 3 * 1024 * 1024 = 3145728 bytes prints as 3.0 MB.
                var formattedSize = FormatFileSize(size);

                Console.WriteLine($"📄 {name}");
                Console.WriteLine($"   🏷️  MIME类型: {mimeType}");
                Console.WriteLine($"   📂 文件类别: {category}");
                Console.WriteLine($"   📏 文件大小: {formattedSize}");
                Console.WriteLine();
            }
        }

        /// <summary>
        /// 演示规则匹配
        /// </summary>
        private static void DemoRuleMatching()
        {
            Console.WriteLine("🎯 规则匹配演示");
            Console.WriteLine("===============");

            // The rule below sets no Priority, Operation or IsEnabled and is passed straight to
            // IsRuleMatched rather than through a rule list.
            var engine = new ClassificationEngine();

            // 创建测试规则
            var imageRule = new ClassificationRule
            {
                Name = "图片文件处理",
                TargetPath = @"{Pictures}\{Year}\{MonthName}",
                Conditions = new List<MatchCondition>
                {
                    new MatchCondition
                    {
                        // The condition is Contains with value jpg, ignoring case; the test files
                        // mix .jpg, .jpeg, .pdf and .mp3 so the printed results show which
                        // extensions it accepts.
                        Type = ConditionType.FileExtension,
                        Pattern = MatchPattern.Contains,
                        Value = "jpg",
                        CaseSensitive = false
                    }
                }
            };

            // 测试不同文件
            var testFiles = new[]
            {
                new FileInfo { Name = "sunset.jpg", Extension = ".jpg" },
                new FileInfo { Name = "document.pdf", Extension = ".pdf" },
                new FileInfo { Name = "photo.JPEG", Extension = ".jpeg" },
                new FileInfo { Name = "music.mp3", Extension = ".mp3" }
            };

            Console.WriteLine("🔍 测试规则匹配结果:\n");
            foreach (var file in testFiles)
            {
                var matches = engine.IsRuleMatched(file, imageRule);
                var result = matches ? "✅ 匹配" : "❌ 不匹配";
                Console.WriteLine($"   {file.Name} → {result}");
                
                if (matches)
                {
                    // The test files are built without a creation time while the template uses
                    // {Year} and {MonthName}, so the current time is set just before resolving;
                    // this changes the test file object itself.
                    file.CreationTime = DateTime.Now;
                    var resolvedPath = engine.ResolveTargetPath(imageRule.TargetPath, file);
                    Console.WriteLine($"     └─ 目标路径: {resolvedPath}");
                }
            }

            Console.WriteLine();
        }

        /// <summary>
        /// 获取操作类型的显示名称
        /// </summary>
        private static string GetOperationDisplayName(FileOperationType operation)
        {
            // Any value without its own arm, including an integer cast to the enum, falls to 未知操作.
            return operation switch
            {
                FileOperationType.Move => "移动文件",
                FileOperationType.Copy => "复制文件",
                FileOperationType.Delete => "删除文件",
                FileOperationType.Rename => "重命名文件",
                _ => "未知操作"
            };
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            var sizes = new[] { "B", "KB", "MB", "GB", "TB" };
            var order = 0;
            var size = (decimal)bytes;

            // Division continues while the next unit would round to at least 1; decimal Math.Round
            // rounds halves to even, so 512 bytes gives 0.5, rounds to 0 and stays 512.0 B, while
            // 513 bytes becomes 0.5 KB.
            while (Math.Round(size / 1024) >= 1)
            {
                // Example: 3145728 becomes 3072 with order 1, then 3 with order 2; 3/1024 rounds
                // to 0, so the loop stops at MB.
                size /= 1024;
                order++;
            }

            // The n1 format prints one decimal place with the current culture's separators.
            return $"{size:n1} {sizes[order]}";
        }
    }
}
