/*
 * Runs a background thread that watches a PLC. When the PLC raises a request, it reports a flow
 * card exit to an HTTP endpoint and writes the outcome back to the PLC. The equipment id, endpoint
 * URL and PLC host are read from the app config each time the thread starts, and the PLC
 * connection is created there too. Each HTTP call fills the single m_lastLog record, which
 * PrintLog then turns into a log line and a row for the bound grid, so a record is printed only
 * after the request it describes. The class is reached through the lazily created Instance, and
 * Start and Stop control the thread.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using Sytarix.Common;

namespace ZALVARO
{
    /// <summary>
    /// 和MES进行交互
    /// </summary>
    public class VMesHelperXL
    {
        /// <summary>
        /// 监控线程
        /// </summary>
        private Thread m_thd;

        /// <summary>
        /// 主循环
        /// </summary>
        private bool m_loop = false;

        /// <summary>
        /// PLC通讯对象
        /// </summary>
        private VPlcXinje m_plc;

        /// <summary>
        /// 日志显示窗口
        /// </summary>
        private MyDataGridView m_dgv;

        /// <summary>
        /// 设备识别号，唯一
        /// </summary>
        private string m_eqNo = "";

        /// <summary>
        /// http请求
        /// </summary>
        private string m_url = "";

        /// <summary>
        /// 创建单例
        /// </summary>
        private static VMesHelperXL s_this;
        /// <summary>
        /// Created on first access. The protected constructor keeps code outside the class
        /// hierarchy from making another instance.
        /// </summary>
        public static VMesHelperXL Instance
        {
            get
            {
                if (s_this == null)
                    s_this = new VMesHelperXL();
                return s_this;
            }
        }
        protected VMesHelperXL() { }

        /// <summary>
        /// 绑定表格显示对象
        /// </summary>
        /// <param name="dgv"></param>
        public void Bind(MyDataGridView dgv)
        {
            m_dgv = dgv;
        }

        /// <summary>
        /// 启动通讯
        /// </summary>
        public void Start()
        {
            // A second Start while the thread exists does nothing; m_thd also serves as the
            // running flag that IsRunning reports.
            if (m_thd != null)
                return;             
            m_thd = new Thread(ThreadProc);
            m_loop = true;
            m_thd.Start();
        }

        public void Stop()
        {
            if (m_thd != null)
            {
                // The loop checks m_loop only between passes, so Join can wait up to one 400 ms
                // sleep plus one DoTask. m_thd is reset afterwards so Start can run again.
                m_loop = false;
                m_thd.Join();
                m_thd = null;
            }
        }

        public bool IsRunning()
        {
            return m_thd != null;
        }

        /// <summary>
        /// HTTP请求记录
        /// </summary>
        private class VHttpRequestLog
        {
            public TimeSpan COST;
            public DateTime TIME;
            public string URL = "";
            public string METHOD = "";
            public string POSTDATA = "";
            public string RESPONSE = "";
        }
        /// <summary>
        /// 最近请求记录
        /// </summary>
        private VHttpRequestLog m_lastLog = new VHttpRequestLog();

        /// <summary>
        /// 通讯线程
        /// </summary>
        private void ThreadProc()
        {
            VJsonElement conf = VPath.GetAppConf();
            m_eqNo = conf["xl"]["EqID"].asString();
            m_url = conf["xl"]["MesApi"].asString();
            // plc通讯
            string host = conf["xl"]["IP"].asString();
            // Port 502 is fixed; only the host comes from config.
            m_plc = new VPlcXinje(host, 502);
            //
            while (m_loop)
            {
                // An exception from one pass is logged, and the loop carries on with the next pass
                // after the sleep.
                try
                {
                    Thread.Sleep(400);
                    DoTask();
                }
                catch (Exception ex)
                {
                    VLog.AddError(ex.Message);
                }
            }
        }

        /// <summary>
        /// 任务处理
        /// </summary>
        private void DoTask()
        {
            // read msg
            bool vRead = m_plc.ReadCoil("HM20");
            // Nothing happens unless coil HM20 is set; only then is D6000 read as the command
            // word.
            if (!vRead)
            {
                return;
            }
            // read cmd
            short vcmd = m_plc.ReadWord("D6000");
            // For command 3, the code is read from 20 words at D6100, one character per word,
            // stopping at the first zero word. For example, 0x41, 0x42, 0 gives "AB". At most 20
            // characters result, and surrounding spaces are trimmed.
            if (vcmd == 3)
            {
                short[] aCode = m_plc.ReadMultiWord("D6100", 20);
                StringBuilder vsb = new StringBuilder(20);
                foreach (short w in aCode)
                {
                    if (w == 0)
                        break;
                    vsb.Append((char)w);
                }
                string vCode = vsb.ToString().Trim();
                // http exit
                string jret = Mes_ExitSDL(vCode);
                VJsonElement vObj = VJson.Decode(jret);
                bool ret = vObj["Success"].asBoolean();
                // D6000 is overwritten with 10 when the reply reports success, and with 11
                // otherwise. That includes a failed request, where the default body with Success
                // false comes back.
                if (ret)
                {
                    m_plc.WriteWord("D6000", 10);
                }
                else
                {
                    m_plc.WriteWord("D6000", 11);
                }
                return;
            }
        }

        /// <summary>
        /// 从SDL退出
        /// </summary>
        /// <param name="code">条码</param>
        /// <returns></returns>
        private string Mes_ExitSDL(string code)
        {
            VJsonElement obj = new VJsonElement();
            // The request body is a JSON object with EqNo, FlowCardNo, and Opt set to Exit.
            obj.Add("EqNo", m_eqNo).Add("FlowCardNo", code).Add("Opt", "Exit");
            // The last argument completes the content type to application/json;charset=utf-8;.
            string jret = HttpPost(m_url, obj.ToString(), "{\"Success\":false}", "json;charset=utf-8;");
            if (m_dgv != null)
            {
                // Once the grid holds more than 2000 rows, CleanRow is called before the newest
                // row is inserted at index 0.
                if (m_dgv.GetDataCount() > 2000)
                {
                    m_dgv.CleanRow();
                }
                // PrintLog reads m_lastLog, which HttpPost has just filled for this request.
                m_dgv.Insert(0, PrintLog(code));
            }
            return jret;
        }

        /// <summary>
        /// Writes one log line and returns the grid row: current time, the given name (the flow
        /// card code here), URL, cost in milliseconds, method, posted data and response.
        /// </summary>
        private string[] PrintLog(string name)
        {
            string sLogMsg = string.Format("URL:[{0}]COST:[{1}]METHOD:[{2}]POSTDATA:[{3}]RESPONSE:[{4}]",
                m_lastLog.URL, m_lastLog.COST.TotalMilliseconds, m_lastLog.METHOD, m_lastLog.POSTDATA,
                m_lastLog.RESPONSE);
            VLog.AddLog(sLogMsg);
            //
            string[] arr = {
                      System.DateTime.Now.ToString(),
                      name,
                      m_lastLog.URL, System.Convert.ToString(m_lastLog.COST.TotalMilliseconds), m_lastLog.METHOD,
                      m_lastLog.POSTDATA, m_lastLog.RESPONSE
                  };
            return arr;
        }

        /// <summary>
        /// HTTP 请求，本地方式
        /// </summary>
        /// <returns></returns>
        private string HttpPost(string url, string postData, string retDefault, string format)
        {
            // m_lastLog is one shared record. It is reached only from the worker thread through
            // DoTask, so requests fill it one after another.
            m_lastLog.TIME = DateTime.Now;
            m_lastLog.URL = url;
            m_lastLog.METHOD = "POST";
            m_lastLog.POSTDATA = postData;
            //
            string retString = retDefault;
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "POST";
                request.UserAgent = "XTP-BILI";
                request.Accept = "*/*";
                request.ContentType = "application/" + format;
                request.AllowAutoRedirect = false;
                // ContentLength is the UTF-8 byte count, not the string length, since non-ASCII
                // characters take several bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(postData);
                request.ContentLength = bytes.Length;
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(bytes, 0, bytes.Length);
                    reqStream.Close();
                }
                //
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    Stream stream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    retString = reader.ReadToEnd();
                    reader.Close();
                    m_lastLog.RESPONSE = retString;
                }
            }
            catch (WebException ex)
            {
                // Failures are recorded as the logged response text and not rethrown; the caller
                // gets retDefault.
                m_lastLog.RESPONSE = "[exception]" + ex.Message;
            }
            catch (Exception ex)
            {
                m_lastLog.RESPONSE = "[exception]" + ex.Message;
            }
            //
            m_lastLog.COST = DateTime.Now - m_lastLog.TIME;

            return retString;
        }
    }
}
