// 通过替身宿主加载插件，像用户一样操作功能区控件和地图控件
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SuperMap.Desktop;
using Xunit;

public class PluginTests : IDisposable
{
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly FormMain main = new FormMain();
    readonly RibbonCheckBox hyperLink;
    readonly RibbonComboBox layer, field;

    public PluginTests()
    {
        main.LoadPlugin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HyperLink.config"));
        main.Show();
        Type action(string name) => typeof(HyperLink.DesktopPlugin).Assembly.GetType("HyperLink." + name);
        hyperLink = (RibbonCheckBox)main[action("HyperLinkEnable")];
        layer = (RibbonComboBox)main[action("SetLayer")];
        field = (RibbonComboBox)main[action("SetField")];
    }

    public void Dispose()
    {
        main.Dispose();
        Directory.Delete(dir, true);
    }

    //写一个数据源文件
    string Datasource(string name, string datasets)
    {
        string path = Path.Combine(dir, name + ".xml");
        File.WriteAllText(path, "<datasource>" + datasets + "</datasource>");
        return path;
    }

    //像用户操作一样触发控件的受保护 On… 方法
    static void Raise(Control control, string method, EventArgs e)
    {
        control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    static string[] Texts(ComboBox comboBox) => comboBox.Items.Cast<object>().Select(item => item.ToString()).ToArray();

    const string World = "<dataset name='Countries' type='Region'><field name='POP' type='Int32' /><field name='LINK' type='Text' />"
        + "<record points='0 0, 40 0, 40 40, 0 40' LINK='west.sh' POP='1' /><record points='60 0, 100 0, 100 40, 60 40' LINK='east.sh' POP='2' /></dataset>"
        + "<dataset name='Rivers' type='Line'><field name='NAME' type='Text' /></dataset>";

    [Fact]
    public void CheckingHyperLinkListsTheVectorLayersOnly()
    {
        main.OpenMap(Datasource("World", World + "<dataset name='Elevation' type='Grid' /><dataset name='Table' type='Tabular' />"));
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        Assert.Equal(CheckState.Checked, hyperLink.CheckState);
        Assert.Equal(new[] { "Countries", "Rivers" }, Texts(layer));
    }
}
