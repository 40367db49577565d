/*
 * Polls the PLC for alarm coils and reports which alarm rules are active. Rules, each a coil
 * address plus a message, are loaded from a JSON element or an XML file into mRules and sorted by
 * address, while the lowest and highest addresses are tracked. GetAlarmList walks that range in
 * reads of at most 2000 coils and collects the rules whose coil is on. The grid Update rewrites
 * the grid only when the active set changes. The IUpdateAlarm overload passes on only newly raised
 * alarms, and FetchAlarm passes on all of them on every call. Load must run first: with no rules
 * the range is empty and every list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
namespace ZALVARO
{
    /// <summary>
    /// An IUpdateAlarm that appends each reported alarm as an address/content row to the grid given
    /// at construction; with a null grid, reports are dropped.
    /// </summary>
    class UpdateDGV : IUpdateAlarm
    {
        MyDataGridView m_dgv;
        public UpdateDGV(MyDataGridView dgv)
        {
            m_dgv = dgv;
        }
        public void UpdateAlarm(string addr, string content)
        {
            if (m_dgv != null)
            {
                m_dgv.AddRow(new string[] { addr, content });
            }
            
        }
    }
    /// <summary>
    /// 报警管理
    /// 在三菱中所有的报警均以M的线圈（读功能码：01）对应
    /// </summary>
    public class VAlarmMan
    {
        /// <summary>
        /// Set by GetAlarmList on every poll and by the IUpdateAlarm Update. It is true when at
        /// least one rule's coil was on in the latest read.
        /// </summary>
        private bool m_bAlarm = false;
        /// <summary>
        /// 是否任意报警发生
        /// </summary>
        public bool HappenAlarm
        {
            get { return m_bAlarm; }
        }
        private bool HaveAlarm
        {
            get { return m_bAlarm; }
        }
        private MyDataGridView m_dgvAlarm = null;
        /// <summary>
        /// 保存报警信息的dgv，如果没有则为空
        /// </summary>
        public MyDataGridView AlarmDGV
        {
            get { return m_dgvAlarm; }
            set { m_dgvAlarm = value; }
        }
        
        /// <summary>
        /// Last list each Update overload acted on, kept apart so the grid path and the
        /// IUpdateAlarm path each detect change against their own previous result; null until first
        /// use, which CompareList treats as changed.
        /// </summary>
        private List<RuleItem> mLastDGV = null;
        private List<RuleItem> mLastAlm = null;

        /// <summary>
        /// 各线圈区段的末地址，一次读取不跨越这些地址
        /// </summary>
        private static readonly int[] s_blockEnds = { 7999, 20479, 20543, 20735, 24575, 24831, 25471, 99999 };

        /// <summary>
        /// Example with rules at M10, M50 and M8005: it reads M10 for 2000 coils, checking rcv[0]
        /// and rcv[40], then advances in 2000-coil steps. Boundaries shorten the block from 6010 to
        /// 1990 coils, and it finishes with a 6-coil read at M8000 that checks rcv[5].
        /// </summary>
        private List<RuleItem> GetAlarmList( VPlcXinje mb)
        {
            List<RuleItem> lst = new List<RuleItem>(mRules.Count);
            int iMRuleIndex = 0;
            //循环的地址
            int nAddress = mMinAddr;
            //每次最多读取2000个线圈
            int nLength = 2000;
            while (nAddress <= mMaxAddr)
            {
                // Shortens the last read so that it ends exactly at mMaxAddr; for example,
                // nAddress 8000 and mMaxAddr 8005 give 6 coils.
                if (nAddress + 2000 > mMaxAddr)
                {
                    nLength = mMaxAddr - nAddress + 1;
                }
                else
                {
                   
                    nLength = 2000;

                }
                //读取区块截止到所在区段的末地址
                foreach (int end in s_blockEnds)
                {
                    // A read that starts at or before a boundary and passes it is cut to end on
                    // it: from 6010 with 2000 coils, the 7999 boundary cuts it to 1990, so the
                    // next read starts at 8000.
                    if (nAddress <= end && nAddress + nLength > end)
                    {
                        nLength = end - nAddress + 1;
                        break;
                    }
                }
                  int i;
                //确定下次读取M对应区块的规则绑定数量
                for ( i = iMRuleIndex; i < mRules.Count; i++)
                {
                    //当该绑定地址超过了下次读取界限则无需再继续读取了
                    if (mRules[i].addr >= nAddress + nLength)
                    {
                        break;
                    }
                }
                // A block with no rule is skipped without a PLC read, so sparse rules over a wide
                // range cost only the reads that cover them.
                if (i != iMRuleIndex)
                    {
                    //当有绑定时提取
                    bool[] rcv = mb.ReadMultiCoil("M" + nAddress.ToString(), nLength);
                    // When the read returns null, the rules in this block are not checked and
                    // count as inactive for this poll.
                    if (rcv != null)
                    {
                        //开始准备绑定报警
                        for (;iMRuleIndex < i; iMRuleIndex++)
                        {
                            //提取绑定报警数组
                            RuleItem item = mRules[iMRuleIndex];
                            //计算开始读取区块的偏移量，获取rcv数组中对应录入值
                            int nIndex = item.addr - nAddress;
                            //如果报警出现则提取
                            if (rcv[nIndex])
                            {
                                lst.Add(item);
                            }
                        }
                    }
                    //读取完成了，进行偏移向后循环，如到下个演示规则的第一个
                    iMRuleIndex = i;
                }
                nAddress = nAddress + nLength;
            }
            // Sets the shared flag as a side effect, so every caller of GetAlarmList also updates
            // HappenAlarm.
            m_bAlarm = lst.Count > 0;
            return lst;
        }
        private List<RuleItem> mAlarmes = new List<RuleItem>();
        /// <summary>
        /// 获取实时的报警清单
        /// </summary>
        public List<RuleItem> Alarmes
        {
            get { return mAlarmes; }
        }
        /// <summary>
        /// Returns false before reading when there is no grid. Otherwise it polls, publishes the
        /// list in Alarmes and returns false if the active rules are the same instances in the same
        /// order as last time. On a change it refills the grid rows, asks VUiUpdater to run
        /// RefreshData on the grid, and returns true.
        /// </summary>
        public bool Update( VPlcXinje mb)
        {
            MyDataGridView dgv = m_dgvAlarm;
            if (dgv == null)
            {
                return false;
            }
            List<RuleItem> ls = GetAlarmList(mb);
            mAlarmes = ls;
            if (CompareList(mLastDGV, ls) == true)
            {
                return false;
            }
            mLastDGV = ls;
            dgv.CleanRow();
            foreach (RuleItem i in mLastDGV)
            {
                dgv.AddRow(new string[] { i.addrS, i.content });
            }
            VUiUpdater.AsyncAction(dgv, delegate(Control c, object[] args)
            {
                MyDataGridView dg = c as MyDataGridView;
                dg.RefreshData();
                return;
            }
            );
            return true;
        }
        /// <summary>
        /// Returns true only when at least one alarm not in the previous list was passed to ua,
        /// found by reference in mLastAlm. Cleared alarms are not reported, and the previous list
        /// is replaced even when nothing new was added.
        /// </summary>
        public bool Update(VPlcXinje mb, IUpdateAlarm ua)
        {
            List<RuleItem> ls = GetAlarmList(mb);
            mAlarmes = ls;
            if (CompareList(mLastAlm, ls) == true)
            {
                return false;
            }
            bool bAdd = false;
            foreach (RuleItem i in ls)
            {
                if (mLastAlm != null && mLastAlm.Find(delegate(RuleItem a)
                    {
                        return a == i;
                    }) != null)
                {
                    continue;
                }
                ua.UpdateAlarm(i.addrS, i.content);
                bAdd = true;
            }
            mLastAlm = ls;
            m_bAlarm = ls.Count > 0;
            return bAdd;
        }
        
        //有报警立即强制更新
        public void FetchAlarm(VPlcXinje mb, IUpdateAlarm ua)
        {
            List<RuleItem> ls = GetAlarmList(mb);
            mAlarmes = ls;
            foreach (RuleItem i in ls)
            {
                ua.UpdateAlarm(i.addrS, i.content);
            }
        }

        /// <summary>
        /// An order-sensitive comparison by reference: == on RuleItem compares references, which
        /// works because every list holds the same instances from mRules. A null list on either
        /// side counts as different, so the first Update always acts.
        /// </summary>
        private bool CompareList(List<RuleItem> aa, List<RuleItem> bb)
        {
            if (aa == null || bb == null) return false;
            if (aa.Count != bb.Count) return false;
            for (int i = 0; i < aa.Count; i++)
            {
                if (aa[i] != bb[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Kept sorted by addr after each load; mMinAddr and mMaxAddr start inverted so that the
        /// first loaded rule sets both.
        /// </summary>
        List<RuleItem> mRules = new List<RuleItem>();
        int mMinAddr = int.MaxValue;
        int mMaxAddr = int.MinValue;
        /// <summary>
        /// 打开报警规则
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="dgv"></param>
        public void Load(VJsonElement ele, MyDataGridView dgv)
        {
            m_dgvAlarm = dgv;
            LoadAlarmRule(ele, mRules);
        }
        /// <summary>
        /// Reads the "addr" and "content" strings of each array entry. A non-coil address throws
        /// and stops the load, leaving the rules added before it in the list, unsorted.
        /// </summary>
        private void LoadAlarmRule(VJsonElement ele, List<RuleItem> rules)
        {
            rules.Clear();
            int len = ele.Length;
            for (int i = 0; i < len; i++)
            {
                RuleItem ruleItem = new RuleItem();
                VJsonElement itemE = ele[i];
                string addr0 = itemE["addr"].asString();
                VHmiApi.ParsePlcAddress(addr0, out ruleItem.addr, out ruleItem.isCoil);
                if (!ruleItem.isCoil)
                {
                    throw new Exception("Software Unites mast be coil!");
                }
                ruleItem.addrS = addr0;
                ruleItem.content = itemE["content"].asString();
                if (ruleItem.addr < mMinAddr)
                {
                    mMinAddr = ruleItem.addr;
                }
                if (ruleItem.addr > mMaxAddr)
                {
                    mMaxAddr = ruleItem.addr;
                }
                rules.Add(ruleItem);
            }
            System.Comparison<RuleItem> c = delegate(RuleItem x, RuleItem y)
            {
                return x.addr.CompareTo(y.addr);
            };
            // Sorting by address is required by GetAlarmList's single forward walk.
            rules.Sort(c);
        }

        /// <summary>
        /// 打开报警规则
        /// </summary>
        /// <param name="xmlpath"></param>
        /// <param name="dgv"></param>
        public void Load(string xmlpath, MyDataGridView dgv)
        {
            m_dgvAlarm = dgv;
            LoadAlarmRule(xmlpath, mRules);
        }
        /// <summary>
        /// Reads the items/item elements of the file, taking addr and content from attributes of
        /// those names and ignoring other attributes; an item without addr keeps addr 0 and is
        /// still added.
        /// </summary>
        private void LoadAlarmRule(string xmlpath, List<RuleItem> rules)
        {
            rules.Clear();
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            XmlNodeList nl = doc.SelectNodes("items/item");
            foreach (XmlNode node in nl)
            {
                RuleItem ruleItem = new RuleItem();
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attr.Name.Equals("addr"))
                    {
                        VHmiApi.ParsePlcAddress(attr.Value, out ruleItem.addr, out ruleItem.isCoil);
                        if (!ruleItem.isCoil)
                        {
                            throw new Exception("Software Unites mast be coil!");
                        }
                        ruleItem.addrS = attr.Value;
                    }
                    else if (attr.Name.Equals("content"))
                    {
                        ruleItem.content = attr.Value;
                    }
                }
                if (ruleItem.addr < mMinAddr)
                {
                    mMinAddr = ruleItem.addr;
                }
                if (ruleItem.addr > mMaxAddr)
                {
                    mMaxAddr = ruleItem.addr;
                }
                rules.Add(ruleItem);
            }
            {
                System.Comparison<RuleItem> c = delegate(RuleItem x, RuleItem y)
                {
                    return x.addr.CompareTo(y.addr);
                };
                rules.Sort(c);
            }
        }

    }
    /// <summary>
    /// One alarm rule: addr is the parsed coil number used for reading and sorting, addrS the
    /// address text as written in the rule source and shown in reports, and content the message.
    /// </summary>
    public class RuleItem
    {
        public int addr = 0;
        public string content = "";
        public string addrS = "";
        public bool isCoil = true;
    }
}
