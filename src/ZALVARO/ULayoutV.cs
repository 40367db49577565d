/*
 * Stacks children top to bottom in one column. AddElement places each new child at the running y
 * offset mDiff. Relayout rebuilds every position, giving fixed children their current height and
 * sharing the rest equally.
 */
using System.Drawing;

namespace ZALVARO
{
    public class ULayoutV : UContainer
    {
        /// <summary>
        /// 垂直布局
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
                    nFix += a.Bound.Height;
                    nFixCount++;
                }
            });
            int cyRest = cy - nFix;
            int nVarCount = mElements.Count - nFixCount;
            //
            mDiff = 0;
            foreach (IUiElement e in mElements)
            {
                // The division runs only for non-fixed children, so nVarCount is at least 1 here.
                // Integer division drops the remainder: cy=301 with one fixed child of 100 and two
                // others gives 100 each with 1 px unused.
                if (!e.Fixed)
                    e.Relayout(0, mDiff, cx, cyRest / nVarCount);
                else
                    e.Relayout(0, mDiff, cx, e.Bound.Height);
                // Relies on the child's Relayout having set its Bound, so the next child starts at
                // its bottom edge.
                mDiff += e.Bound.Height;
            }
            Invalidate();
        }

        private int mDiff;
        public override IUiElement AddElement(IUiElement ele, int cx, int cy)
        {
            ele.Bound = new Rectangle(0, mDiff, cx, cy);
            mDiff += cy;
            mElements.Add(ele);
            ele.Parent = this;
            return ele;
        }
    }
}
