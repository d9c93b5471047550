/*
 * Edits one ClassificationRule through a working copy. The constructor copies the rule's fields
 * into bindable properties and wraps each condition in a MatchConditionViewModel. Within this
 * class the rule object is left alone until Save writes every field back and raises SaveCompleted
 * with it; Cancel only raises Cancelled. TestPath resolves the current target path against a fixed
 * sample file through VariableSystem, giving a preview, and the option dictionaries map enum
 * values to display labels for the view. MatchConditionViewModel copies a condition in and builds
 * a new one on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using File.Classify.Models;
using ReactiveUI;
using FileInfo = File.Classify.Models.FileInfo;

namespace File.Classify.ViewModels;

/// <summary>
/// 规则编辑器视图模型
/// </summary>
public class RuleEditorViewModel : ViewModelBase
{
    /// <summary>
    /// These defaults hold only until the constructor's LoadFromRule call overwrites them, so the
    /// priority shown is always the rule's own, not this 100.
    /// </summary>
    private string _name = string.Empty;
    private string _description = string.Empty;
    private string _targetPath = string.Empty;
    private int _priority = 100;
    private bool _isEnabled = true;
    private bool _createFolder = true;
    private string _testResult = string.Empty;

    private readonly VariableSystem _variableSystem;
    /// <summary>
    /// Holds the same rule instance that was passed in; Save mutates it in place and GetRule
    /// returns it.
    /// </summary>
    private ClassificationRule _rule;
    private FileOperationType _operation;

    // 为了兼容性，添加无参构造函数
    public RuleEditorViewModel() : this(new ClassificationRule())
    {
    }

    /// <summary>
    /// The option dictionaries stay empty until InitializeEnumOptions runs as the constructor's
    /// last step.
    /// </summary>
    public RuleEditorViewModel(ClassificationRule rule)
    {
        _variableSystem = new VariableSystem();
        _rule = rule;

        // 初始化属性
        LoadFromRule(rule);

        // 初始化条件集合
        Conditions = new ObservableCollection<MatchConditionViewModel>();
        // Each model condition gets its own view-model copy, so edits made in the editor do not
        // reach rule.Conditions until Save rebuilds that list.
        foreach (var condition in rule.Conditions)
        {
            Conditions.Add(new MatchConditionViewModel(condition));
        }

        // 初始化枚举选项
        InitializeEnumOptions();
    }

    // 条件类型选项
    public Dictionary<ConditionType, string> ConditionTypeOptions { get; private set; } = new();
    
    // 匹配模式选项
    public Dictionary<MatchPattern, string> MatchPatternOptions { get; private set; } = new();
    
    // 操作类型选项
    public Dictionary<FileOperationType, string> OperationTypeOptions { get; private set; } = new();

    /// <summary>
    /// 规则名称
    /// </summary>
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// 规则描述
    /// </summary>
    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    /// <summary>
    /// 目标路径
    /// </summary>
    public string TargetPath
    {
        get => _targetPath;
        set => SetProperty(ref _targetPath, value);
    }

    /// <summary>
    /// 优先级
    /// </summary>
    public int Priority
    {
        get => _priority;
        set => SetProperty(ref _priority, value);
    }

    /// <summary>
    /// 是否启用
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// 是否创建目标文件夹
    /// </summary>
    public bool CreateFolder
    {
        get => _createFolder;
        set => SetProperty(ref _createFolder, value);
    }

    /// <summary>
    /// 操作类型
    /// </summary>
    public FileOperationType Operation
    {
        get => _operation;
        set => SetProperty(ref _operation, value);
    }

    /// <summary>
    /// 测试目标路径的结果
    /// </summary>
    public string TestResult
    {
        get => _testResult;
        set => SetProperty(ref _testResult, value);
    }

    /// <summary>
    /// 条件集合
    /// </summary>
    public ObservableCollection<MatchConditionViewModel> Conditions { get; }

    /// <summary>
    /// 可用变量列表
    /// </summary>
    public IReadOnlyDictionary<string, string> AvailableVariables => _variableSystem.GetAvailableVariables();

    /// <summary>
    /// 添加条件命令
    /// </summary>
    public void AddConditionCommand()
    {
        AddCondition();
    }

    /// <summary>
    /// 删除条件命令
    /// </summary>
    public void RemoveConditionCommand(MatchConditionViewModel condition)
    {
        RemoveCondition(condition);
    }

    /// <summary>
    /// 保存命令
    /// </summary>
    public void SaveCommand()
    {
        Save();
    }

    /// <summary>
    /// 保存完成事件
    /// </summary>
    public event EventHandler<ClassificationRule>? SaveCompleted;

    /// <summary>
    /// 取消命令
    /// </summary>
    public void CancelCommand()
    {
        Cancel();
    }

    /// <summary>
    /// 取消事件
    /// </summary>
    public event EventHandler? Cancelled;

    /// <summary>
    /// 测试路径命令
    /// </summary>
    public void TestPathCommand()
    {
        TestPath();
    }

    /// <summary>
    /// 在目标路径末尾插入变量
    /// </summary>
    public void InsertVariableCommand(string variable)
    {
        // Appends only at the end, with no separator: "{Documents}" plus "{Year}" becomes
        // "{Documents}{Year}".
        TargetPath += variable;
    }

    /// <summary>
    /// 显示变量帮助命令
    /// </summary>
    public void ShowVariableHelpCommand()
    {
        ShowVariableHelp();
    }

    /// <summary>
    /// Replaces the three empty dictionaries with a label for each enum value the editor offers.
    /// These are plain auto-properties, so replacing them raises no change notification; the
    /// constructor calls this before it returns.
    /// </summary>
    private void InitializeEnumOptions()
    {
        ConditionTypeOptions = new Dictionary<ConditionType, string>
        {
            { ConditionType.FileName, "文件名" },
            { ConditionType.FileExtension, "文件扩展名" },
            { ConditionType.FileSize, "文件大小" },
            { ConditionType.CreationTime, "创建时间" },
            { ConditionType.ModificationTime, "修改时间" },
            { ConditionType.FileAttributes, "文件属性" },
            { ConditionType.ContentType, "文件类型" },
            { ConditionType.SourcePath, "源路径" }
        };

        MatchPatternOptions = new Dictionary<MatchPattern, string>
        {
            { MatchPattern.Exact, "完全匹配" },
            { MatchPattern.Contains, "包含" },
            { MatchPattern.StartsWith, "开头匹配" },
            { MatchPattern.EndsWith, "结尾匹配" },
            { MatchPattern.Wildcard, "通配符" },
            { MatchPattern.Regex, "正则表达式" },
            { MatchPattern.GreaterThan, "大于" },
            { MatchPattern.LessThan, "小于" },
            { MatchPattern.Equal, "等于" },
            { MatchPattern.Between, "范围内" }
        };

        OperationTypeOptions = new Dictionary<FileOperationType, string>
        {
            { FileOperationType.Move, "移动" },
            { FileOperationType.Copy, "复制" },
            { FileOperationType.Delete, "删除" },
            { FileOperationType.Rename, "重命名" }
        };
    }

    /// <summary>
    /// Copies only scalar fields; conditions are wrapped separately in the constructor.
    /// </summary>
    private void LoadFromRule(ClassificationRule rule)
    {
        Name = rule.Name;
        Description = rule.Description;
        TargetPath = rule.TargetPath;
        Priority = rule.Priority;
        IsEnabled = rule.IsEnabled;
        CreateFolder = rule.CreateFolder;
        Operation = rule.Operation;
    }

    /// <summary>
    /// A new condition defaults to a case-insensitive, non-negated file-name Contains test with an
    /// empty value.
    /// </summary>
    private void AddCondition()
    {
        var condition = new MatchCondition
        {
            Type = ConditionType.FileName,
            Pattern = MatchPattern.Contains,
            Value = "",
            CaseSensitive = false,
            Negate = false
        };

        Conditions.Add(new MatchConditionViewModel(condition));
    }

    /// <summary>
    /// Removing a condition does not touch the model until Save, which rebuilds the condition list
    /// from whatever remains.
    /// </summary>
    private void RemoveCondition(MatchConditionViewModel condition)
    {
        Conditions.Remove(condition);
    }

    /// <summary>
    /// A blank or whitespace-only name makes Save return silently: nothing is written to the rule
    /// and SaveCompleted is not raised.
    /// </summary>
    private void Save()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            return;
        }

        // Name, description and target path are stored trimmed, and the null checks turn a null
        // description or path into an empty string.
        _rule.Name = Name.Trim();
        _rule.Description = Description?.Trim() ?? "";
        _rule.TargetPath = TargetPath?.Trim() ?? "";
        _rule.Priority = Priority;
        _rule.IsEnabled = IsEnabled;
        _rule.CreateFolder = CreateFolder;
        _rule.Operation = Operation;
        // ModifiedAt takes local time, not UTC.
        _rule.ModifiedAt = DateTime.Now;

        // 更新条件
        _rule.Conditions = Conditions.Select(c => c.ToModel()).ToList();

        // Raised only after all fields are written, and it carries the same object that GetRule
        // returns.
        SaveCompleted?.Invoke(this, _rule);
    }

    private void Cancel()
    {
        Cancelled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The sample file is fixed: "示例文件.txt", 1024 bytes, in C:\Downloads, with both timestamps set
    /// to the moment of the test.
    /// </summary>
    private void TestPath()
    {
        // 创建一个示例文件信息用于测试
        var sampleFileInfo = new FileInfo
        {
            Name = "示例文件.txt",
            NameWithoutExtension = "示例文件",
            Extension = ".txt",
            Size = 1024,
            CreationTime = DateTime.Now,
            LastWriteTime = DateTime.Now,
            DirectoryPath = "C:\\Downloads"
        };

        // Any exception from resolution becomes the result text instead of escaping, so a
        // malformed path shows its error message in the editor.
        try
        {
            TestResult = _variableSystem.ResolvePath(TargetPath, sampleFileInfo);
        }
        catch (Exception ex)
        {
            TestResult = ex.Message;
        }
    }

    private void ShowVariableHelp()
    {
    }

    /// <summary>
    /// 获取编辑后的规则
    /// </summary>
    public ClassificationRule GetRule()
    {
        // Before Save, this returns the rule with its original values, because edits live only in
        // this view model until then.
        return _rule;
    }
}

/// <summary>
/// 匹配条件视图模型
/// </summary>
public class MatchConditionViewModel : ViewModelBase
{
    private ConditionType _type;
    private MatchPattern _pattern;
    private string _value = string.Empty;
    private bool _caseSensitive;
    private bool _negate;

    /// <summary>
    /// Copies the condition's values straight into the fields without going through SetProperty;
    /// the source condition itself is not kept.
    /// </summary>
    public MatchConditionViewModel(MatchCondition condition)
    {
        _type = condition.Type;
        _pattern = condition.Pattern;
        _value = condition.Value;
        _caseSensitive = condition.CaseSensitive;
        _negate = condition.Negate;
    }

    /// <summary>
    /// 条件类型
    /// </summary>
    public ConditionType Type
    {
        get => _type;
        set => SetProperty(ref _type, value);
    }

    /// <summary>
    /// 匹配模式
    /// </summary>
    public MatchPattern Pattern
    {
        get => _pattern;
        set => SetProperty(ref _pattern, value);
    }

    /// <summary>
    /// 匹配值
    /// </summary>
    public string Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }

    /// <summary>
    /// 是否区分大小写
    /// </summary>
    public bool CaseSensitive
    {
        get => _caseSensitive;
        set => SetProperty(ref _caseSensitive, value);
    }

    /// <summary>
    /// 是否取反
    /// </summary>
    public bool Negate
    {
        get => _negate;
        set => SetProperty(ref _negate, value);
    }

    /// <summary>
    /// 转换为模型
    /// </summary>
    public MatchCondition ToModel()
    {
        // Builds a new MatchCondition from the current values on every call and leaves the
        // condition passed to the constructor unchanged.
        return new MatchCondition
        {
            Type = Type,
            Pattern = Pattern,
            Value = Value,
            CaseSensitive = CaseSensitive,
            Negate = Negate
        };
    }
}
