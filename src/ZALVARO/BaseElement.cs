/*
 * Base for UI elements. It holds bounds, visibility, layout type and the parent link, and gives
 * empty virtual drawing and mouse hooks for subclasses. Invalidate climbs the Parent chain to the
 * root, and only when that root is a UContainer attached to a window is the repaint passed to that
 * window, with this element as the target.
 */
using System.Drawing;

namespace ZALVARO
{
    /// <summary>
    /// UI元素基类: 保存位置、布局属性和父对象, 刷新时交给根容器所在的窗口。
    /// </summary>
    public class BaseElement : IUiElement
    {
        public int Id { get; set; }
        public bool Fixed { get; set; }
        public Rectangle Bound { get; set; }
        public bool Visible { get; set; }
        public UILayoutType LayoutType { get; set; }
        public IUiElement Parent { get; set; }

        public BaseElement()
        {
            Visible = true;
        }

        public virtual void Draw(Graphics g, int x, int y)
        {
        }

        public virtual void DoMouseEvent(int x, int y, MouseEvent e)
        {
        }

        public virtual void MouseLeave()
        {
        }

        public virtual void MouseEnter()
        {
        }

        /// <summary>
        /// 父对象坐标转换为自身坐标
        /// </summary>
        public virtual Point ToClient(int x, int y)
        {
            // For example, Bound at (10, 20) and parent point (15, 25) give (5, 5).
            return new Point(x - Bound.X, y - Bound.Y);
        }

        public virtual void Relayout(int x, int y, int cx, int cy)
        {
            Bound = new Rectangle(x, y, cx, cy);
        }

        public virtual void Invalidate()
        {
            IUiElement root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            UContainer c = root as UContainer;
            if (c != null && c.GetParentWindow() != null)
            {
                c.GetParentWindow().Invalidate(this);
            }
        }
    }
}
