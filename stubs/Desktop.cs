// Stand-in for the host desktop program (namespace …Desktop): not the real host.
// 一个 Windows Forms 多文档主窗口：从插件自己的配置文件加载插件，把其控件放到功能区，
// 在地图窗口中显示从数据源文件读取的地图。只含插件调用的成员和宿主自身需要的部分。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SuperMap.UI;

namespace SuperMap.Desktop
{
    public class PluginInfo { }

    public abstract class Plugin
    {
        protected Plugin(PluginInfo pluginInfo) { }
        public abstract bool Initialize();
        public abstract bool ExitInstance();
    }

    public abstract class CtrlAction
    {
        //绑定此动作的功能区控件
        public IBaseItem Caller { get; set; }
        public abstract void Run();
        public virtual bool Enable() { return true; }
        public virtual CheckState Check() { return CheckState.Unchecked; }
    }

    public class Application
    {
        public static Application ActiveApplication { get; set; }
        public IFormMain MainForm { get; set; }
        public ConsoleOutput Output { get; } = new ConsoleOutput();
    }

    //输出窗口：把信息写到控制台
    public class ConsoleOutput
    {
        public void Output(string message) { Console.WriteLine(message); }
    }

    public interface IBaseItem { }
    public interface ICheckBox : IBaseItem { CheckState CheckState { get; set; } }
    public interface IComboBox : IBaseItem
    {
        ComboBoxItems Items { get; }
        int SelectedIndex { get; set; }
        string SelectedText { get; set; }
    }
    public interface IRibbonManager { IBaseItem this[Type actionType] { get; } }
    public interface IFormManager { Form ActiveForm { get; } }
    public interface IFormMap { MapControl MapControl { get; } }
    public interface IFormMain
    {
        IRibbonManager RibbonManager { get; }
        IFormManager FormManager { get; }
        event EventHandler ActiveFormChanged;
    }

    public class ComboBoxItem
    {
        public string Text;
        public override string ToString() { return Text; }
    }

    public class ComboBoxItems
    {
        ComboBox.ObjectCollection items;
        public ComboBoxItems(ComboBox.ObjectCollection items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public ComboBoxItem this[int index] { get { return (ComboBoxItem)items[index]; } }
        public void Clear() { items.Clear(); }
        public void Add(string text) { items.Add(new ComboBoxItem { Text = text }); }
    }

    public class RibbonCheckBox : CheckBox, ICheckBox { }

    public class RibbonComboBox : ComboBox, IComboBox
    {
        public RibbonComboBox() { DropDownStyle = ComboBoxStyle.DropDownList; }
        ComboBoxItems IComboBox.Items { get { return new ComboBoxItems(Items); } }
        //选中项的文本，没有选中项时为 ""；设置时选中该文本的项，没有则不选
        string IComboBox.SelectedText
        {
            get { return SelectedIndex < 0 ? "" : Items[SelectedIndex].ToString(); }
            set { SelectedIndex = FindStringExact(value); }
        }
    }

    //地图窗口；插件以类型名 "FormMap" 识别它
    public class FormMap : Form, IFormMap
    {
        public MapControl MapControl { get; } = new MapControl { Dock = DockStyle.Fill };
        public FormMap() { Controls.Add(MapControl); }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            MapControl.Map.Close();
        }
    }

    public class FormMain : Form, IFormMain, IFormManager, IRibbonManager
    {
        Plugin plugin;
        FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        //动作类 → 动作；动作的 Caller 即其控件
        Dictionary<Type, CtrlAction> actions = new Dictionary<Type, CtrlAction>();
        public event EventHandler ActiveFormChanged;

        public FormMain()
        {
            Text = "HyperLink";
            Size = new Size(800, 600);
            IsMdiContainer = true;
            Controls.Add(ribbon);
            Application.ActiveApplication = new Application { MainForm = this };
            System.Windows.Forms.Application.Idle += OnIdle;
        }

        public IRibbonManager RibbonManager { get { return this; } }
        public IFormManager FormManager { get { return this; } }
        Form IFormManager.ActiveForm { get { return ActiveMdiChild; } }
        public IBaseItem this[Type actionType] { get { return actions.ContainsKey(actionType) ? actions[actionType].Caller : null; } }

        /// <summary>
        /// 读取插件配置，加载其程序集，创建插件和各控件的动作
        /// </summary>
        public void LoadPlugin(string configFile)
        {
            try
            {
                XElement config = XElement.Load(configFile);
                Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configFile)), (string)config.Attribute("assembly")));
                plugin = (Plugin)Activator.CreateInstance(assembly.GetType((string)config.Attribute("class")), new PluginInfo());
                plugin.Initialize();
                foreach (XElement element in config.Elements())
                {
                    CtrlAction action = (CtrlAction)Activator.CreateInstance(assembly.GetType((string)element.Attribute("action")));
                    Control control;
                    if (element.Name == "checkBox")
                    {
                        //单击时复选框的状态已切换
                        control = new RibbonCheckBox { Text = (string)element.Attribute("label"), AutoSize = true };
                        control.Click += (sender, e) => action.Run();
                    }
                    else
                    {
                        ribbon.Controls.Add(new Label { Text = (string)element.Attribute("label"), AutoSize = true, TextAlign = ContentAlignment.MiddleLeft });
                        RibbonComboBox comboBox = new RibbonComboBox();
                        comboBox.SelectionChangeCommitted += (sender, e) => action.Run();
                        control = comboBox;
                    }
                    action.Caller = (IBaseItem)control;
                    actions[action.GetType()] = action;
                    ribbon.Controls.Add(control);
                }
            }
            catch (Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        /// <summary>
        /// 显示新的地图窗口，再在其中打开数据源文件的地图
        /// </summary>
        public FormMap OpenMap(string datasourceFile)
        {
            FormMap formMap = new FormMap { MdiParent = this, Text = Path.GetFileNameWithoutExtension(datasourceFile) };
            formMap.Show();
            try
            {
                formMap.MapControl.Map.Open(datasourceFile);
            }
            catch (Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
            return formMap;
        }

        //空闲时按动作更新控件的可用性和复选状态
        void OnIdle(object sender, EventArgs e)
        {
            foreach (CtrlAction action in actions.Values)
            {
                ((Control)action.Caller).Enabled = action.Enable();
                ICheckBox checkBox = action.Caller as ICheckBox;
                if (checkBox != null)
                {
                    checkBox.CheckState = action.Check();
                }
            }
        }

        protected override void OnMdiChildActivate(EventArgs e)
        {
            base.OnMdiChildActivate(e);
            ActiveFormChanged?.Invoke(this, e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            plugin?.ExitInstance();
        }

        protected override void Dispose(bool disposing)
        {
            System.Windows.Forms.Application.Idle -= OnIdle;
            base.Dispose(disposing);
        }
    }
}
