/*
 * Builds a list of "new file" templates from a configured template folder and copies a chosen
 * template into a target folder. A single shared instance rebuilds the list when it is created and
 * on every Setting property change. If the folder is missing, it is first created and seeded from
 * a same-named folder beside the executing assembly. Subfolders are listed before files. When a
 * template is used, its name has variables replaced and bad characters fixed, and is then made
 * unique before the copy.
 */
namespace File.Explorer.Shell;

using System;
using File.Model;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using global::File.Base;
using File.Copy;
using ReactiveUI;
using Utils;

/// <summary>
/// One entry in the template list. FullPath points at the source folder or file that gets copied.
/// </summary>
public class NewFileTemplate
{
    public string Name { get; set; }
    public string FullPath { get; set; }
    public bool IsFolder { get; set; }
}

/// <summary>
/// 右键菜单：新建文件
/// </summary>
public class NewFile
{
    /// <summary>
    /// The collection is observable, so anything bound to it sees the Clear and Add calls.
    /// UpdateNewFileTemplate refills this same collection rather than replacing it.
    /// </summary>
    public ObservableCollection<NewFileTemplate> NewFileTemplates { get; set; } = new();

    public string NewFileTemplatePath => Setting.Instance.NewFileTemplatePath;

    private NewFile()
    {
        // This fires for every Setting property, not just the template path, so each change
        // rebuilds the whole list.
        Setting.Instance.PropertyChanged += (s, e) => { UpdateNewFileTemplate(); };

        UpdateNewFileTemplate();
    }

    public static NewFile Instance { get; } = new();

    public void UpdateNewFileTemplate()
    {
        // With no path configured, the existing list is kept untouched, because this return comes
        // before Clear.
        if (string.IsNullOrEmpty(this.NewFileTemplatePath))
        {
            return;
        }

        // 清空模板列表
        this.NewFileTemplates.Clear();

        // A missing folder is created and seeded before scanning. If seeding fails, the error is
        // logged inside that call, and the scans below log their own errors and leave the list
        // empty.
        if (!Directory.Exists(this.NewFileTemplatePath))
        {
            this.CreateDefaultNewFileTemplate();
        }

        // 获取所有文件夹
        try
        {
            foreach (var subDirectory in Directory.GetDirectories(this.NewFileTemplatePath))
            {
                NewFileTemplate newFileTemplate = new();
                // GetFileNameWithoutExtension drops the text after the last dot, so a folder named
                // a.b is listed as a.
                newFileTemplate.Name = Path.GetFileNameWithoutExtension(subDirectory);
                newFileTemplate.FullPath = subDirectory;
                newFileTemplate.IsFolder = true;
                this.NewFileTemplates.Add(newFileTemplate);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        // 然后获取所有文件
        try
        {
            // Files are listed in their own try block, so a failure while listing folders still
            // lets the files be listed.
            foreach (var file in Directory.GetFiles(this.NewFileTemplatePath))
            {
                NewFileTemplate newFileTemplate = new();
                newFileTemplate.Name = Path.GetFileName(file);
                newFileTemplate.FullPath = file;
                newFileTemplate.IsFolder = false;
                this.NewFileTemplates.Add(newFileTemplate);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    /// <summary>
    /// 创建默认的新建文件模板
    /// </summary>
    public void CreateDefaultNewFileTemplate()
    {
        try
        {
            if (string.IsNullOrEmpty(this.NewFileTemplatePath))
            {
                return;
            }
            if (!Directory.Exists(this.NewFileTemplatePath))
            {
                Directory.CreateDirectory(this.NewFileTemplatePath);
            }

            // 从应用程序目录复制默认模板
            var defaultTemplatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)??String.Empty, Path.GetFileName(this.NewFileTemplatePath));
            // The source folder is named after the last segment of the configured path. For
            // example, a setting ending in Templates copies from a Templates folder next to the
            // assembly.
            CopyUtils.CopyDirectory(defaultTemplatePath, this.NewFileTemplatePath, true);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    /// <summary>
    /// 复制到目标文件夹
    /// </summary>
    /// <param name="newFileTemplate"></param>
    /// <param name="currentPath"></param>
    /// <returns>新的目标文件的完整路径</returns>
    public string CreateNewFile(NewFileTemplate newFileTemplate, string currentPath)
    {
        // 获取原始文件名
        var fileName = Path.GetFileName(newFileTemplate.FullPath);
        // A FullPath that is empty or ends in a separator gives an empty file name, so null is
        // returned and nothing is copied.
        if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(newFileTemplate.FullPath))
        {
            return null;
        }

        // 替换变量
        fileName = TemplateVariables.ProcessVariables(fileName, "");

        // 替换不合法字符
        fileName = FileUtils.GetGoodFileName(fileName);

        // 获取新的文件名
        var newFileName = Path.Combine(currentPath, fileName);

        // 确定新的文件名：进行重复判断
        // 文件名不能和文件夹名称是相同的，否则也会提示已存在
        newFileName = CopyUtils.GetNewFileName(newFileName, null);

        // 执行复制
        if (newFileTemplate.IsFolder)
        {
            CopyUtils.CopyDirectory(newFileTemplate.FullPath, newFileName, true);
        }
        else
        {
            // File.Copy is called without overwrite, so an existing target throws. The exception
            // is not caught here and reaches the caller.
            System.IO.File.Copy(newFileTemplate.FullPath, newFileName);
        }
        return newFileName;
    }
}
