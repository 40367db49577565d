/*
 * Draws a temperature-versus-time line chart as a UI element: a dark rounded panel, a grid
 * labelled from 0 ℃ to 300 ℃ on the left and with four times along the bottom, a legend row, and
 * one polyline per data series. Callers feed series through UpdateMonitorItem or SetCurve, which
 * fill VCurve point lists. Reset then fits the time axis to the first series. On each Draw,
 * DrawGrid first recomputes the plot rectangle in the shared VCoordConverter from the offsets and
 * Bound, and only then are the curves mapped through that converter, so grid and curves stay
 * aligned. A selected curve is drawn again on top in a thicker dark red.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ZALVARO
{
    public class UChat : BaseElement
    {
        class VDrawStyle
        {
            public Pen pen = new Pen(Brushes.White);
            public Brush brush = Brushes.Black;
        }

        /// <summary>
        /// Maps a sample to a pixel. Time runs linearly from from at the left edge of bound to to
        /// at the right edge, and the value runs from minVal at the bottom edge up to maxVal at the
        /// top. Samples outside either range give points outside bound, and nothing here clips
        /// them.
        /// </summary>
        class VCoordConverter
        {
            public Padding margin = new Padding();
            public Rectangle bound = new Rectangle();
            public double maxVal;
            public double minVal;
            public DateTime from = DateTime.Now;  //最左边x对应的从
            public DateTime to = DateTime.Now;       //最右边x对应的到

            /// <summary>
            /// For from 10:00, to 11:00, bound X 100, Y 100, Width 800, Height 400, minVal 0 and
            /// maxVal 300, a sample at 10:30 with t 150 gives dx 0.5, so X is 500 and Y is 100 +
            /// 400 - 200 = 300.
            /// </summary>
            public Point ToPoint(VCurvePoint cp)
            {
                Point pt = new Point();
                var span = cp.dt - from;
                double dx = span.TotalSeconds;
                dx /= (to-from).TotalSeconds;
                pt.X = (int)(dx * bound.Width) + bound.X;
                pt.Y = bound.Y + bound.Height - (int)((cp.t - minVal) / (maxVal - minVal) * bound.Height);
                return pt;
            }
        }

        /// <summary>
        /// One sample: t is the value on the vertical axis and dt is its time stamp.
        /// </summary>
        struct VCurvePoint
        {
            public float t;
            public DateTime dt;
            public VCurvePoint(DateTime dt,float t)
            {
                this.dt = dt;
                this.t = t;
            }
        }
        class VCurve
        {
            /// <summary>
            /// Read only when the LineColor setter rebuilds the pen; changing the width alone
            /// leaves the current pen as it is.
            /// </summary>
            public int LineWidth { get => mPenWidth; set => mPenWidth = value; }

            private Color mColor = Color.Blue;
            public Color LineColor
            {
                get { return mColor; }
                set
                {
                    mColor = value;
                    // The pen takes mPenWidth at this moment, so set LineWidth before LineColor
                    // for a new width to show. The pen and brush before it are released.
                    if (mPen != null) mPen.Dispose();
                    if (mBrush != null) mBrush.Dispose();
                    mPen = new Pen(mColor,mPenWidth);
                    mBrush = new SolidBrush(mColor);
                }
            }
            public string Name { get => mName; set => mName = value; }

            private Pen mPen;
            private List<VCurvePoint> m_pts = new List<VCurvePoint>();
            private Font mFont = new Font("宋体", 14);
            private StringFormat sf = new StringFormat();
            private string mName;
            private int mPenWidth = 1;
            private SolidBrush mBrush;

            public VCurve()
            {
                // The first pen is 2 pixels wide even though mPenWidth starts at 1; any later
                // LineColor assignment rebuilds it at mPenWidth.
                mPen = new Pen(mColor, 2);
                mBrush = new SolidBrush(mColor);
                sf.Alignment = StringAlignment.Far;
                sf.LineAlignment = StringAlignment.Center;
            }

            /// <summary>
            /// Replaces all points with the nodes' times and values in the given order.
            /// GetTimeBound reads the first and last entries as the time range, so nodes are
            /// expected in rising time.
            /// </summary>
            public void Update(VMNode[] nodes)
            {
                m_pts.Clear();
                foreach( var n in nodes)
                {
                    VCurvePoint pt = new VCurvePoint(n.dt,n.val);
                    m_pts.Add(pt);
                }
            }

            /// <summary>
            /// Leaves from and to unchanged when there are no points. Otherwise it sets them to the
            /// first and last points' times, not to a scanned minimum and maximum.
            /// </summary>
            public void GetTimeBound(ref DateTime from, ref DateTime to)
            {
                if (m_pts.Count == 0) return;
                var minPt = m_pts[0];
                var maxPt = m_pts[m_pts.Count - 1];
                from = minPt.dt;
                to = maxPt.dt;
            }
            public void Draw(Graphics g, VCoordConverter cvt)
            {
                // DrawLines needs at least two points, so a series with zero or one sample draws
                // nothing.
                if (m_pts.Count < 2)
                    return;
                Point[] pts = new Point[m_pts.Count];
                for (int i = 0; i < m_pts.Count; i++)
                {
                    pts[i] = cvt.ToPoint(m_pts[i]);
                }
                g.DrawLines(mPen, pts);
            }

            /// <summary>
            /// Puts the name in an 80 by 40 box, right-aligned against x + 80, then a sample of the
            /// line at mid-height from x + 82 to x + 140.
            /// </summary>
            public void DrawLegend(Graphics g,int x,int y)
            {
                g.DrawString(mName, mFont, mBrush, new Rectangle(x, y, 80, 40), sf);
                g.DrawLine(mPen, x + 82, y + 20, x + 140, y + 20);
            }
        }

        /// <summary>
        /// Series colours by index; the twelve entries repeat, so series 12 reuses the first
        /// colour.
        /// </summary>
        private Color[] mColors = {Color.PaleVioletRed, Color.SkyBlue,Color.Yellow
                                        , Color.Green,Color.Purple,Color.Orange
                                        ,Color.Pink,Color.White,Color.Black,Color.Brown,Color.AliceBlue,Color.Cyan};

        class VCurveCollection
        {
            public void Draw(Graphics g ,VCoordConverter cvt)
            {
                m_curves.ForEach(a => a.Draw(g, cvt));
            }

            public List<VCurve> m_curves = new List<VCurve>();
        }

        VCurveCollection mCurves = new VCurveCollection();
        VCoordConverter mCvt = new VCoordConverter();


        Brush mBrushBK;
        Pen  mPenEdge;
        Pen mPenGrid = new Pen(Color.Gray,1);
        Pen mPenGridX = new Pen(Color.Gray, 1);
        Font mFont = new Font("宋体", 14);
        bool mShowLegend = true;
        public int SelectIndex { get => mSelectIndex; set => mSelectIndex = value; }
        private int mSelectIndex = -1;

        public UChat():base()
        {
            // Rectangle is a struct, so this copies Bound as it is at construction; DrawGrid
            // replaces it on every draw.
            mCvt.bound = Bound;
            mCvt.margin = new Padding(0, 0, 0, 0);
            mBrushBK = new SolidBrush(Color.FromArgb(40,40,40));
            mPenEdge = new Pen(Color.FromArgb(48, 48, 48),3);

            mCvt.minVal = 0;
            mCvt.maxVal = 300;
            // Until Reset is called, the time axis spans one hour from the construction time.
            mCvt.to = mCvt.from.AddSeconds(3600);
            mPenGridX.DashStyle = DashStyle.Custom;
            // One-pixel dashes with five-pixel gaps for the minor grid lines.
            mPenGridX.DashPattern = new float[] { 1, 5 };

        }
        public override void Draw(Graphics g, int xOff, int yOff)
        {
            // The background is inset 2 pixels on each side and drawn as a rounded path, with 5
            // passed as its corner size.
            Rectangle br = new Rectangle(xOff+2, yOff+2, Bound.Width-4, Bound.Height-4);
            g.SmoothingMode = SmoothingMode.HighQuality;
            GraphicsPath path = VWin32Api.CreateRoundedRectanglePath(br, 5);
            g.FillPath(mBrushBK, path);
            g.DrawPath(mPenEdge, path);
            path.Dispose();
            // DrawGrid must run before the curves, because it sets mCvt.bound from xOff and yOff,
            // and the curves are mapped through that bound.
            DrawGrid(g, xOff, yOff);
            mCurves.Draw(g, mCvt);

            if(mSelectIndex>= 0 && mSelectIndex < mCurves.m_curves.Count)
            {
                var curve = mCurves.m_curves[mSelectIndex];
                int lw = curve.LineWidth;
                Color cr = curve.LineColor;
                // Width is set before colour so the rebuilt pen is 3 wide. The restore keeps the
                // same order, so the pen returns to the old width and colour.
                curve.LineWidth = 3;
                curve.LineColor = Color.DarkRed;
                curve.Draw(g,mCvt);
                curve.LineWidth = lw;
                curve.LineColor = cr;
            }

        }

        void DrawGrid(Graphics g,int xOff,int yOff)
        {
            // The plot area leaves a 100-pixel margin on every side for the labels and the legend.
            mCvt.bound.X = xOff + 100;
            mCvt.bound.Y = yOff + 100;
            mCvt.bound.Width = Bound.Width - 200;
            mCvt.bound.Height = Bound.Height - 200;
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Far;
            sf.LineAlignment = StringAlignment.Center;
            string[] sTemps = { "300 ℃", "280 ℃", "260 ℃", "240 ℃", "220 ℃", "200 ℃", "180 ℃", "160 ℃"
                                    ,"140 ℃","120 ℃","100 ℃","80 ℃","60 ℃","40 ℃","20 ℃","0 ℃"};
            for(int i=0;i<=15;i++)
            {
                int y = yOff + 100 + i * mCvt.bound.Height / 15;
                g.DrawLine(mPenGrid,xOff+100,y,xOff+Bound.Width - 100,y);
                g.DrawString(sTemps[i], mFont, Brushes.WhiteSmoke, new Rectangle(xOff,y-14,98,28),sf);
            }
            // Minor dashed lines fall every 5 units of the 0 to 300 scale. Multiples of 20 are
            // skipped because i * Height / 300 then equals the major line position (i / 20) *
            // Height / 15.
            for(int i=0;i<300;i+=5)
            {
                if(i%20!=0)
                {
                    int y = yOff + 100 + i * mCvt.bound.Height / 300;
                    g.DrawLine(mPenGridX, xOff + 100, y, xOff + Bound.Width - 100, y);
                }
            }
            //x是时间
            double span = (mCvt.to - mCvt.from).TotalSeconds;

            sf.Alignment = StringAlignment.Near;

            // Four vertical lines split the width into thirds. Each label shows from + span * i /
            // 3, so a one-hour span gives labels 20 minutes apart.
            for (int i = 0; i <= 3; i++)
            {
                int x = xOff + 100 + i * mCvt.bound.Width / 3;
                g.DrawLine(mPenGrid, x, yOff + 100, x, yOff + 100 + mCvt.bound.Height);
                //这里x加文字

                int x0 = x;
                // Label boxes are 98 wide. The first starts at its line with near alignment, the
                // middle ones are centred on theirs, and the last ends at its line so it stays
                // inside the plot's right edge.
                if(i==3)
                {
                    x0 = x - 98;
                    sf.Alignment = StringAlignment.Far;
                }
                else if(i>0)
                {
                    x0 = x - 49;
                    sf.Alignment = StringAlignment.Center;
                }
                
                var dt = mCvt.from + TimeSpan.FromSeconds(span * i / 3);
                // Only hours, minutes and seconds are shown, so the date never appears on the
                // axis.
                string stext = String.Format("{0:d2}:{1:d2}:{2:d2}", dt.Hour, dt.Minute, dt.Second);
                g.DrawString(stext, mFont, Brushes.WhiteSmoke, 
                    new Rectangle(x0, yOff + 100 + mCvt.bound.Height + 10, 98, 28),sf);

            }

            //legend
            if(mShowLegend)
            {
                // Legend entries start above the plot's top-left corner and step right by 125
                // pixels per series.
                int x0 = xOff + 100;
                int y0 = yOff + 30;
                foreach(VCurve curve in mCurves.m_curves)
                {
                    curve.DrawLegend(g, x0, y0);
                    x0 += 125;
                }
            }

        }

        /// <summary>
        /// Does nothing while the chart is hidden or when items is null. The curve list is rebuilt
        /// only when the series count changes, otherwise curves are reused by index. Colours and
        /// names are reassigned on every call, which also recreates each pen and brush.
        /// </summary>
        public void UpdateMonitorItem(VMonitorItem[] items)
        {
            if (items == null || Visible == false)
                return;
            if (mCurves.m_curves.Count != items.Length)
            {
                mCurves.m_curves.Clear();
                for (int i = 0; i < items.Length; i++)
                {
                    VCurve cur = new VCurve();
                    cur.LineColor = mColors[i % mColors.Length];
                    cur.Name = items[i].name;
                    mCurves.m_curves.Add(cur);
                }
            }

            for (int i = 0; i < items.Length; i++)
            {
                var c = mCurves.m_curves[i];
                c.LineColor = mColors[i % mColors.Length];
                c.Name = items[i].name;

                // The time axis is not refitted here; Reset does that.
                mCurves.m_curves[i].Update(items[i].GetNodes());
            }
        }

        /// <summary>
        /// Replaces every series with a single one in the first palette colour.
        /// </summary>
        public void SetCurve(VMNode[] nodes,string text)
        {
            VCurve cur = new VCurve();
            cur.LineColor = mColors[0];
            cur.Name = text;
            mCurves.m_curves.Clear();
            mCurves.m_curves.Add(cur);
            cur.Update(nodes);
        }

        public void Clear()
        {
            mCurves.m_curves.Clear();
        }

        public void Reset()
        {
            //取第一条曲线的时间范围作为X轴范围
            if(mCurves.m_curves.Count>0)
            {
                // Passing the converter's fields by ref lets GetTimeBound write them directly;
                // with an empty first series they stay as they were.
                mCurves.m_curves[0].GetTimeBound(ref mCvt.from,ref mCvt.to);
                // Ranges shorter than an hour are stretched to one hour from the start. A series
                // from 10:00 to 10:20 is drawn on a 10:00 to 11:00 axis and fills the left third.
                if((mCvt.to-mCvt.from).TotalSeconds < 3600)
                {
                    mCvt.to = mCvt.from.AddSeconds(3600);
                }
            }
        }

        private void UChat_Resize(object sender, EventArgs e)
        {
            // Sets the plot area without the draw offsets; the next DrawGrid overwrites it with
            // offset-based values.
            mCvt.bound.X = 100;
            mCvt.bound.Y = 100;
            mCvt.bound.Width = Bound.Width - 200;
            mCvt.bound.Height = Bound.Height - 200;
            Invalidate();
        }
    }
}
