/*
 * Checks that a SettingBase subclass stores a changed property and a dotted-key value, and that a
 * second instance for the same names reads both back.
 */
using Utils;

namespace Foundation.Tests;

public class SettingBaseTests
{
    public class SampleSetting : SettingBase
    {
        private string _name = "a";
        public string Name { get => _name; set => ReactiveUI.IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref _name, value); }
    }

    [Fact]
    public void ChangedSettingIsSavedAndReadBack()
    {
        var product = "Test" + Guid.NewGuid().ToString("N");
        var first = SettingBase.GetSettingInstance<SampleSetting>("FoundationTests", product, "Sample");
        // No Save is called; the change raised by the property is expected to be stored.
        first.Name = "changed";
        first.SetSetting("Window.Width", 42);

        var second = SettingBase.GetSettingInstance<SampleSetting>("FoundationTests", product, "Sample");
        Assert.Equal("changed", second.Name);
        Assert.Equal(42, second.GetSetting("Window.Width", 0));
        // A key that was never set returns the default given, 7.
        Assert.Equal(7, second.GetSetting("Missing", 7));
    }
}
