/*
 * Lays children out left to right in one row. AddElement places each new child at the running x
 * offset mDiff. Relayout rebuilds every position, giving fixed children their current width and
 * sharing the rest equally.
 */
using System.Drawing;

namespace ZALVARO
{
    public class ULayoutH : UContainer
    {
        /// <summary>
        /// 水平布局
        /// </summary>
        public override void Relayout(int x, int y, int cx, int cy)
        {
            Bound = new Rectangle(x, y, cx, cy);
            // 
            int nFix = 0;
            int nFixCount = 0;
            mElements.ForEach((a) =>
            {
                if (a.Fixed)
                {
                    nFix += a.Bound.Width;
                    nFixCount++;
                }
            });
            int cxRest = cx - nFix;
            int nVarCount = mElements.Count - nFixCount;
            //
            mDiff = 0;
            foreach (IUiElement e in mElements)
            {
                // The division runs only for non-fixed children, so nVarCount is at least 1 here.
                // Integer division drops the remainder: cx=200 with one fixed child of 49 and two
                // others leaves 151, which gives 75 each with 1 px unused.
                if (!e.Fixed)
                    e.Relayout(mDiff, 0, cxRest / nVarCount, cy);
                else
                    e.Relayout(mDiff, 0, e.Bound.Width, cy);
                // Relies on the child's Relayout having set its Bound, so the next child starts at
                // its right edge.
                mDiff += e.Bound.Width;
            }
            Invalidate();
        }

        private int mDiff;
        public override IUiElement AddElement(IUiElement ele, int cx, int cy)
        {
            ele.Bound = new Rectangle(mDiff, 0, cx, cy);
            mDiff += cx;
            mElements.Add(ele);
            ele.Parent = this;
            return ele;
        }
    }
}
