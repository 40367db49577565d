/*
 * Samples blocks of words from a set of PLCs on a background thread and keeps them in per-part
 * VMonitorItem histories, along with alarm and reset flags. The constructor creates one
 * VMonitorItem for each configured part and indexes them for GetItem. ThreadProc loops with a 50
 * ms sleep and does three things. When its alarm timer passes 1900 ticks, it polls a local HTTP
 * alarm service. When its sample timer reaches 1 tick, it reads one word block per module from the
 * PLC that module names, stores each value on its part and appends it to the part's history. On
 * every pass it reads reset coils. Readers watch Stamp and StampAlarm, which advance after each
 * completed sample round or alarm poll. ThreadProc indexes the static PLC array, so that array has
 * to be filled before Start.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sytarix.Common;

namespace ZALVARO
{
    public class VMonitor
    {
        /// <summary>
        /// 监控线程
        /// </summary>
        private Thread mThread;

        /// <summary>
        /// PLC
        /// </summary>
        public static VPlcXinje[] PLC;

        /// <summary>
        /// 自增戳
        /// </summary>
        private uint mStamp;

        /// <summary>
        /// 自增戳，报警
        /// </summary>
        private uint mStampAlarm;

        /// <summary>
        /// 自动复位
        /// </summary>
        private bool mAutoResetting;

        /// <summary>
        /// 复位中
        /// </summary>
        private bool mReposition;

        /// <summary>
        /// 设置
        /// </summary>
        private VPlcSetting mSetting;

        /// <summary>
        /// 所有可以监控的内容
        /// </summary>
        private VMonitorItem[] mAllMonitorItems;

        /// <summary>
        /// 回温时间
        /// </summary>
        private int mAddrF;

        /// <summary>
        /// 测温气缸
        /// </summary>
        private int mAddrFT;

        /// <summary>
        /// 风扇力矩
        /// </summary>
        private int mAddrFRS;

        /// <summary>
        /// 风扇监控
        /// </summary>
        private bool m_bFRSJK = true;

        private bool m_loop;

        /// <summary>
        /// 工作线程
        /// </summary>
        public void Start()
        {
            // Start is ignored while a thread exists; mThread is also what IsRunning reports.
            if (mThread != null)
            {
                return;
            }
            mThread = new Thread(ThreadProc);
            m_loop = true;
            mThread.Start();
        }

        public void Stop()
        {
            if (mThread != null)
            {
                // The loop checks m_loop only between passes, so Join may wait for a pass in
                // progress, including a pending HTTP alarm request.
                m_loop = false;
                mEvt.Set();
                mThread.Join();
                mThread = null;
            }
        }

        public bool IsRunning()
        {
            return mThread != null;
        }

        /// <summary>
        /// 获取 PLC 状态
        /// </summary>
        /// <returns></returns>
        public static string GetPlcStatus()
        {
            // Reports the first PLC whose link is down, with its host appended. The success text
            // comes back only when every PLC is linked.
            if (PLC == null)
                return "PLC 未初始化";
            foreach (var plc in PLC)
            {
                if (plc.MB.LinkStatus == false)
                    return "PLC 未连接" + plc.Host;
            }
            return "PLC 连接成功"; 
        }

        /// <summary>
        /// Stamps only increase, wrapping to 0 after uint.MaxValue. A reader compares with a value
        /// it saw before to learn whether new samples or a new alarm result exist.
        /// </summary>
        public uint Stamp { get { uint ret; lock (this) { ret = mStamp; } return ret; } }
        public uint StampAlarm { get { uint ret; lock (this) { ret = mStampAlarm; } return ret; } }
        public bool AutoResetting { get { bool ret; lock (this) { ret = mAutoResetting; } return ret; } }
        public bool Reposition { get { bool ret; lock (this) { ret = mReposition; } return ret; } }

        /// <summary>
        /// 获取运行时间
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetRunTime()
        {
            return m_tmrApp.GetPassTime();
        }

        /// <summary>
        /// 监控项
        /// </summary>
        private List<VMonitorItem> mMonitorItems = new List<VMonitorItem>();

        /// <summary>
        /// Every part gets a fresh VMonitorItem on pa.mi, which the sampling loop writes to.
        /// Constructing a second monitor from the same setting replaces pa.mi on each part.
        /// </summary>
        public VMonitor(VPlcSetting setting)
        {
            mSetting = setting;
            int nCount = mSetting.GetPartCount();
            // GetPartCount has to cover all module parts plus all test parts, because both loops
            // below write into this array.
            mAllMonitorItems = new VMonitorItem[nCount];
            // Indexed in this order: the module parts, then the test parts.
            int n = 0;
            foreach (var mod in mSetting.mModules)
            {
                foreach (var pa in mod.parts)
                {
                    pa.mi = new VMonitorItem();
                    pa.mi.name = pa.name;
                    pa.mi.pa = pa;
                    mAllMonitorItems[n++] = pa.mi;
                }
            }
            dlgTestWatch.mChat = new UChat();
            foreach (var pa in mSetting.mTest.parts)
            {
                pa.mi = new VMonitorItem();
                pa.mi.name = pa.name;
                pa.mi.pa = pa;
                mAllMonitorItems[n++] = pa.mi;
            }
        }

        /// <summary>
        /// Returns null for a missing setting or for an index outside 0..GetPartCount()-1. Index
        /// order follows the constructor.
        /// </summary>
        public VMonitorItem GetItem(int index)
        {
            if (mSetting == null)
                return null;
            if (0 <= index && index < mSetting.GetPartCount())
                return mAllMonitorItems[index];
            return null;
        }

        /// <summary>
        /// Replaces the monitored list with the items of the given parts, skipping null parts. A
        /// null argument leaves the list empty and returns null.
        /// </summary>
        public VMonitorItem[] SetMonitor(List<WQPart> parts)
        {
            lock (this)
            {
                mMonitorItems.Clear();
                if (parts == null)
                    return null;
                foreach (var pa in parts)
                {
                    if (pa == null) continue;
                    mMonitorItems.Add(pa.mi);
                }
            }
            return mMonitorItems.ToArray();
        }

        /// <summary>
        /// 是否读取测温点
        /// </summary>
        private bool m_bCSWQ = true;
        private bool m_bHasAlarm;
        public bool HasAlarm { get { return m_bHasAlarm; } }

        /// <summary>
        /// 线程处理函数
        /// </summary>
        private void ThreadProc()
        {
            VLog.AddLog("thread start: VMonitor.ThreadProc");
            VJsonElement conf = VPath.GetAppConf();
            m_bCSWQ = true;
            m_bFRSJK = conf["app"]["EnableFRS"].asBoolean();
            // Base register addresses for the three word blocks. Each module adds its first part's
            // times value to the base.
            mAddrF = 200;
            mAddrFT = 250;
            mAddrFRS = 1200;
            int nModCount = conf["sdl"]["Modules"].Length;
            int[] nModParts = new int[nModCount];
            for (int i = 0; i < nModCount; i++)
            {
                nModParts[i] = conf["sdl"]["Modules"][i]["Parts"].Length;
            }
            //
            short[] vals;
            VTimer timer = new VTimer();
            VTimer tmrAlarm = new VTimer();
            while (m_loop)
            {
                Thread.Sleep(50);
                //
                // alarm
                if (tmrAlarm.GetTicks() > 1900)
                {
                    tmrAlarm.Reset();
                    try
                    {
                        string alarm = VHttpHelper.HttpGet("http://localhost:8081/VCApi?Cmd=Alarm");
                        VJsonElement a = VJson.Decode(alarm);
                        // The service sends "Data":null when nothing is raised, so no list means no
                        // alarm.
                        if (a.IsNotNull)
                        {
                            m_bHasAlarm = a["Data"].IsNotNull && a["Data"].Length > 0;
                            // StampAlarm advances for every decoded non-null reply and also in the
                            // catch, so a failed poll is visible too and clears HasAlarm.
                            mStampAlarm++;
                        }
                    }
                    catch (Exception)
                    {
                        m_bHasAlarm = false;
                        mStampAlarm++;
                    }
                }
                //
                try
                {
                    if (timer.GetTicks() >= 1)
                    {
                        timer.Reset();
                        // One timestamp serves the whole round, so all parts' histories share the
                        // same time points.
                        DateTime dt = DateTime.Now;
                        // 1. 回温
                        int addr;
                        foreach (var mod in mSetting.mModules)
                        {
                            // Each module reads parts.Count consecutive words from PLC[mod.mod],
                            // starting at the base plus the first part's times. With base 200,
                            // times 16 and 8 parts, it reads D216 through D223, and word i goes to
                            // part i.
                            addr = mAddrF + mod.parts[0].times;
                            vals = PLC[mod.mod].ReadMultiWord("D" + addr, mod.parts.Count);
                            int i = 0;
                            foreach (var pa in mod.parts)
                            {
                                // Locking the part writes CurValue and its history node together
                                // for readers that lock the same part.
                                lock (pa)
                                {
                                    pa.CurValue = vals[i];
                                    pa.mi.Add(dt, vals[i]);      // sdl 
                                }
                                i++;
                            }
                        }
                        // 2. 风扇
                        if (m_bFRSJK)
                        {
                            foreach (var mod in mSetting.mModules)
                            {
                                addr = mAddrFRS + mod.parts[0].times;
                                vals = PLC[mod.mod].ReadMultiWord("D" + addr, mod.parts.Count);
                                int i = 0;
                                foreach (var pa in mod.parts)
                                {
                                    lock (pa)
                                    {
                                        pa.CoilValue = vals[i];

                                    }
                                    i++;
                                }
                            }
                        }
                        // 
                        if (m_bCSWQ)
                        {
                            // All test parts come from one block at mAddrFT on the test PLC, with
                            // no per-part offset.
                            vals = PLC[mSetting.mTest.mod].ReadMultiWord("D" + mAddrFT, mSetting.mTest.parts.Count);
                            int i = 0;
                            foreach (var pa in mSetting.mTest.parts)
                            {
                                pa.CurValue = vals[i];
                                pa.mi.Add(dt, vals[i]);
                                i++;
                            }
                        }
                        //
                        mStamp++;
                    }
                    //
                    {
                        // Counts PLCs whose M204 coil is off. Auto-reset is reported when at least
                        // one PLC has it on: with 3 PLCs and one set, 2 < 3 gives true.
                        int nAutoReset = 0;
                        foreach (var plc in PLC)
                        {
                            if (!plc.ReadCoil("M204"))
                                nAutoReset++;
                        }
                        lock (this)
                        {
                            mAutoResetting = nAutoReset < PLC.Length;
                        }
                        // 复位中
                        mReposition = PLC[0].ReadCoil("M6");
                    }
                }
                catch (Exception)
                {
                }
            }
            VLog.AddLog("thread stop: VMonitor.ThreadProc");
        }

        private AutoResetEvent mEvt = new AutoResetEvent(true);
        private VTimer m_tmrApp = new VTimer();
    }

    public class VMNode
    {
        public DateTime dt;
        public float val;
        /// <summary>
        /// Stores the raw word scaled down by ten, e.g. 253 becomes 25.3.
        /// </summary>
        public VMNode(DateTime tm, int val)
        {
            dt = tm;
            this.val = (float)(val / 10.0);
        }
    }
}
