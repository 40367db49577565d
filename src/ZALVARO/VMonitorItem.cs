/*
 * Keeps a bounded history of scaled values for one monitored part. Add writes under the item's own
 * lock, and GetNodes copies the list under the same lock.
 */
using System;
using System.Collections.Generic;

namespace ZALVARO
{
    /// <summary>
    /// 监控项
    /// </summary>
    public class VMonitorItem
    {
        /// <summary>
        /// 曲线最大长度
        /// </summary>
        public static readonly int MAX_SIZE = 1080;

        /// <summary>
        /// 当前值
        /// </summary>
        public float CurVal;

        /// <summary>
        /// 添加节点
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="val"></param>
        public void Add(DateTime dt, short val)
        {
            lock (this)
            {
                // The first two samples are always stored. After that, a value equal to the last
                // node's only moves that node's time forward, so a flat run stays a single node.
                if (mNodes.Count < 2)
                {
                    mNodes.Add(new VMNode(dt, val));
                }
                // 和上一个节点的值相同就合并
                else if (mNodes[mNodes.Count - 1].val == (float)(val / 10.0))
                {
                    mNodes[mNodes.Count - 1].dt = dt;
                }
                // 超过最大值，删除第一个节点
                else if (mNodes.Count > MAX_SIZE)
                {
                    // The list grows to MAX_SIZE + 1 nodes. After that, the oldest node is reused
                    // as the newest, so the size stays fixed without new allocations.
                    VMNode nd = mNodes[0];
                    mNodes.RemoveAt(0);
                    nd.dt = dt;
                    nd.val = (float)(val / 10.0);
                    mNodes.Add(nd);
                }
                else
                {
                    // add new node
                    mNodes.Add(new VMNode(dt, val));
                }
                // CurVal keeps the raw word, e.g. 253, while the node holds 25.3.
                CurVal = val;
            }
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <returns></returns>
        public VMNode[] GetNodes()
        {
            lock (this)
            {
                return mNodes.ToArray();
            }
        }

        /// <summary>
        /// 节点
        /// </summary>
        private List<VMNode> mNodes = new List<VMNode>();

        public string name = "";

        public WQPart pa;
    }
}
