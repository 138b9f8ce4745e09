// 启动替身宿主：加载程序旁的 HyperLink.config，窗口显示后打开命令行给出的各数据源文件
using System;
using System.IO;
using System.Windows.Forms;
using SuperMap.Desktop;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        FormMain formMain = new FormMain();
        formMain.LoadPlugin(Path.Combine(System.Windows.Forms.Application.StartupPath, "HyperLink.config"));
        // Each command-line file opens as its own map window once the main window is first shown,
        // after LoadPlugin has already built the ribbon controls.
        formMain.Shown += (sender, e) => Array.ForEach(args, file => formMain.OpenMap(file));
        System.Windows.Forms.Application.Run(formMain);
    }
}
