/*
 * Keeps two shared collections of integer ids, one per table name, that callers append to,
 * deduplicate and turn into an SQL IN list. AddData grows the array, RemoveSame sorts it and
 * squeezes out repeats, GetInStatement formats it, and Clear resets it.
 */
using System;

namespace ZALVARO
{
    public class VStatistics
    {
        /// <summary>
        /// 总数数组
        /// </summary>
        private int[] mArrIDS = null;
        /// <summary>
        /// 地块统计
        /// </summary>
        public static VStatistics FN
        {
            get { return mStatFN; }
        }
        /// <summary>
        /// 宗地统计
        /// </summary>
        public static VStatistics ZZD
        {
            get { return mStatZZD; }
        }

        /// <summary>
        /// Created once per process and shared by every caller through FN and ZZD.
        /// </summary>
        private static VStatistics mStatFN = new VStatistics("tb_land");
        private static VStatistics mStatZZD = new VStatistics("tb_zzd");
        private string mTabname = "";

        protected VStatistics(string tblname)
        {
            mTabname = tblname;
        }
        /// <summary>
        /// 清除统计
        /// </summary>
        public void Clear()
        {
            mArrIDS = null;
        }
        

        public int GetCount()
        {
            if (mArrIDS == null)
                return 0;
            return mArrIDS.Length;
        }
        /// <summary>
        /// Appends a copy of ids; null or empty input is ignored, so the stored array is never left
        /// empty.
        /// </summary>
        public void AddData(int[] ids)
        {
            if (ids == null || ids.Length == 0)
                return;
            if (mArrIDS == null)
            {
                mArrIDS = new int[ids.Length];
                Array.Copy(ids, mArrIDS, ids.Length);
              
            }
            else
            {
                Array.Resize<int>(ref mArrIDS, mArrIDS.Length + ids.Length);
                // After Resize, the tail of length ids.Length is free, so copying starts at the
                // old length.
                Array.Copy(ids, 0, mArrIDS, mArrIDS.Length - ids.Length, ids.Length);
            }
        }
        /// <summary>
        /// Sorts in place, then moves each new value into the slot after the last kept one:
        /// [3,1,3,2] sorts to [1,2,3,3], keeps 1, 2 and 3, and resizes to last+1 = 3. The ids end
        /// up in ascending order.
        /// </summary>
        public void RemoveSame()
        {
            if (mArrIDS == null)
                return;

            Array.Sort(mArrIDS);
            int len = mArrIDS.Length;
            int i, last = 0;

            for (i = 1; i < len; i++)
            {
                if (mArrIDS[last] != mArrIDS[i])
                {
                    last++;
                    if (last != i)
                    {
                        mArrIDS[last] = mArrIDS[i];
                    }
                }
            }
            Array.Resize<int>(ref mArrIDS, last + 1);
        }
        /// <summary>
        /// Produces text such as "(1,2,3)" by cutting off the trailing comma; with no data it
        /// returns "()".
        /// </summary>
        public string GetInStatement()
        {
            if (mArrIDS == null)
                return "()";

            string s = "(";
            foreach (int id in mArrIDS)
            {
                s += id.ToString();
                s += ",";
            }
            s = s.Substring(0, s.Length - 1);
            s += ")";
            return s;
        }
    }
}
