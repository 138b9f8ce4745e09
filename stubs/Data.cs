// Stand-in for the host program's GIS engine, data part (namespace …Data): not the real engine.
// 数据源是一个小 XML 文件，用 System.Xml.Linq 读取；只含插件和替身宿主调用的成员。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SuperMap.Data
{
    public struct Point2D
    {
        public double X, Y;
        public Point2D(double x, double y) { X = x; Y = y; }
    }

    public abstract class Geometry
    {
        /// <summary>
        /// Dispose has an empty body in this stub, while the engine's geometry objects release
        /// their native resources when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class GeoPoint : Geometry
    {
        public Point2D Point;
        public GeoPoint(Point2D point) { Point = point; }
    }

    public class TextPart
    {
        public Point2D AnchorPoint;
        public string Text;
    }

    public class TextStyle
    {
        public Color ForeColor = Color.Black;
    }

    public class GeoText : Geometry
    {
        public List<TextPart> Parts = new List<TextPart>();
        public TextStyle TextStyle = new TextStyle();
        public void AddPart(TextPart part) { Parts.Add(part); }
    }

    //前四种为矢量数据集；153、154 等其他编号可直接从文件解析
    public enum DatasetType { Tabular, Point, Line, Region, Grid, Image, WMS, WCS }

    public enum FieldType { Text, Int32, Double }

    public enum SpatialQueryMode { Intersect }

    public class FieldInfo
    {
        public string Name;
        public FieldType Type;
    }

    public class FieldInfos : List<FieldInfo> { }

    public class QueryParameter
    {
        public SpatialQueryMode SpatialQueryMode;
        public Geometry SpatialQueryObject;
    }

    public class ConnectionInfo
    {
        //数据源文件的完整路径
        public string Server;
    }

    public class Datasource
    {
        public ConnectionInfo ConnectionInfo = new ConnectionInfo();
        public List<Dataset> Datasets = new List<Dataset>();

        public Datasource(string file)
        {
            ConnectionInfo.Server = Path.GetFullPath(file);
            foreach (XElement element in XElement.Load(file).Elements("dataset"))
            {
                DatasetType type = (DatasetType)Enum.Parse(typeof(DatasetType), (string)element.Attribute("type"));
                Dataset dataset = type <= DatasetType.Region ? new DatasetVector(element) : new Dataset();
                dataset.Name = (string)element.Attribute("name");
                dataset.Type = type;
                dataset.Datasource = this;
                Datasets.Add(dataset);
            }
        }
    }

    public class Dataset
    {
        public string Name;
        public DatasetType Type;
        public Datasource Datasource;
    }

    public class DatasetVector : Dataset
    {
        public FieldInfos FieldInfos = new FieldInfos();
        //每条记录：字段值为以字段名命名的属性，points 为 "x y, x y, ..."，读入时解析一次
        internal List<(XElement Values, PointF[] Shape)> Records;

        public DatasetVector(XElement element)
        {
            foreach (XElement field in element.Elements("field"))
            {
                FieldInfos.Add(new FieldInfo { Name = (string)field.Attribute("name"), Type = (FieldType)Enum.Parse(typeof(FieldType), (string)field.Attribute("type")) });
            }
            Records = element.Elements("record").Select(record => (record, Shape(record))).ToList();
        }

        static PointF[] Shape(XElement record)
        {
            return ((string)record.Attribute("points") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Select(xy => new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture))).ToArray();
        }

        //返回多边形包含查询点的记录
        public Recordset Query(QueryParameter parameter)
        {
            // The query mode is ignored here and the query object must be a GeoPoint; the engine's
            // Query applies the spatial query mode and also takes other geometries such as
            // regions.
            Point2D point = ((GeoPoint)parameter.SpatialQueryObject).Point;
            return new Recordset(Records.Where(record =>
            {
                if (record.Shape.Length < 3)
                {
                    return false;
                }
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddPolygon(record.Shape);
                    return path.IsVisible((float)point.X, (float)point.Y);
                }
            }).Select(record => record.Values).ToList());
        }
    }

    public class Recordset
    {
        List<XElement> records;
        public Recordset(List<XElement> records) { this.records = records; }
        public int RecordCount { get { return records.Count; } }
        //当前记录（第一条）的字段值
        public object GetFieldValue(string name) { return (string)records[0].Attribute(name); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike the engine's recordset, which frees its native
        /// resources when disposed.
        /// </summary>
        public void Dispose() { }
    }
}
