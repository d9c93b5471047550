/*
 * Console smoke test, reached through the --test argument, that prints results instead of
 * asserting them. It first resolves four path templates for one sample file through VariableSystem
 * and lists the available variables. It then builds two classification rules, runs three sample
 * files through ClassificationEngine, and resolves the target path of any rule that matches.
 * RunAllTests runs both in that order and waits for a key before returning.
 */
using System;
using System.Collections.Generic;
using File.Classify.Models;
using File.Classify.Services;

namespace File.Classify
{
    /// <summary>
    /// 简化的功能测试类
    /// </summary>
    public class SimpleTest
    {
        public static void TestVariableSystem()
        {
            Console.WriteLine("=== 测试变量系统 ===");
            
            var variableSystem = new VariableSystem();
            
            // 创建测试文件
            var fileInfo = new Models.FileInfo
            {
                Name = "测试文档.pdf",
                NameWithoutExtension = "测试文档",
                Extension = ".pdf",
                Size = 1048576, // 1MB
                CreationTime = DateTime.Now,
                LastWriteTime = DateTime.Now,
                DirectoryPath = @"C:\Downloads",
                ContentType = "application/pdf"
            };
            
            // 测试路径解析
            var testPaths = new[]
            {
                "{Documents}\\{FileCategory}\\{Year}\\{FileName}",
                "{Pictures}\\{Year}\\{Month}\\{FileFullName}",
                "{Desktop}\\按类型分类\\{FileCategory}\\{Date}\\{FileName}",
                @"D:\分类文件\{Year}年{Month}月\{FileCategory}\{FileName}"
            };
            
            foreach (var pathTemplate in testPaths)
            {
                // Each template has its own try, so a template that throws is reported and the
                // loop moves on to the next one.
                try
                {
                    // Templates mix placeholders in braces with literal text, including an
                    // absolute drive path and literal Chinese folder names, so the printed pairs
                    // show both substituted and untouched segments.
                    var resolved = variableSystem.ResolvePath(pathTemplate, fileInfo);
                    Console.WriteLine($"原路径: {pathTemplate}");
                    Console.WriteLine($"解析后: {resolved}");
                    Console.WriteLine();
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"解析失败 '{pathTemplate}': {ex.Message}");
                }
            }
            
            // 获取可用变量
            Console.WriteLine("=== 可用变量 ===");
            // The returned entries are printed as Key: Value pairs, independent of the sample
            // file.
            var variables = variableSystem.GetAvailableVariables();
            foreach (var variable in variables)
            {
                Console.WriteLine($"{variable.Key}: {variable.Value}");
            }
        }

        public static void TestClassificationRules()
        {
            Console.WriteLine("\n=== 测试分类规则 ===");
            
            var engine = new ClassificationEngine();
            
            // 创建测试规则
            var rules = new[]
            {
                new ClassificationRule
                {
                    Name = "图片文件",
                    Description = "分类图片文件",
                    Priority = 1,
                    TargetPath = @"{Pictures}\{Year}\{Month}",
                    IsEnabled = true,
                    Conditions = new List<MatchCondition>
                    {
                        new MatchCondition
                        {
                            // Several extensions without leading dots sit in one
                            // semicolon-separated value with the Wildcard pattern; CaseSensitive
                            // false asks for case-insensitive comparison.
                            Type = ConditionType.FileExtension,
                            Pattern = MatchPattern.Wildcard,
                            Value = "jpg;jpeg;png;gif;bmp",
                            CaseSensitive = false
                        }
                    }
                },
                new ClassificationRule
                {
                    Name = "PDF文档",
                    Description = "分类PDF文档",
                    Priority = 2,
                    TargetPath = @"{Documents}\PDF文档\{Year}",
                    IsEnabled = true,
                    Conditions = new List<MatchCondition>
                    {
                        new MatchCondition
                        {
                            // This value has no leading dot while the sample PDF's Extension does,
                            // so the printed result shows how the engine compares the two.
                            Type = ConditionType.FileExtension,
                            Pattern = MatchPattern.Exact,
                            Value = "pdf",
                            CaseSensitive = false
                        }
                    }
                }
            };
            
            // 测试不同类型的文件
            var testFiles = new[]
            {
                new Models.FileInfo
                {
                    // Only name, extension, size and creation time are set; other properties keep
                    // their defaults, unlike the fuller sample used for the variable test.
                    Name = "风景照片.jpg",
                    Extension = ".jpg",
                    Size = 2048000,
                    CreationTime = DateTime.Now
                },
                new Models.FileInfo
                {
                    Name = "用户手册.pdf",
                    Extension = ".pdf", 
                    Size = 1024000,
                    CreationTime = DateTime.Now
                },
                new Models.FileInfo
                {
                    Name = "音乐文件.mp3",
                    Extension = ".mp3",
                    Size = 5120000,
                    CreationTime = DateTime.Now
                }
            };
            
            foreach (var file in testFiles)
            {
                // A null result means no rule was chosen and takes the else branch.
                var matchedRule = engine.ClassifyFile(file, rules);
                if (matchedRule != null)
                {
                    // The target path is resolved through the engine with the matched rule's
                    // template and the same file.
                    var targetPath = engine.ResolveTargetPath(matchedRule.TargetPath, file);
                    Console.WriteLine($"文件: {file.Name}");
                    Console.WriteLine($"匹配规则: {matchedRule.Name}");
                    Console.WriteLine($"目标路径: {targetPath}");
                }
                else
                {
                    Console.WriteLine($"文件: {file.Name} - 无匹配规则");
                }
                Console.WriteLine();
            }
        }

        public static void RunAllTests()
        {
            try
            {
                Console.WriteLine("文件分类器 - 功能测试");
                Console.WriteLine("========================");
                
                // An exception escaping either test skips the remaining steps and lands in the
                // catch below.
                TestVariableSystem();
                TestClassificationRules();
                
                Console.WriteLine("=== 测试完成 ===");
                Console.WriteLine("按任意键退出...");
                // Waiting for a key keeps the console window open so the output can be read.
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                // Printing the whole exception includes its type and stack trace, not only the
                // message.
                Console.WriteLine($"测试过程中发生错误: {ex}");
                Console.ReadKey();
            }
        }
    }
}
