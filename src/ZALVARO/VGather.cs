using System;
using System.Collections.Generic;
using System.IO;
#if WINDOWS
using System.Windows.Forms;
#endif
using System.Threading;

namespace ZALVARO
{
    public class VGather : IUpdateAlarm
    {
        VHttpService m_httpSvc = new VHttpService();
        bool m_bLoop = true;
        VJsonElement m_conf;
        Thread m_thdLoop = null;
        VTimer tmrAlarm = new VTimer();
        VTimer tmrWD = new VTimer();

        VPlcXinje[] m_mb;
        VPlcXinje m_plcSL = null;
        VPlcXinje m_plcXL = null;
        int[] m_arrFN;

        public void UpdateAlarm(string addr, string content)
        {
            if (modIndex == -1)
            {
                VLog.AddLog("[ALARM]SL," + addr + ":" + content);
                return;
            }
            if (modIndex == -2)
            {
                VLog.AddLog("[ALARM]XL," + addr + ":" + content);
                return;
            }
            VLog.AddLog("[ALARM]" + (modIndex + 1) + "#," + addr + ":" + content);
        }


        private void InitPLC()
        {
            VJsonElement garletor = m_conf["garletor"];
            int nMod = garletor["Modules"].Length;
            m_mb = new VPlcXinje[nMod];
            m_arrFN = new int[nMod];

            for (int i = 0; i < nMod; i++)
            {
                // 取得每个模块的温区数
                m_arrFN[i] = garletor["Modules"][i]["Parts"].Length;
                string ip = garletor["Modules"][i]["IP"].asString();
                m_mb[i] = new VPlcXinje(ip, 502);
            }

            if (m_conf["sl"]["EnableSL"].asBoolean())
            {
                m_plcSL = new VPlcXinje(m_conf["sl"]["IP"].asString(), 502);
            }
            if (m_conf["xl"]["EnableXL"].asBoolean())
            {
                m_plcXL = new VPlcXinje(m_conf["xl"]["IP"].asString(), 502);
            }
        }

        private void InitAlarm()
        {
            AM = new VAlarmMan[m_mb.Length];
            for (int i = 0; i < m_mb.Length; i++)
            {
                AM[i] = new VAlarmMan();
                AM[i].Load(VPath.GetAppConf()["garletor"]["Alarms"], null);
            }

            if (m_plcSL != null)
            {
                AM_SL = new VAlarmMan();
                AM_SL.Load(VPath.GetAppConf()["sl"]["Alarms"], null);
            }
            if (m_plcXL != null)
            {
                AM_XL = new VAlarmMan();
                AM_XL.Load(VPath.GetAppConf()["xl"]["Alarms"], null);
            }
        }

        int m_addrF;
        int m_addrFT;
        int m_nTestCount;

        private void ReloadConf()
        {
            m_addrF = 200;
            m_addrFT = 250;
            m_nTestCount = m_conf["garletor"]["Modules"][0]["Test.Count"].asInt32();
        }
      
        private void DoGather()
        {
            if (tmrWD.GetTicks() < 9990)
            {
                return;
            }
            this.tmrWD.Reset();

            List<short> list = new List<short>();
            for(int i = 0; i < m_mb.Length; i++)
            {
                short[] arr = m_mb[i].ReadMultiWord("D" + m_addrF, m_arrFN[i]);
                list.AddRange(arr);
            }
            short[] arrF = m_mb[0].ReadMultiWord("D" + m_addrFT, m_nTestCount);
            list.AddRange(arrF);

            short[] arrAll = list.ToArray();
            VSampleApi.Write(DateTime.Now,arrAll, arrAll.Length);
        }
        private void DoGatherAlarm()
        {
            if (tmrAlarm.GetTicks() < 1000)
            {
                return;
            }

            int i = 0;
            tmrAlarm.Reset();
            lock (AM)
            {
                for (i = 0; i < m_mb.Length; i++)
                {
                    modIndex = i;
                    AM[i].Update(m_mb[i], this);
                }
            }
            if (m_plcSL != null)
            {
                modIndex = -1;
                AM_SL.Update(m_plcSL, this);
            }
            if (m_plcXL != null)
            {
                modIndex = -2;
                AM_XL.Update(m_plcXL, this);
            }
        }

        private void DoHeartHit()
        {
            foreach (VPlcXinje xinje in m_mb)
            {
                xinje.WriteCoil("M196", true);
            }
        }

        public string GetAlarm()
        {
            VJsonElement jelm = new VJsonElement();
            jelm.Add("status", 0);

            VJsonElement jdata;
            lock(AM)
            {
                jdata = new VJsonElement();
                for (int i = 0; i < m_mb.Length; i++)
                {
                    foreach (RuleItem ri in AM[i].Alarmes)
                    {
                        VJsonElement jitem = new VJsonElement();
                        jitem.Add("mod", i);
                        jitem.Add("addr", ri.addrS);
                        jitem.Add("content", ri.content);
                        jdata.Add(jitem);
                    }
                }
                jelm.Add("Data", jdata);
            }

            return jelm.ToString();
        }

        int modIndex;
        VAlarmMan[] AM;
        VAlarmMan AM_SL;
        VAlarmMan AM_XL;

        public void ThreadProc()
        {
            VLog.LOG_TITLE = "gather";
            VLog.AddLog("开始服务: sytarix.garletor.gather");
            m_conf = VPath.GetAppConf();

            InitPLC();
            InitAlarm();

            m_httpSvc.UseQueue = true;
            m_httpSvc.Start(8081, new VHttpHandler(this));

            Thread.Sleep(5000);
            ReloadConf();

            Directory.CreateDirectory(VPath.GetAppPath() + "\\samples");

            while (m_bLoop)
            {
                this.doTask();

                Thread.Sleep(500);
                VLog.FlushLog();
            }

            m_httpSvc.Stop();

            VSampleApi.Close();

            VLog.AddLog("停止服务: sytarix.garletor.gather");
            VLog.FlushLog();
        }

        private void doTask()
        {
            try
            {
                DoHeartHit();
                DoGather();
                DoGatherAlarm();
            }
            catch (Exception e)
            {
                VLog.AddError(e.Message);
                Thread.Sleep(5000);
            }
        }

        public void Start()
        {
            if (m_thdLoop == null)
            {
                m_thdLoop = new Thread(ThreadProc);
                lock (this)
                {
                    m_bLoop = true;
                }
                m_thdLoop.Name = "ServiceMain";
                m_thdLoop.Start();
            }
        }

        public void Stop()
        {
            lock (this)
            {
                m_bLoop = false;
            }

            if (m_thdLoop != null)
            {
                m_thdLoop.Join();
                m_thdLoop = null;
            }
        }

    }
}
