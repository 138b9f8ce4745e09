/*
 * Adds a hyperlink tool to a desktop GIS ribbon. A check box (HyperLinkEnable) turns the mode on,
 * and two combo boxes (SetLayer, SetField) pick a vector layer and one of its text fields. While
 * the mode is on, moving the mouse over the active map queries the chosen layer at the cursor,
 * reads the chosen field's value and draws it as gray text on the map's tracking layer. A left
 * click then tries to launch that value as a file: first as given, then under the application
 * folder, then beside the layer's datasource, and finally passed straight to the process launcher.
 * The actions find one another's controls through the ribbon manager, indexed by action type, and
 * read their state from those controls. HyperLinkEnable itself keeps only the last hovered value
 * and the name and layer count of the map it last filled the lists from.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using SuperMap.Desktop;
using SuperMap.Data;
using SuperMap.Mapping;
using SuperMap.UI;
using Application = SuperMap.Desktop.Application;

namespace HyperLink
{
    /// <summary>
    /// Plugin entry class that the host constructs with its PluginInfo; it keeps no state, and both
    /// lifecycle overrides return true without doing any setup or cleanup.
    /// </summary>
    public class DesktopPlugin : SuperMap.Desktop.Plugin
    {
        //构造函数
        public DesktopPlugin(SuperMap.Desktop.PluginInfo pluginInfo)
            : base(pluginInfo)
        {
        }

        /// <summary>
        /// 初始化方法。初始化进行相关的数据和环境的设置工作
        /// </summary>
        /// <returns></returns>
        public override bool Initialize()
        {
            return true;
        }

        /// <summary>
        /// 退出时执行的工作
        /// </summary>
        /// <returns></returns>
        public override bool ExitInstance()
        {
            return true;
        }
    }

    /// <summary>
    /// “选择图层”下拉框事件
    /// </summary>
    internal class SetLayer : CtrlAction
    {
        /// <summary>
        /// Layer name the combo box showed at the end of the last Run; this is an empty string when
        /// nothing was selected.
        /// </summary>
        string sSelectedLayer = string.Empty;
        public SetLayer()
        {

        }

        /// <summary>
        /// Runs for the layer combo box. It looks up both combo boxes through the ribbon manager
        /// and rebuilds the field list only when a layer name is selected, so picking the blank
        /// placeholder item leaves the field list as it was.
        /// </summary>
        public override void Run()
        {
            try
            {
                //获得主窗口的界面控件管理器
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;
                // The ribbon manager returns the item bound to the given action class; if that
                // item is not a combo box, the as-cast yields null and the first member access
                // throws into the catch below.
                IBaseItem baseItem = ribbonManager[typeof(SetLayer)];
                IComboBox cmbLayer = baseItem as IComboBox;
                IBaseItem baseItemField = ribbonManager[typeof(SetField)];
                IComboBox cmbField = baseItemField as IComboBox;
                //如果"选择图层"有选中项
                //更新图层的Field列表
                if (cmbLayer.SelectedText != "")
                {
                    RefreshCmbField(cmbLayer, cmbField);
                }
                sSelectedLayer = cmbLayer.SelectedText;
            }
            catch (System.Exception ex)
            {
                // Exceptions are written to the host's output window rather than passed back to
                // the ribbon, so a failed refresh only shows a message.
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        #region 自定义方法
        /// <summary>
        /// 根据选取的图层更新Field列表
        /// </summary>
        /// <param name="cmbLayer"></param>
        /// <param name="cmbField"></param>
        private void RefreshCmbField(IComboBox cmbLayer, IComboBox cmbField)
        {
            try
            {
                string sLayer = cmbLayer.SelectedText;
                // The cast assumes the active window is a map window; any other window makes it
                // throw, and the field list is left untouched.
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                Map map = mapControl.Map;
                //清空地图URL标注层上的文本
                TrackingLayer track = map.TrackingLayer;
                // The hover label belongs to the previously chosen layer, so it is removed and the
                // tracking layer redrawn before switching.
                track.Clear();
                mapControl.Map.RefreshTrackingLayer();
                Layer layer = map.Layers[sLayer];
                // A layer whose dataset is not vector makes this cast throw, and the catch reports
                // it.
                DatasetVector dtV = (DatasetVector)layer.Dataset;

                FieldInfos fieldInfos = dtV.FieldInfos;
                int iCount = fieldInfos.Count;
                // A dataset with no fields at all returns here, before the clear, so the previous
                // layer's field names remain listed.
                if (iCount == 0)
                {
                    return;
                }
                cmbField.Items.Clear();

                for (int i = 0; i <= iCount - 1; i++)
                {
                    //选择的图层中的属性字段名称
                    if (fieldInfos[i].Type == FieldType.Text)
                    {
                        string sName = fieldInfos[i].Name;
                        cmbField.Items.Add(sName);
                    }
                }
                if (cmbField.Items.Count > 0)
                {
                    cmbField.SelectedIndex = 0;
                }
                else
                {
                    // With no text field, a single blank item is selected so SelectedText is
                    // empty, which makes mapControl_MouseMove return before querying.
                    cmbField.Items.Add(string.Empty);
                    cmbField.SelectedIndex = 0;
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// 图层选择下拉框的设置有效性
        /// 只有在“超链接”按钮单击选中之后才有效
        /// </summary>
        /// <returns></returns>
        public override bool Enable()
        {
            // The host polls this to enable or grey out the combo box. It returns true only for
            // Checked; Unchecked, Indeterminate or any exception (for example a missing ribbon
            // item) leaves b false.
            bool b = false;
            try
            {
                //获得主窗口的界面控件管理器
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

                IBaseItem hyperlinkItem = ribbonManager[typeof(HyperLinkEnable)];
                ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

                if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    b = true;
                }
                else
                {
                    b = false;
                }
            }
            catch
            {
            }

            return b;
        }

    }


    /// <summary>
    /// “选择字段”下拉框事件
    /// </summary>
    internal class SetField : CtrlAction
    {
        /// <summary>
        /// A new field choice needs no work here, because mapControl_MouseMove reads the field
        /// combo box's current text on every mouse move.
        /// </summary>
        public override void Run()
        {
            try
            {

            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }
        /// <summary>
        /// 字段选择下拉框的设置有效性
        /// 只有在“超链接”按钮单击选中之后才有效
        /// </summary>
        /// <returns></returns>
        public override bool Enable()
        {
            // Follows the same rule as SetLayer.Enable: the field box is usable only while the
            // hyperlink check box is Checked, and any failure disables it.
            bool b = false;
            try
            {
                //获得主窗口的界面控件管理器
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

                IBaseItem hyperlinkItem = ribbonManager[typeof(HyperLinkEnable)];
                ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

                if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    b = true;
                }
                else
                {
                    b = false;
                }
            }
            catch
            {
            }
            return b;
        }
    }


    /// <summary>
    /// Action behind the hyperlink check box. It fills and clears the two combo boxes, wires the
    /// map control and map events, shows the hover label and launches links on click.
    /// </summary>
    internal class HyperLinkEnable : CtrlAction
    {
        /// <summary>
        /// Value read from the chosen field under the cursor by mapControl_MouseMove and consumed
        /// by mapControl_MouseUp. It is reset to an empty string when the cursor is over no
        /// feature, and it is null when the field value is not a string.
        /// </summary>
        string Linkinfo = string.Empty;
        /// <summary>
        /// Guards the one-time event wiring in Run; it goes from 0 to 1 on the first successful
        /// pass and is never reset.
        /// </summary>
        private int iTime = 0;
        //当前激活地图上图层数
        private int iLayersCount = 0;
        //激活的地图名称
        private string sMapName = string.Empty;

        public HyperLinkEnable()
        {

        }

        /// <summary>
        /// Runs when the check box is clicked. Checking fills the layer and field lists from the
        /// active map; unchecking removes the hover label and empties both lists.
        /// </summary>
        public override void Run()
        {
            try
            {
                //获得主窗口的界面控件管理器
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

                // Caller is the ribbon item that triggered this action, here the hyperlink check
                // box itself.
                IBaseItem hyperlinkItem = Caller;
                ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

                IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
                IComboBox cmbLayer = selLayerItem as IComboBox;

                IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
                IComboBox cmbField = selFieldItem as IComboBox;

                IFormMain mainForm = Application.ActiveApplication.MainForm;
                // If the active window is not a map, this cast throws before the wiring below, so
                // iTime stays 0 and the handlers are attached on a later successful Run.
                IFormMap formMap = (IFormMap)mainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;

                if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    InitCmbLayer(cmbLayer, cmbField);
                    // InitCmbLayer already ends with InitCmbField when it finds a vector layer;
                    // this call rebuilds the same field list from the same selected layer.
                    InitCmbField(cmbLayer, cmbField);
                }
                else
                {
                    //清空地图URL标注层上的文本
                    TrackingLayer track = mapControl.Map.TrackingLayer;
                    track.Clear();
                    mapControl.Map.RefreshTrackingLayer();
                    cmbLayer.Items.Clear();
                    cmbField.Items.Clear();
                    // Resetting SelectedText as well as the items makes the empty-text checks in
                    // mapControl_MouseMove stop at once.
                    cmbLayer.SelectedText = "";
                    cmbField.SelectedText = "";
                }
                // Mouse and draw handlers are attached to the current map control only once per
                // action instance. Map_Opened and Map_Closed are attached only in
                // formmain_ActiveFormChanged.
                if (iTime == 0)
                {
                    mapControl.MouseMove += new MouseEventHandler(mapControl_MouseMove);
                    mapControl.MouseUp += new MouseEventHandler(mapControl_MouseUp);
                    mapControl.Map.Drawn += new MapDrawnEventHandler(Map_Drawn);
                    mainForm.ActiveFormChanged += new EventHandler(formmain_ActiveFormChanged);
                    iTime++;
                }


            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        #region 事件
        //窗体激活事件
        private void formmain_ActiveFormChanged(object sender, EventArgs e)
        {

            // Reacts only when the newly active window's concrete class name is exactly "FormMap";
            // other windows, or no window, are ignored.
            IFormMain formMainNow = Application.ActiveApplication.MainForm;
            //激活的父窗口不为空且类型为FormMap
            if (formMainNow.FormManager.ActiveForm != null && formMainNow.FormManager.ActiveForm.GetType().Name == "FormMap")
            {
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                // The lists are refreshed only for a map that has layers, but the handlers below
                // are rewired whether or not it has any.
                if (mapControl.Map.Layers.Count > 0)
                {
                    IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

                    IBaseItem hyperlinkItem = Caller;
                    ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

                    IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
                    IComboBox cmbLayer = selLayerItem as IComboBox;

                    IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
                    IComboBox cmbField = selFieldItem as IComboBox;

                    if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
                    {
                        InitCmbLayer(cmbLayer, cmbField);
                        InitCmbField(cmbLayer, cmbField);
                    }
                    else
                    {
                        //清空地图URL标注层上的文本
                        TrackingLayer track = mapControl.Map.TrackingLayer;
                        track.Clear();
                        mapControl.Map.RefreshTrackingLayer();
                        cmbLayer.Items.Clear();
                        cmbField.Items.Clear();
                        cmbLayer.SelectedText = "";
                        cmbField.SelectedText = "";
                    }
                }
                // Removing with a new delegate for the same method and target detaches an existing
                // subscription, or does nothing if there is none. Each remove-then-add pair
                // therefore leaves exactly one copy of each handler on this control, however often
                // the window is activated. Handlers added to previously active controls stay
                // attached.
                mapControl.MouseMove -= new MouseEventHandler(mapControl_MouseMove);
                mapControl.MouseUp -= new MouseEventHandler(mapControl_MouseUp);
                mapControl.Map.Drawn -= new MapDrawnEventHandler(Map_Drawn);
                mapControl.Map.Opened -= new MapOpenedEventHandler(Map_Opened);
                mapControl.Map.Closed -= new MapClosedEventHandler(Map_Closed);
                mapControl.MouseMove += new MouseEventHandler(mapControl_MouseMove);
                mapControl.MouseUp += new MouseEventHandler(mapControl_MouseUp);
                mapControl.Map.Drawn += new MapDrawnEventHandler(Map_Drawn);
                mapControl.Map.Opened += new MapOpenedEventHandler(Map_Opened);
                mapControl.Map.Closed += new MapClosedEventHandler(Map_Closed);
            }
        }



        //打开地图事件
        private void Map_Opened(object sender, MapOpenedEventArgs e)
        {
            // Applies the same rule as Run when a map opens in the active window: refill the lists
            // if the check box is Checked, otherwise clear the label and the lists.
            IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
            MapControl mapControl = formMap.MapControl;
            IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

            IBaseItem hyperlinkItem = Caller;
            ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

            IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
            IComboBox cmbLayer = selLayerItem as IComboBox;

            IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
            IComboBox cmbField = selFieldItem as IComboBox;

            if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
            {
                InitCmbLayer(cmbLayer, cmbField);
                InitCmbField(cmbLayer, cmbField);
            }
            else
            {
                //清空地图URL标注层上的文本
                TrackingLayer track = mapControl.Map.TrackingLayer;
                track.Clear();
                mapControl.Map.RefreshTrackingLayer();
                cmbLayer.Items.Clear();
                cmbField.Items.Clear();
                cmbLayer.SelectedText = "";
                cmbField.SelectedText = "";
            }
        }

        //关闭当前地图事件
        private void Map_Closed(object sender, MapClosedEventArgs e)
        {
            // Closing a map always turns the hyperlink mode off and empties both lists, whatever
            // the check box state was.
            IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;
            IBaseItem hyperlinkItem = Caller;
            ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

            IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
            IComboBox cmbLayer = selLayerItem as IComboBox;

            IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
            IComboBox cmbField = selFieldItem as IComboBox;
            // Unchecking here also makes both Enable methods return false, so the combo boxes grey
            // out on the next poll.
            hyperLinkBtn.CheckState = CheckState.Unchecked;
            cmbLayer.Items.Clear();
            cmbField.Items.Clear();
            cmbLayer.SelectedText = "";
            cmbField.SelectedText = "";
        }


        /// <summary>
        /// 获取按钮状态
        /// </summary>
        /// <returns></returns>
        public override CheckState Check()
        {
            // The host polls this for the button's displayed state; it returns the check box's own
            // CheckState, so the action keeps no separate on/off flag.
            IBaseItem baseItem = Caller;
            ICheckBox baseCheck = baseItem as ICheckBox;

            CheckState btnCheck = baseCheck.CheckState;
            return btnCheck;
        }

        /// <summary>
        /// mapcontrol 鼠标弹起事件
        /// 判断超链接地址有效性
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mapControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a left-button release while the check box is Checked tries to open Linkinfo;
            // other buttons and the unchecked state do nothing.
            try
            {
                //鼠标左键
                if (e.Button == MouseButtons.Left)
                {
                    //如果超链接按钮未选中，返回
                    IBaseItem baseItem = Caller;
                    ICheckBox baseCheck = baseItem as ICheckBox;
                    if (baseCheck.CheckState != CheckState.Checked)
                    {
                        return;
                    }
                    IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                    MapControl mapControl = formMap.MapControl;
                    // One Process object is used per click; Close releases the component's handle
                    // and does not end the started program.
                    System.Diagnostics.Process myprocess = new System.Diagnostics.Process();

                    string uri = Linkinfo;
                    // Tries the candidates in order. Example: Linkinfo "docs\a.pdf" is checked
                    // first against the current working directory, then as StartupPath\docs\a.pdf,
                    // then in the datasource's folder, and otherwise it is handed to Process.Start
                    // unchanged.
                    if (File.Exists(uri))
                    {
                        myprocess.StartInfo.FileName = uri;
                        myprocess.Start();
                        myprocess.Close();
                    }
                    else
                    {
                        // StartupPath is the folder of the running executable; the backslash join
                        // treats Linkinfo as a path relative to it.
                        string localinfo = System.Windows.Forms.Application.StartupPath;
                        string sLocalFile = localinfo + "\\" + Linkinfo;
                        if (File.Exists(sLocalFile))
                        {
                            myprocess.StartInfo.FileName = sLocalFile;
                            myprocess.Start();
                            myprocess.Close();
                        }
                        else
                        {

                            IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;
                            IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
                            IComboBox cmbLayer = selLayerItem as IComboBox;
                            //获得当前选择的图层
                            Layer layer = mapControl.Map.Layers[cmbLayer.SelectedText];
                            string serverInfo = layer.Dataset.Datasource.ConnectionInfo.Server.ToString();
                            // Cuts the server path at its last slash or backslash:
                            // "C:\gis\city.udb" gives "C:\gis" and then "C:\gis/docs\a.pdf". A
                            // server string with neither separator makes LastIndexOfAny return -1,
                            // so Substring throws and the catch reports it without launching
                            // anything.
                            string serverPath = serverInfo.Substring(0, serverInfo.LastIndexOfAny(new char[] { '/', '\\' }));
                            string serverFile = serverPath + "/" + Linkinfo;
                            if (File.Exists(serverFile))
                            {
                                myprocess.StartInfo.FileName = serverFile;
                                myprocess.Start();
                                myprocess.Close();
                            }
                            else
                            {
                                // Last resort for values that match no existing file. An empty
                                // Linkinfo also reaches this point, and Process.Start rejects the
                                // empty file name with an exception that is written to the output
                                // window.
                                myprocess.StartInfo.FileName = Linkinfo;
                                myprocess.Start();
                                myprocess.Close();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        /// <summary>
        /// mapcontroll鼠标移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mapControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Runs on every mouse move over the map. It does nothing unless the check box is
            // Checked and both a layer and a text field are selected.
            try
            {
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;
                IBaseItem urlItem = ribbonManager[typeof(HyperLinkEnable)];
                ICheckBox urlBtn = urlItem as ICheckBox;
                if (urlBtn.CheckState != CheckState.Checked)
                {
                    return;
                }
                IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
                IComboBox cmbLayer = selLayerItem as IComboBox;


                IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
                IComboBox cmbField = selFieldItem as IComboBox;

                //图层、字段没有选中时返回
                if (cmbLayer.SelectedText == string.Empty || cmbField.SelectedText == string.Empty)
                {
                    return;
                }
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                Map map = mapControl.Map;
                if (cmbLayer.SelectedText == string.Empty)
                {
                    return;
                }
                // Looks the layer up by the name shown in the combo box; a name no longer in the
                // map yields null and the move is ignored.
                Layer layer = map.Layers[cmbLayer.SelectedText];
                if (layer != null)
                {
                    // A non-vector dataset makes this cast throw into the catch rather than
                    // producing null.
                    DatasetVector dtV = (DatasetVector)layer.Dataset;
                    if (dtV == null)
                    {
                        return;
                    }


                    //鼠标坐标
                    Point M = new Point(e.X, e.Y);
                    Recordset rds = null;
                    // Converts the cursor's pixel position in the control to map coordinates, so
                    // both the intersect query and the label anchor use map units.
                    Point2D p = mapControl.Map.PixelToMap(M);
                    GeoPoint geo = new GeoPoint(p);
                    //查询参数
                    QueryParameter queryP = new QueryParameter();
                    queryP.SpatialQueryMode = SpatialQueryMode.Intersect;
                    queryP.SpatialQueryObject = geo;
                    TrackingLayer track = map.TrackingLayer;
                    // Returns the records of the chosen layer's dataset whose geometry intersects
                    // the point under the cursor.
                    rds = dtV.Query(queryP);
                    // With no hit, the label and Linkinfo are cleared, so a click off any feature
                    // does not open the previously hovered link.
                    if (rds == null || rds.RecordCount == 0)
                    {
                        track.Clear();
                        Linkinfo = "";
                        //资源释放
                        if (rds != null)
                        {
                            rds.Dispose();
                        }
                        geo.Dispose();
                        return;
                    }
                    if (cmbField.SelectedText == string.Empty)
                    {
                        Linkinfo = "";
                        return;
                    }
                    // Reads the field from the recordset's current record. A value that is not a
                    // string becomes null through the as-cast.
                    Linkinfo = (rds.GetFieldValue(cmbField.SelectedText.Trim()) as string);

                    //增加文本
                    GeoText geoText = new GeoText();
                    TextPart textPart = new TextPart();
                    textPart.AnchorPoint = p;
                    textPart.Text = Linkinfo;
                    geoText.AddPart(textPart);
                    TextStyle textStyle = geoText.TextStyle;
                    textStyle.ForeColor = Color.Gray;
                    geoText.TextStyle = textStyle;
                    // Clearing before adding keeps at most one hover label on the tracking layer,
                    // stored under the tag "hyperlink".
                    track.Clear();
                    track.Add(geoText, "hyperlink");
                    map.RefreshTrackingLayer();



                    //资源释放
                    rds.Dispose();
                    geo.Dispose();
                }
                else
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }
        
        /// <summary>
        /// 主控件图层下拉框中文件
        /// </summary>
        /// <param name="cmbLayer"></param>
        /// <param name="cmbField"></param>
        private void InitCmbLayer(IComboBox cmbLayer, IComboBox cmbField)
        {
            // Fills the layer list from the active map. It also records the map's name and layer
            // count, which Map_Drawn compares against to detect later changes.
            try
            {
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                Map map = mapControl.Map;
                //记录激活地图名称
                sMapName = map.Name;
                Layers layers = map.Layers;
                //记录激活地图图层数
                iLayersCount = layers.Count;

                // A map with no layers returns before the clear, so any previous layer names stay
                // in the list.
                if (iLayersCount == 0)
                {
                    return;
                }
                // The filter skips Grid, Image, Tabular, WCS and WMS datasets and two more type
                // codes compared as integers; every other type is listed and later reaches the
                // DatasetVector casts.
                cmbLayer.Items.Clear();
                //将图层加到地图URL（超链接）控件中
                for (int i = 0; i <= iLayersCount - 1; i++)
                {
                    //只有矢量图层才添加
                    if (layers[i].Dataset.Type != DatasetType.Grid && layers[i].Dataset.Type != DatasetType.Image && (int)layers[i].Dataset.Type != 153 && (int)layers[i].Dataset.Type != 154 && layers[i].Dataset.Type != DatasetType.Tabular && layers[i].Dataset.Type != DatasetType.WCS && layers[i].Dataset.Type != DatasetType.WMS)
                    {
                        string sName = layers[i].Name;
                        cmbLayer.Items.Add(sName);
                    }
                }
                // The first listed layer becomes the selection. For example, layers Roads (line),
                // Terrain (Grid) and Shops (point) give Roads, Shops with Roads selected.
                if (cmbLayer.Items.Count > 0)
                {
                    cmbLayer.SelectedIndex = 0;
                }
                else
                {
                    // With no qualifying layer, a blank item is selected and the method returns
                    // before InitCmbField, so the field list keeps its old contents.
                    cmbLayer.Items.Add(string.Empty);
                    cmbLayer.SelectedIndex = 0;
                    return;
                }
                InitCmbField(cmbLayer, cmbField);
            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        /// <summary>
        /// 主控件中字段下拉框
        /// </summary>
        /// <param name="cmbLayer"></param>
        /// <param name="cmbField"></param>
        private void InitCmbField(IComboBox cmbLayer, IComboBox cmbField)
        {
            try
            {
                // Rebuilds the field list for the currently selected layer name. It works the same
                // way as SetLayer.RefreshCmbField but leaves the tracking layer untouched.
                string sLayer = cmbLayer.SelectedText;
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                Map map = mapControl.Map;
                Layer layer = map.Layers[sLayer];
                DatasetVector dtV = (DatasetVector)layer.Dataset;

                FieldInfos fieldInfos = dtV.FieldInfos;
                int iCount = fieldInfos.Count;
                // A dataset with no fields returns before the clear, so the old field names remain
                // in the list.
                if (iCount == 0)
                {
                    return;
                }
                cmbField.Items.Clear();

                for (int i = 0; i <= iCount - 1; i++)
                {
                    //选择的图层中的属性字段名称
                    if (fieldInfos[i].Type == FieldType.Text)
                    {
                        string sName = fieldInfos[i].Name;
                        cmbField.Items.Add(sName);
                    }
                }
                if (cmbField.Items.Count > 0)
                {
                    // The first text field becomes the active field that mapControl_MouseMove
                    // reads.
                    cmbField.SelectedIndex = 0;
                }
                else
                {
                    cmbField.Items.Add(string.Empty);
                    cmbField.SelectedIndex = 0;
                    return;
                }


            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        /// <summary>
        /// 刷新图层下拉框中内容
        /// </summary>
        /// <param name="cmbLayer"></param>
        /// <param name="cmbField"></param>
        /// <param name="sSelectedLayer"></param>
        private void ReInitCmbLayer(IComboBox cmbLayer, IComboBox cmbField, string sSelectedLayer)
        {
            // Works like InitCmbLayer but keeps the user's choice: after the rebuild it reselects
            // the item whose text equals sSelectedLayer. It does not update sMapName or
            // iLayersCount.
            try
            {
                IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
                MapControl mapControl = formMap.MapControl;
                Map map = mapControl.Map;
                Layers layers = map.Layers;
                int iCounts = layers.Count;
                if (iCounts == 0)
                {
                    return;
                }
                cmbLayer.Items.Clear();
                // SelectedText is cleared together with the items so no stale name shows while the
                // list is refilled.
                cmbLayer.SelectedText = "";
                //将图层加到地图URL（超链接）控件中
                for (int i = 0; i <= iCounts - 1; i++)
                {
                    //只有矢量图层才添加
                    if (layers[i].Dataset.Type != DatasetType.Grid && layers[i].Dataset.Type != DatasetType.Image && (int)layers[i].Dataset.Type != 153 && (int)layers[i].Dataset.Type != 154 && layers[i].Dataset.Type != DatasetType.Tabular && layers[i].Dataset.Type != DatasetType.WCS && layers[i].Dataset.Type != DatasetType.WMS)
                    {
                        string sName = layers[i].Name;
                        cmbLayer.Items.Add(sName);
                    }
                }
                if (cmbLayer.Items.Count > 0)
                {
                    cmbLayer.SelectedIndex = 0;
                    // Example: with "Shops" selected and a new layer added above it, index 0 is
                    // chosen first and then moved to Shops' new position. If Shops was removed,
                    // index 0 stays, and if several items share the name, the last match wins.
                    for (int i = 0; i <= cmbLayer.Items.Count - 1; i++)
                    {
                        if (cmbLayer.Items[i].Text == sSelectedLayer)
                        {
                            cmbLayer.SelectedIndex = i;
                        }
                    }
                }
                else
                {
                    cmbLayer.Items.Add(string.Empty);
                    cmbLayer.SelectedIndex = 0;
                    return;
                }
                // The field list is rebuilt for whichever layer ended up selected.
                InitCmbField(cmbLayer, cmbField);
            }
            catch (System.Exception ex)
            {
                Application.ActiveApplication.Output.Output(ex.Message);
            }
        }

        /// <summary>
        /// 计算图层数量
        /// </summary>
        private void CountLayers()
        {
        }

        /// <summary>
        /// Runs after each redraw of the map it is attached to, but it reads the active window's
        /// map. It rebuilds the layer list only when the layer count or the map name differs from
        /// the recorded values.
        /// </summary>
        private void Map_Drawn(object sender, MapDrawnEventArgs e)
        {
            IFormMap formMap = (IFormMap)Application.ActiveApplication.MainForm.FormManager.ActiveForm;
            MapControl mapControl = formMap.MapControl;
            Map map = mapControl.Map;
            //激活的地图中图层数为0时
            if (map.Layers.Count == 0)
            {
                return;
            }

            //刷新图层下拉框中选项
            if (map.Layers.Count != iLayersCount || map.Name != sMapName)
            {
                // The new count is stored before the check-state test, so later draws with the
                // same count skip the rebuild even if the mode was off at this point.
                iLayersCount = map.Layers.Count;
                IRibbonManager ribbonManager = Application.ActiveApplication.MainForm.RibbonManager;

                IBaseItem hyperlinkItem = Caller;
                ICheckBox hyperLinkBtn = hyperlinkItem as ICheckBox;

                IBaseItem selLayerItem = ribbonManager[typeof(SetLayer)];
                IComboBox cmbLayer = selLayerItem as IComboBox;

                IBaseItem selFieldItem = ribbonManager[typeof(SetField)];
                IComboBox cmbField = selFieldItem as IComboBox;

                // Rebuilds only while the mode is on, passing the current layer name so
                // ReInitCmbLayer can keep it selected.
                if (hyperLinkBtn.CheckState == System.Windows.Forms.CheckState.Checked)
                {
                    string sSelectedLayer = cmbLayer.SelectedText;
                    ReInitCmbLayer(cmbLayer, cmbField, sSelectedLayer);
                }
            }

        }
        #endregion
    }
}
