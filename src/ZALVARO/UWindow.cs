/*
 * Hosts a tree of drawn elements in a Windows Forms user control. Paint draws the bound container
 * and then any toast over it, and mouse input is passed to the container in client coordinates.
 * BindContainer must be called first; until then, painting and mouse handling do nothing beyond
 * the default. A resize gives the container the control's width and height again and asks it to
 * lay out its children.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZALVARO
{
    public partial class UWindow : UserControl
    {
        UContainer mElements;

        public UWindow()
        {
            InitializeComponent();
            // User painting, painting only in WM_PAINT and double buffering together stop the
            // background from being erased separately, which reduces flicker; UpdateStyles applies
            // these styles.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            UpdateStyles();
        }

        public void BindContainer(UContainer container)
        {
            mElements = container;
            mElements.SetWindow(this);
            // The container is sized to the control at binding time; later size changes come from
            // UWindow_Resize.
            mElements.Bound = new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height);
        }

        /// <summary>
        /// Each bound is treated as relative to its parent, so the rectangle is shifted by every
        /// ancestor's X and Y up to the root. An element at (10, 5) inside a parent at (100, 50),
        /// whose own parent is a root at (0, 0), invalidates a rectangle at (110, 55).
        /// </summary>
        public void Invalidate(IUiElement ele)
        {
            Rectangle r = ele.Bound;
            while (ele.Parent != null)
            {
                ele = ele.Parent;
                r.X += ele.Bound.X;
                r.Y += ele.Bound.Y;
            }
            this.Invalidate(r);
        }

        /// <summary>
        /// The toast is drawn after the container so it sits above every element, at its own Bound
        /// position with no offsets.
        /// </summary>
        void DrawView(Graphics g)
        {
            if (mElements != null)
                mElements.Draw(g, 0, 0);
            //最后显示气泡
            if (mToast != null)
                mToast.Draw(g, mToast.Bound.X, mToast.Bound.Y);
        }

        IUiElement mToast = null;

        /// <summary>
        /// The old toast's area is invalidated so it gets repainted without it. The new toast is
        /// given the container as parent before it is invalidated. Passing null just hides the
        /// current toast.
        /// </summary>
        public void ShowToast(IUiElement toast)
        {
            if (mToast != null)
                mToast.Invalidate();
            mToast = toast;
            if (mToast != null)
            {
                mToast.Parent = mElements;
                mToast.Invalidate();
            }
      
        }


        void DoMouseEvent(int x, int y, MouseEvent e)
        {
            if (mElements != null)
                mElements.DoMouseEvent(x, y, e);

        }

        /// <summary>
        /// Only left-button clicks, presses, releases and double clicks are forwarded; moves are
        /// forwarded whatever button is held.
        /// </summary>
        private void UWindow_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                DoMouseEvent(e.X, e.Y, MouseEvent.mouseClick);
        }

        private void UWindow_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                DoMouseEvent(e.X, e.Y, MouseEvent.mouseDown);
        }

        private void UWindow_MouseMove(object sender, MouseEventArgs e)
        {
            DoMouseEvent(e.X, e.Y, MouseEvent.mouseMove);
        }

        private void UWindow_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                DoMouseEvent(e.X, e.Y, MouseEvent.mouseUp);
        }

        private void UWindow_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                DoMouseEvent(e.X, e.Y, MouseEvent.mouseDblClick);
        }


        private void UWindow_MouseLeave(object sender, EventArgs e)
        {
            if (mElements != null)
                mElements.MouseLeave();
        }

        private void UWindow_Paint(object sender, PaintEventArgs e)
        {
            DrawView(e.Graphics);
        }

        private void UWindow_Resize(object sender, EventArgs e)
        {
            if (mElements != null)
            {
                // Bound is reset before Relayout, which receives the same rectangle.
                mElements.Bound = new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height);
                mElements.Relayout(0, 0, this.Bounds.Width, this.Bounds.Height);
            }
        }

        protected override void DefWndProc(ref System.Windows.Forms.Message m)
        {
            // The low word of LParam holds x and the high word holds y, on the screen. The sign of
            // WParam's high word picks the wheel direction, and a positive value maps to
            // mouseWheelP. Both are taken from their low 32 bits, which a 64-bit process may
            // hold as a value past the int range.
            if (m.Msg == VWin32Api.WM_MOUSEWHEEL)
            {
                int xPos = (int)m.LParam.ToInt64() & 0xffff;
                int yPos = (int)m.LParam.ToInt64() >> 16;
                int fwKeys = (int)m.WParam.ToInt64() >> 16;
                bool over = fwKeys > 0;
                // Converted to client coordinates so the wheel matches the other mouse events.
                Point pt = PointToClient(new Point(xPos, yPos));
                if (over)
                    DoMouseEvent(pt.X, pt.Y, MouseEvent.mouseWheelP);
                else
                    DoMouseEvent(pt.X, pt.Y, MouseEvent.mouseWheelN);

            }
            // The message still reaches the default handler after it has been forwarded.
            base.DefWndProc(ref m);
        }

        private void UWindow_Load(object sender, EventArgs e)
        {

        }
    }
}
