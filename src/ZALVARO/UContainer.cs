/*
 * Holds child elements in a list, paints an optional background and then each visible child offset
 * by its Bound, and routes mouse input to one focused child at a time. Child Bound rectangles are
 * relative to the container, so drawing adds them to the passed offset and hit testing expects
 * container-relative points. mFocusElement is the state shared by DoMouseEvent, HitTest and
 * MouseLeave. It is set when a move, down, click or double-click lands on a child, used for wheel
 * events only while the pointer stays over that child, and cleared on mouse up or when the pointer
 * leaves the container.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace ZALVARO
{
    public class UContainer : BaseElement
    {
        private UWindow mWnd;

        /// <summary>
        /// 获取父窗口
        /// </summary>
        /// <returns></returns>
        public UWindow GetParentWindow()
        {
            return mWnd;
        }

        public void SetWindow(UWindow wnd)
        {
            mWnd = wnd;
        }

        /// <summary>
        /// 背景颜色
        /// </summary>
        private Color mBackColor = Color.Transparent;
        /// <summary>
        /// Setting the color also rebuilds the solid brush and asks for a repaint. The brush is
        /// created only here, so Draw relies on any non-transparent color having come through this
        /// setter.
        /// </summary>
        public Color BackColor
        {
            get { return mBackColor; }
            set { mBackColor = value; mBrushBk = new SolidBrush(mBackColor); Invalidate(); }
        }

        private Brush mBrushBk;

        public UContainer() { }

        /// <summary>
        /// 获取当前焦点元素
        /// </summary>
        private IUiElement mFocusElement;

        /// <summary>
        /// 获取子窗口列表
        /// </summary>
        protected List<IUiElement> mElements = new List<IUiElement>();

        /// <summary>
        /// 添加子对象
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        public virtual IUiElement AddElement(IUiElement ele, int cx, int cy)
        {
            throw new Exception();
        }

        /// <summary>
        /// 清除全面子对象
        /// </summary>
        public virtual void Clear()
        {
            mElements.Clear();
        }

        /// <summary>
        /// Children are drawn in list order, so a later child paints over an earlier one where they
        /// overlap. Each child gets an absolute offset: with xOff=10, yOff=20 and a child Bound at
        /// (5,5), the child is drawn at (15,25).
        /// </summary>
        public override void Draw(Graphics g, int xOff, int yOff)
        {
            // Transparent means no fill at all, which also keeps the initially null brush from
            // being used.
            if (mBackColor != Color.Transparent)
            {
                Rectangle rc = new Rectangle(xOff, yOff, Bound.Width, Bound.Height);
                g.FillRectangle(mBrushBk, rc);
            }
            foreach (IUiElement e in mElements)
            {
                if (e.Visible)
                    e.Draw(g, xOff + e.Bound.X, yOff + e.Bound.Y);
            }
        }

        /// <summary>
        /// 鼠标事件
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="e"></param>
        public override void DoMouseEvent(int x, int y, MouseEvent e)
        {
            // Mouse up ends the interaction. The focused child gets the event and then MouseLeave,
            // and focus is dropped so the next move starts from a fresh hit test. With no focus,
            // the event is discarded.
            if (e == MouseEvent.mouseUp)
            {
                if (mFocusElement != null)
                {
                    // The point is shifted by the child's Bound origin so it becomes
                    // child-relative.
                    Point c = new Point(x - mFocusElement.Bound.X, y - mFocusElement.Bound.Y);
                    mFocusElement.DoMouseEvent(c.X, c.Y, e);
                    mFocusElement.MouseLeave();
                    mFocusElement = null;
                    return;
                }
                return;
            }
            if (e == MouseEvent.mouseMove || e == MouseEvent.mouseDown || e == MouseEvent.mouseClick || e == MouseEvent.mouseDblClick)
            {
                IUiElement el = HitTest(x, y);
                // Focus follows the pointer. When the hit child changes, the old one gets
                // MouseLeave before the new one gets MouseEnter, and moving onto empty space
                // leaves focus null.
                if (el != mFocusElement)
                {
                    if (mFocusElement != null)
                    {
                        mFocusElement.MouseLeave();
                    }
                    mFocusElement = el;
                    if (mFocusElement != null)
                    {
                        mFocusElement.MouseEnter();
                    }
                }

                if (mFocusElement != null)
                {
                    Point c = mFocusElement.ToClient(x, y);
                    mFocusElement.DoMouseEvent(c.X, c.Y, e);
                    return;
                }
                return;
            }
            // A wheel event is forwarded to the focused element while the pointer is over it.
            // Elsewhere the event is dropped.
            if (e == MouseEvent.mouseWheelP || e == MouseEvent.mouseWheelN)
            {
                IUiElement el = HitTest(x, y);
                if (el == mFocusElement)
                {
                    if (mFocusElement != null)
                    {
                        Point c = mFocusElement.ToClient(x, y);
                        mFocusElement.DoMouseEvent(c.X, c.Y, e);
                        return;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Returns the first child in list order whose Bound contains the container-relative point,
        /// or null when none does.
        /// </summary>
        private IUiElement HitTest(int x, int y)
        {
            return mElements.Find((a) => { return a.Bound.Contains(x, y); });
        }

        /// <summary>
        /// Passes the leave down to the focused child, so a focused child that is itself a
        /// container also clears its own focus.
        /// </summary>
        public override void MouseLeave()
        {
            if (mFocusElement != null)
            {
                mFocusElement.MouseLeave();
                mFocusElement = null;
            }
        }
    }
}
