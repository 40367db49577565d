/*
 * Flows children left to right and wraps them into rows, with mSpace pixels as both margin and
 * gap. mDx, mDy and mMaxH form a cursor shared by two methods. AddElement places each child as it
 * is added; Relayout resets the cursor and replays the same rules over the stored children, using
 * their current sizes. Marker elements steer the flow: a layoutBL marker starts a new row unless
 * the cursor is already at a row start, and a layoutNL marker always starts a new row plus an
 * extra gap of its own height. Clear resets the cursor along with the list, so the next child
 * starts again at (mSpace, mSpace).
 */
using System.Drawing;

namespace ZALVARO
{
    public class ULayoutStream : UContainer
    {
        /// <summary>
        /// 空白块
        /// </summary>
        private BaseElement mBL = new BaseElement();

        /// <summary>
        /// 换行 
        /// </summary>
        private BaseElement mNL = new BaseElement();

        /// <summary>
        /// 空白像素大小
        /// </summary>
        private int mSpace = 8;

        /// <summary>
        /// The cursor starts at (8, 8) so the first child sits inside the margin.
        /// </summary>
        public ULayoutStream()
        {
            mDx = mSpace;
            mDy = mSpace;
            mBL.LayoutType = UILayoutType.layoutBL;
            mNL.LayoutType = UILayoutType.layoutNL;
        }

        public override void Relayout(int x, int y, int cx, int cy)
        {
            Bound = new Rectangle(x, y, cx, cy);
            //
            mDx = mSpace;
            mDy = mSpace;
            mMaxH = 0;
            foreach (IUiElement e in mElements)
            {
                if (e.LayoutType == UILayoutType.layoutBL)
                {
                    if (mDx > mSpace)
                    {
                        mDx = mSpace;
                        mDy += mSpace + mMaxH;
                        mMaxH = 0;
                    }
                }
                else if (e.LayoutType == UILayoutType.layoutNL)
                {
                    mDx = mSpace;
                    // Adds the height the line break was added with.
                    mDy += mSpace + mMaxH + e.Bound.Height;
                    mMaxH = 0;
                }
                else
                {
                    // A child wraps when its right edge would pass the container width. With width
                    // 300 and 100-px children, the first two go to x=8 and x=116; then 224+100 >
                    // 300 moves the third to x=8, with y raised by 8 plus the tallest height in
                    // the finished row.
                    if (mDx + e.Bound.Width > Bound.Width)
                    {
                        mDx = mSpace;
                        mDy += mSpace + mMaxH;
                        mMaxH = 0;
                    }
                    // Only the position changes here; width and height keep what AddElement gave
                    // them.
                    e.Bound = new Rectangle(mDx, mDy, e.Bound.Width, e.Bound.Height);
                    if (mMaxH < e.Bound.Height)
                        mMaxH = e.Bound.Height;
                    mDx += e.Bound.Width + mSpace;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// 添加水平空白块
        /// </summary>
        public void AddBL()
        {
            // The same mBL instance is added on every call, so the list may hold it several times.
            // It gets no Bound in AddElement, because a blank marker only moves the cursor.
            AddElement(mBL, 0, 0);
        }

        public void AddNL(int cy)
        {
            BaseElement b = new BaseElement();
            b.LayoutType = UILayoutType.layoutNL;
            // The break is stored with width 1 and height cy, so Relayout can read cy back from
            // its Bound.
            AddElement(b, 1, cy);
        }

        /// <summary>
        /// 向界面中加入元素
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        public override IUiElement AddElement(IUiElement ele, int cx, int cy)
        {
            if (ele.LayoutType == UILayoutType.layoutBL)
            {
                if (mDx > mSpace)
                {
                    mDx = mSpace;
                    mDy += mSpace + mMaxH;
                    mMaxH = 0;
                }
            }
            else if (ele.LayoutType == UILayoutType.layoutNL)
            {
                ele.Bound = new Rectangle(0, 0, cx, cy);
                mDx = mSpace;
                mDy += mSpace + mMaxH + cy;
                mMaxH = 0;
            }
            else
            {
                // Uses the container's current Bound width, so children added before the first
                // Relayout wrap against whatever Bound the container has at that moment.
                if (mDx + cx > Bound.Width)
                {
                    mDx = mSpace;
                    mDy += mSpace + mMaxH;
                    mMaxH = 0;
                }
                ele.Bound = new Rectangle(mDx, mDy, cx, cy);
                if (mMaxH < ele.Bound.Height)
                    mMaxH = ele.Bound.Height;
                mDx += ele.Bound.Width + mSpace;
            }
            mElements.Add(ele);
            ele.Parent = this;
            return ele;
        }

        /// <summary>
        /// 清除全面子对象
        /// </summary>
        public override void Clear()
        {
            mElements.Clear();
            mDx = mSpace;
            mDy = mSpace;
            mMaxH = 0;
        }

        /// <summary>
        /// 当前块的剩余高度
        /// </summary>
        /// <returns></returns>
        public int MaxRestH()
        {
            // With a row in progress, subtracts the cursor's y, that row's height and both
            // margins. For height 600, mDy 100 and mMaxH 40: 600-100-40-16 = 444.
            if (mMaxH > 0)
            {
                Rectangle rc = Bound;
                return (rc.Height - mDy - mMaxH - mSpace - mSpace);
            }
            else
                return Bound.Height - mSpace - mSpace;
        }

        /// <summary>
        /// Width between the left and right margins, e.g. 300 - 8 - 8 = 284.
        /// </summary>
        public int MaxRestW()
        {
            return Bound.Width - mSpace - mSpace;
        }

        /// <summary>
        /// 绘图偏移
        /// </summary>
        private int mDx;
        private int mDy;
        private int mMaxH;
        private bool lineFeedFlag;

        public void setLineFeedFlag(bool lineFeedFlag)
        {
            this.lineFeedFlag = lineFeedFlag;
        }
    }
}
