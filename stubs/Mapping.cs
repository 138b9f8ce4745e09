// Stand-in for the host program's GIS engine, mapping part (namespace …Mapping): not the real engine.
// 地图：打开数据源时每个数据集一个图层；视图为面记录的范围拉伸到控件上（y 向上）。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SuperMap.Data;

namespace SuperMap.Mapping
{
    public delegate void MapDrawnEventHandler(object sender, MapDrawnEventArgs e);
    public delegate void MapOpenedEventHandler(object sender, MapOpenedEventArgs e);
    public delegate void MapClosedEventHandler(object sender, MapClosedEventArgs e);
    public class MapDrawnEventArgs : EventArgs { }
    public class MapOpenedEventArgs : EventArgs { }
    public class MapClosedEventArgs : EventArgs { }

    public class Layer
    {
        public string Name;
        public Dataset Dataset;
    }

    public class Layers
    {
        List<Layer> layers = new List<Layer>();
        public int Count { get { return layers.Count; } }
        public Layer this[int index] { get { return layers[index]; } }
        //没有该名称的图层时返回 null
        public Layer this[string name] { get { return layers.FirstOrDefault(layer => layer.Name == name); } }
        public Layer Add(Dataset dataset)
        {
            Layer layer = new Layer { Name = dataset.Name, Dataset = dataset };
            layers.Add(layer);
            return layer;
        }
    }

    //跟踪层：插件放置的临时几何对象
    public class TrackingLayer : List<Geometry>
    {
        public int Add(Geometry geometry, string tag)
        {
            // The tag is ignored in this stub, while the engine's tracking layer keeps it with the
            // geometry so the geometry can be found by tag later.
            Add(geometry);
            return Count - 1;
        }
    }

    public class Map
    {
        Control control;
        //视图：打开时各面数据集记录的外包矩形
        RectangleF bounds = new RectangleF(0, 0, 1, 1);
        public string Name = string.Empty;
        public Layers Layers = new Layers();
        public TrackingLayer TrackingLayer = new TrackingLayer();
        public event MapDrawnEventHandler Drawn;
        public event MapOpenedEventHandler Opened;
        public event MapClosedEventHandler Closed;

        public Map(Control control) { this.control = control; }

        public void Open(string datasourceFile)
        {
            // This stub's Open reads a datasource file and adds one layer per dataset, whereas the
            // engine's Map.Open takes the name of a map stored in the workspace.
            Name = Path.GetFileNameWithoutExtension(datasourceFile);
            Datasource datasource = new Datasource(datasourceFile);
            foreach (Dataset dataset in datasource.Datasets)
            {
                Layers.Add(dataset);
            }
            PointF[] points = datasource.Datasets.OfType<DatasetVector>().Where(dataset => dataset.Type == DatasetType.Region)
                .SelectMany(dataset => dataset.Records).SelectMany(record => record.Shape).ToArray();
            if (points.Length > 0)
            {
                float left = points.Min(p => p.X), bottom = points.Min(p => p.Y);
                bounds = new RectangleF(left, bottom, points.Max(p => p.X) - left, points.Max(p => p.Y) - bottom);
            }
            control.Invalidate();
            Opened?.Invoke(this, new MapOpenedEventArgs());
        }

        public void Close() { Closed?.Invoke(this, new MapClosedEventArgs()); }

        public void RefreshTrackingLayer() { control.Invalidate(); }

        internal void OnDrawn() { Drawn?.Invoke(this, new MapDrawnEventArgs()); }

        public Point2D PixelToMap(Point point)
        {
            Size size = control.ClientSize;
            return new Point2D(bounds.X + point.X * bounds.Width / size.Width, bounds.Bottom - point.Y * bounds.Height / size.Height);
        }

        internal PointF MapToPixel(PointF point)
        {
            Size size = control.ClientSize;
            return new PointF((point.X - bounds.X) * size.Width / bounds.Width, (bounds.Bottom - point.Y) * size.Height / bounds.Height);
        }
    }
}
