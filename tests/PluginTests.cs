// 通过替身宿主加载插件，像用户一样操作功能区控件和地图控件
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SuperMap.Data;
using SuperMap.Desktop;
using SuperMap.UI;
using Xunit;

public class PluginTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own random temp folder for
    /// data sources and scripts, which Dispose removes with all its contents.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly FormMain main = new FormMain();
    readonly RibbonCheckBox hyperLink;
    readonly RibbonComboBox layer, field;

    /// <summary>
    /// Loads the plugin from the config beside the test binaries and shows the main window before
    /// any map window opens in it; each control is found through the host's indexer, which maps an
    /// action type to the control bound to it and gives null when that action is not configured.
    /// </summary>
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
        // Disposing the main window also unhooks its static Idle handler, so a later test's idle
        // events no longer update this test's actions.
        main.Dispose();
        Directory.Delete(dir, true);
    }

    //写一个数据源文件
    string Datasource(string name, string datasets)
    {
        // The map window and its map take the name without the extension; the same name twice
        // overwrites the earlier file.
        string path = Path.Combine(dir, name + ".xml");
        File.WriteAllText(path, "<datasource>" + datasets + "</datasource>");
        return path;
    }

    //像用户操作一样触发控件的受保护 On… 方法
    static void Raise(Control control, string method, EventArgs e)
    {
        // The method is looked up by the exact runtime type of e, so OnClick needs plain EventArgs
        // and OnMouseMove or OnMouseUp a MouseEventArgs; the protected On… methods inherited from
        // Control are found through the derived type.
        control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    /// <summary>
    /// Items are ComboBoxItem objects whose ToString gives their text, so an empty item reads as
    /// "".
    /// </summary>
    static string[] Texts(ComboBox comboBox) => comboBox.Items.Cast<object>().Select(item => item.ToString()).ToArray();

    //地图控件上水平位置 fx（0 到 1）、垂直居中处的鼠标事件
    static MouseEventArgs At(Control mapControl, double fx, MouseButtons button = MouseButtons.None) =>
        new MouseEventArgs(button, 1, (int)(mapControl.ClientSize.Width * fx), mapControl.ClientSize.Height / 2, 0);

    //写一个可执行脚本，运行时在其旁边写下 "<脚本>.done"
    static string Script(string path)
    {
        // Folders are created first because some scripts live in subfolders; chmod must be on the
        // PATH and the script needs /bin/sh, so these tests expect a Unix-like system.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "#!/bin/sh\ntouch \"$0.done\"\n");
        // Waiting for chmod makes the script executable before any test tries to start it.
        Process.Start("chmod", "+x " + path).WaitForExit();
        return path;
    }

    //面记录：西 x 0-40，东 x 60-100，中间为空地
    const string World = "<dataset name='Countries' type='Region'><field name='POP' type='Int32' /><field name='LINK' type='Text' />"
        + "<record points='0 0, 40 0, 40 40, 0 40' LINK='west.sh' POP='1' /><record points='60 0, 100 0, 100 40, 60 40' LINK='east.sh' POP='2' /></dataset>"
        + "<dataset name='Rivers' type='Line'><field name='NAME' type='Text' /></dataset>"
        + "<dataset name='Cities' type='Point'><field name='POP' type='Int32' /></dataset>";

    [Fact]
    public void HyperLinkOnListsVectorLayersAndTextFieldsAndOffEmptiesThem()
    {
        // Besides the World vectors, this source holds a dataset of every other named type plus
        // two numbered ones; Enum.Parse accepts "153" and "154" as undefined values above Region,
        // so the stub reads them as plain datasets.
        FormMap map = main.OpenMap(Datasource("World", World + "<dataset name='Elevation' type='Grid' /><dataset name='Photo' type='Image' />"
            + "<dataset name='Table' type='Tabular' /><dataset name='Wms' type='WMS' /><dataset name='Wcs' type='WCS' />"
            + "<dataset name='D153' type='153' /><dataset name='D154' type='154' />"));
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        // Only Countries, Rivers and Cities are expected, in dataset order; Table is absent
        // although the stub reads Tabular datasets as vector ones, and the fields list the Text
        // field of the first layer, Countries, but not its Int32 POP.
        Assert.Equal(new[] { "Countries", "Rivers", "Cities" }, Texts(layer));
        Assert.Equal(new[] { "LINK" }, Texts(field));
        // Hovering the west region puts link text on the tracking layer first, so the second click
        // must clear that text as well as both combos.
        Raise(map.MapControl, "OnMouseMove", At(map.MapControl, 0.2));
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        Assert.Empty(Texts(layer));
        Assert.Empty(Texts(field));
        Assert.Empty(map.MapControl.Map.TrackingLayer);
    }

    [Fact]
    public void ChoosingALayerRefillsTheFieldsWithItsTextFieldsOrOneEmptyItem()
    {
        main.OpenMap(Datasource("World", World));
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        layer.SelectedIndex = 1;
        // Setting SelectedIndex in code does not raise SelectionChangeCommitted, which Windows
        // Forms raises only for a user's choice, so the test raises it by hand.
        Raise(layer, "OnSelectionChangeCommitted", EventArgs.Empty);
        Assert.Equal(new[] { "NAME" }, Texts(field));
        layer.SelectedIndex = 2;
        Raise(layer, "OnSelectionChangeCommitted", EventArgs.Empty);
        // Cities has only an Int32 field, so the field list falls back to one empty item.
        Assert.Equal(new[] { "" }, Texts(field));
    }

    [Fact]
    public void CombosAreEnabledOnlyWhileHyperLinkIsChecked()
    {
        main.OpenMap(Datasource("World", World));
        // RaiseIdle runs the host's idle handler at once, copying each action's Enable and Check
        // results onto its control; without it the controls would keep their earlier state.
        System.Windows.Forms.Application.RaiseIdle(EventArgs.Empty);
        Assert.False(layer.Enabled || field.Enabled);
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        System.Windows.Forms.Application.RaiseIdle(EventArgs.Empty);
        Assert.True(layer.Enabled && field.Enabled);
        Assert.Equal(CheckState.Checked, hyperLink.CheckState);
    }

    [Fact]
    public void HoveringARegionShowsItsLinkInGreyAndEmptyGroundClearsIt()
    {
        MapControl mapControl = main.OpenMap(Datasource("World", World)).MapControl;
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        // The two regions give a view of x 0 to 100 and y 0 to 40, since Rivers and Cities have no
        // points; on a control 200 pixels wide, 0.8 gives pixel 160 and map x 160 × 100 / 200 = 80
        // inside the east region, 0.2 gives x 20 in the west one and 0.5 gives x 50 in the gap,
        // all at map y 20.
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.8));
        GeoText text = Assert.IsType<GeoText>(Assert.Single(mapControl.Map.TrackingLayer));
        Assert.Equal("east.sh", Assert.Single(text.Parts).Text);
        Assert.Equal(Color.Gray, text.TextStyle.ForeColor);
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.5));
        Assert.Empty(mapControl.Map.TrackingLayer);
    }

    [Fact]
    public void ClickingARegionStartsTheLinkBesideTheDatasource()
    {
        string script = Script(Path.Combine(dir, "west.sh"));
        MapControl mapControl = main.OpenMap(Datasource("World", World)).MapControl;
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.2));
        Raise(mapControl, "OnMouseUp", At(mapControl, 0.2, MouseButtons.Left));
        // The marker appears only once the started script has run, so the test polls for it for up
        // to five seconds.
        Assert.True(SpinWait.SpinUntil(() => File.Exists(script + ".done"), 5000));
        //数据源路径以反斜杠分隔时，同样打开其旁边的文件
        File.Delete(script + ".done");
        mapControl.Map.Layers["Countries"].Dataset.Datasource.ConnectionInfo.Server = dir + "\\World.xml";
        Raise(mapControl, "OnMouseUp", At(mapControl, 0.2, MouseButtons.Left));
        Assert.True(SpinWait.SpinUntil(() => File.Exists(script + ".done"), 5000));
    }

    [Fact]
    public void AnExistingPathWinsOverTheDatasourceAndEmptyGroundStartsNothing()
    {
        // beside is the path the link would give if the absolute path were joined onto the
        // datasource folder as text: with dir /tmp/a, absolute is /tmp/a/abs/run.sh and beside is
        // /tmp/a/tmp/a/abs/run.sh.
        string absolute = Script(Path.Combine(dir, "abs", "run.sh")), beside = Script(dir + absolute);
        MapControl mapControl = main.OpenMap(Datasource("World", World.Replace("west.sh", absolute))).MapControl;
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.2));
        Raise(mapControl, "OnMouseUp", At(mapControl, 0.2, MouseButtons.Left));
        Assert.True(SpinWait.SpinUntil(() => File.Exists(absolute + ".done"), 5000));
        File.Delete(absolute + ".done");
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.5));
        Raise(mapControl, "OnMouseUp", At(mapControl, 0.5, MouseButtons.Left));
        // A wrong start could come late, so the test waits a second before checking that neither
        // marker appeared.
        Thread.Sleep(1000);
        Assert.False(File.Exists(absolute + ".done") || File.Exists(beside + ".done"));
    }

    [Fact]
    public void MapWindowsOpenedActivatedAndClosedRefillOrEmptyTheCombos()
    {
        FormMap world = main.OpenMap(Datasource("World", World));
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        // Lakes holds one Region dataset with no fields or records, and its newly shown window
        // becomes the active one.
        main.OpenMap(Datasource("Lakes", "<dataset name='Lakes' type='Region' />"));
        Assert.Equal(new[] { "Lakes" }, Texts(layer));
        world.Activate();
        Assert.Equal(new[] { "Countries", "Rivers", "Cities" }, Texts(layer));
        // Closing the window runs FormMap.OnFormClosed, which raises the map's Closed event;
        // afterwards HyperLink must be off and both combos empty.
        world.Close();
        Assert.Equal(CheckState.Unchecked, hyperLink.CheckState);
        Assert.Empty(Texts(layer));
        Assert.Empty(Texts(field));
    }

    [Fact]
    public void ALayerAddedAndDrawnJoinsTheLayersAndKeepsTheChosenOne()
    {
        MapControl mapControl = main.OpenMap(Datasource("World", World)).MapControl;
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        layer.SelectedIndex = 1;
        Raise(layer, "OnSelectionChangeCommitted", EventArgs.Empty);
        // Layers.Add raises no event, so the new layer can be noticed only when the map is next
        // drawn.
        mapControl.Map.Layers.Add(new Datasource(Datasource("Lakes", "<dataset name='Lakes' type='Region' />")).Datasets[0]);
        // Refresh paints at once, and OnPaint ends by raising the map's Drawn event.
        mapControl.Refresh();
        Assert.Equal(new[] { "Countries", "Rivers", "Cities", "Lakes" }, Texts(layer));
        // Rivers, chosen before the list was refilled, must still be the selected layer.
        Assert.Equal("Rivers", layer.Text);
    }

    [Fact]
    public void AMapWithoutVectorLayersLeavesOneEmptyLayerAndHoverAddsNoText()
    {
        // With only a grid dataset there are no region points, so the view keeps its default
        // bounds and the layer list gets a single empty item.
        MapControl mapControl = main.OpenMap(Datasource("Relief", "<dataset name='Elevation' type='Grid' />")).MapControl;
        Raise(hyperLink, "OnClick", EventArgs.Empty);
        Assert.Equal(new[] { "" }, Texts(layer));
        Raise(mapControl, "OnMouseMove", At(mapControl, 0.5));
        Assert.Empty(mapControl.Map.TrackingLayer);
    }
}
