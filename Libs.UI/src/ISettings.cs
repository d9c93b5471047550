/*
 * Defines contracts for resettable settings and for supplying Avalonia data templates tied to a
 * type.
 */
using Avalonia.Controls.Templates;

namespace Libs.UI;

public interface IResettableSettings
{
    void ResetToDefault();
}

public interface ISettingsDataTemplateProvider
{
    Type DataType { get; }

    IDataTemplate CreateDataTemplate();
}
