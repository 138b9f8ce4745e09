// Stand-in for the host program's map control (namespace …UI): not the real engine's control.
// 绘制矢量图层的记录轮廓和跟踪层上的文本，然后触发地图的 Drawn 事件。
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SuperMap.Data;
using SuperMap.Mapping;

namespace SuperMap.UI
{
    public class MapControl : Control
    {
        public Map Map { get; private set; }

        public MapControl()
        {
            Map = new Map(this);
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int i = 0; i < Map.Layers.Count; i++)
            {
                // Only vector layers are drawn here, as bare black or blue outlines, while the
                // engine's control also renders grid and image layers and applies layer styles.
                DatasetVector dataset = Map.Layers[i].Dataset as DatasetVector;
                if (dataset == null)
                {
                    continue;
                }
                foreach (var record in dataset.Records.Where(record => record.Shape.Length > 1))
                {
                    PointF[] pixels = record.Shape.Select(Map.MapToPixel).ToArray();
                    if (dataset.Type == DatasetType.Region)
                    {
                        e.Graphics.DrawPolygon(Pens.Black, pixels);
                    }
                    else
                    {
                        e.Graphics.DrawLines(Pens.Blue, pixels);
                    }
                }
            }
            foreach (GeoText text in Map.TrackingLayer.OfType<GeoText>())
            {
                using (Brush brush = new SolidBrush(text.TextStyle.ForeColor))
                {
                    foreach (TextPart part in text.Parts)
                    {
                        e.Graphics.DrawString(part.Text, Font, brush, Map.MapToPixel(new PointF((float)part.AnchorPoint.X, (float)part.AnchorPoint.Y)));
                    }
                }
            }
            Map.OnDrawn();
        }
    }
}
