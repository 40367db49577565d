/*
 * Static helpers for HTTP GET, POST, file download and multipart upload, built on HttpWebRequest.
 * All callers share one cookie container, one set of extra headers and one request log. Each
 * request except HttpUpload overwrites LastLog with its URL, method, body, response text and
 * elapsed time. The PrintLog overloads format such a log for VLog and return its fields as an
 * array. Extra headers from HeaderAdd are sent by HttpGet and HttpPost only, and request failures
 * are caught and come back as a default value, false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Text;

namespace ZALVARO
{
    /// <summary>
    /// 用于 http/https 请求
    /// </summary>
    public class VHttpHelper
    {
        /// <summary>
        /// Overwritten field by field by each HttpDownload, HttpGet and HttpPost call, so it
        /// describes only the most recent of those, and LastLog hands out this same object.
        /// </summary>
        private static VHttpRequestLog m_lastLog = new VHttpRequestLog();
        public static VHttpRequestLog LastLog { get { return m_lastLog; } }

        private static bool m_bUseCertificateValidate = false;
        /// <summary>
        /// Setting this installs or removes a callback on ServicePointManager, which affects every
        /// HttpWebRequest in the process, not only the ones made here.
        /// </summary>
        public static bool UseCertificateValidate { get { return m_bUseCertificateValidate; } set { m_bUseCertificateValidate = value; RefreshCertificateValidate(); } }

        /// <summary>
        /// Keys are compared case-sensitively, so "Accept" and "accept" are kept as two entries and
        /// both are added to the request.
        /// </summary>
        private static Dictionary<string, string> m_header = new Dictionary<string, string>();

        /// <summary>
        /// Shared by every request, so cookies set by one response are sent with later requests to
        /// matching hosts.
        /// </summary>
        private static CookieContainer theCookieContainer = new CookieContainer();

        /// <summary>
        /// 增加自定义header
        /// </summary>
        public static void HeaderAdd(string key, string val)
        {
            string oldval;
            if (m_header.TryGetValue(key, out oldval))
            {
                m_header[key] = val;
            }
            else
            {
                m_header.Add(key, val);
            }
        }
        public static void HeaderClean()
        {
            m_header.Clear();
        }

        /// <summary>
        /// Acts only when the flag and the current callback disagree. True with no callback
        /// installs CheckValidationResult, and false with any callback clears it, including a
        /// callback set by other code.
        /// </summary>
        private static void RefreshCertificateValidate()
        {
            if (m_bUseCertificateValidate && ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            else if (!m_bUseCertificateValidate && ServicePointManager.ServerCertificateValidationCallback != null)
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
        }

        /// <summary>
        /// Logs one line through VLog and returns six fields: name, URL, cost in milliseconds,
        /// method, post data and response. For example, a 1234.5 ms call gives "1234.5" as the
        /// third field.
        /// </summary>
        public static string[] PrintLog(string name, VHttpRequestLog reqlog)
        {
            string str = string.Format("URL:[{0}]COST:[{1}]METHOD:[{2}]POSTDATA:[{3}]RESPONSE:[{4}]", reqlog.URL, reqlog.COST.TotalMilliseconds, reqlog.METHOD, reqlog.POSTDATA, reqlog.RESPONSE);
            string[] lst = { name, reqlog.URL, Convert.ToString(reqlog.COST.TotalMilliseconds), reqlog.METHOD, reqlog.POSTDATA, reqlog.RESPONSE };

            VLog.AddLog(str);

            return lst;
        }
        /// <summary>
        /// Writes the same line for LastLog, but the returned array has seven fields with the
        /// current time first; that time is when PrintLog runs, not LastLog.TIME.
        /// </summary>
        public static string[] PrintLog(string name)
        {
            string str = string.Format("URL:[{0}]COST:[{1}]METHOD:[{2}]POSTDATA:[{3}]RESPONSE:[{4}]", m_lastLog.URL, m_lastLog.COST.TotalMilliseconds, m_lastLog.METHOD, m_lastLog.POSTDATA, m_lastLog.RESPONSE);

            VLog.AddLog(str);
            string[] lst = { DateTime.Now.ToString(), name, m_lastLog.URL, Convert.ToString(m_lastLog.COST.TotalMilliseconds), m_lastLog.METHOD, m_lastLog.POSTDATA, m_lastLog.RESPONSE };

            return lst;
        }
        /// <summary>
        /// 下载http文件
        /// </summary>
        public static bool HttpDownload(string url, string filename)
        {
            // TIME is set before the request, so COST, computed after the try, also covers failed
            // attempts.
            m_lastLog.TIME = DateTime.Now;
            m_lastLog.URL = url;
            m_lastLog.METHOD = "GET";
            m_lastLog.POSTDATA = "";

            bool bResult = false;
            try
            {
                // 创建请求
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "GET";
                request.UserAgent = "XTP-BILI";
                request.CookieContainer = theCookieContainer;

                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    if (resp != null && resp.Cookies != null)
                    {
                        theCookieContainer.Add(resp.Cookies);
                    }
                    long recvLen = resp.ContentLength;
                    // Only a positive Content-Length is downloaded. A response without that header
                    // reports -1, so it and an empty body leave the file unwritten, record NONE
                    // and return false.
                    if (recvLen > 0)
                    {
                        byte[] buf = new byte[recvLen];

                        Stream st = resp.GetResponseStream();
                        int readLen = 0;
                        // Read may return fewer bytes than asked, so this loops until the buffer
                        // is full. A stream that ends early throws, the catch below records the
                        // message, and the file is left unwritten.
                        while (readLen < buf.Length)
                        {
                            int once = st.Read(buf, readLen, buf.Length - readLen);
                            if (once <= 0)
                            {
                                throw new Exception("读数据失败 已读取" + readLen + "字节， 剩余" + (buf.Length - readLen) + "字节");
                            }
                            readLen += once;
                        }
                        st.Close();

                        m_lastLog.RESPONSE = "download finish";
                        File.WriteAllBytes(filename, buf);
                        bResult = true;
                    }
                    else
                    {
                        m_lastLog.RESPONSE = "NONE";
                    }
                }
            }
            catch (WebException e)
            {
                // On HTTP error statuses the response is still attached to the exception, so its
                // cookies are kept and it is closed before the message is recorded.
                HttpWebResponse errResp = e.Response as HttpWebResponse;
                if (errResp != null && errResp.Cookies != null)
                {
                    theCookieContainer.Add(errResp.Cookies);
                }
                if (errResp != null) errResp.Close();
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            catch (Exception e)
            {
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            m_lastLog.COST = DateTime.Now - m_lastLog.TIME;
            return bResult;
        }

        /// <summary>
        /// http get
        /// </summary>
        public static string HttpGet(string url, string retDefault)
        {
            m_lastLog.TIME = DateTime.Now;
            m_lastLog.URL = url;
            m_lastLog.METHOD = "GET";
            // For GET the URL is also logged as the post data.
            m_lastLog.POSTDATA = url;

            string retmsg = retDefault;
            try
            {
                // 创建请求
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "GET";
                request.UserAgent = "XTP-BILI";
                request.CookieContainer = theCookieContainer;

                // Extra headers must be added before GetResponse. A header that HttpWebRequest
                // reserves for its own properties makes Add throw, which the catch turns into the
                // default value.
                foreach (KeyValuePair<string, string> pair in m_header)
                {
                    request.Headers.Add(pair.Key, pair.Value);
                }

                Stream stream = request.GetResponse().GetResponseStream();
                using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    // On failure retmsg keeps retDefault, so only LastLog tells a failure apart
                    // from a response equal to that default.
                    retmsg = sr.ReadToEnd();
                    sr.Close();
                    
                    m_lastLog.RESPONSE = retmsg;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse errResp = e.Response as HttpWebResponse;
                if (errResp != null && errResp.Cookies != null)
                {
                    theCookieContainer.Add(errResp.Cookies);
                }
                if (errResp != null) errResp.Close();
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            catch (Exception e)
            {
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            m_lastLog.COST = DateTime.Now - m_lastLog.TIME;
            return retmsg;
        }
        /// <summary>
        /// http get
        /// </summary>
        public static string HttpGet(string url)
        {
            return HttpGet(url, "");
        }
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        // Http(POST)提交数据
        //说明：Http POST方式提交数据，并返回网页源码
        public static string HttpPost(string url, string postData, string retDefault)
        {
            // Format is appended to "application/", so this default gives
            // application/x-www-form-urlencoded and "json" would give application/json.
            return HttpPost(url, postData, retDefault, "x-www-form-urlencoded");
        }
        // Http(POST)提交数据
        //说明：Http POST方式提交数据，并返回网页源码
        public static string HttpPost(string url, string postData)
        {
            return HttpPost(url, postData, "");
        }
        // Http(POST)提交数据
        //说明：Http POST方式提交数据，并返回网页源码
        public static string HttpPost(string url, string postData, string retDefault, string format)
        {
            m_lastLog.TIME = DateTime.Now;
            m_lastLog.URL = url;
            m_lastLog.METHOD = "POST";
            m_lastLog.POSTDATA = postData;

            string resv = retDefault;
            try
            {
                // 创建请求
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "POST";
                request.UserAgent = "XTP-BILI";
                request.Accept = "*/*";
                request.CookieContainer = theCookieContainer;
                request.ContentType = "application/" + format;
                // Redirects are not followed: GetResponse returns the 3xx response itself, and its
                // body and cookies are what this call returns and keeps.
                request.AllowAutoRedirect = false;

                // 填充POST数据
                byte[] data = System.Text.Encoding.UTF8.GetBytes(postData);
                // Length is the UTF-8 byte count, so "é" counts as 2.
                request.ContentLength = data.Length;
                
                // Headers are added before GetRequestStream because the request headers cannot be
                // changed once the body stream has been opened.
                foreach (KeyValuePair<string, string> pair in m_header)
                {
                    request.Headers.Add(pair.Key, pair.Value);
                }

                using (Stream sw = request.GetRequestStream())
                {
                    sw.Write(data, 0, data.Length);
                    sw.Close();
                }

                // 获取响应
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    if (resp != null && resp.Cookies != null)
                    {
                        theCookieContainer.Add(resp.Cookies);
                    }
                    Stream stream = resp.GetResponseStream();
                    using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        resv = sr.ReadToEnd();
                        sr.Close();
                        m_lastLog.RESPONSE = resv;
                    }
                }
            }
            catch (WebException e)
            {
                HttpWebResponse errResp = e.Response as HttpWebResponse;
                if (errResp != null && errResp.Cookies != null)
                {
                    theCookieContainer.Add(errResp.Cookies);
                }
                if (errResp != null) errResp.Close();
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            catch (Exception e)
            {
                m_lastLog.RESPONSE = "[exception]" + e.Message;
            }
            m_lastLog.COST = DateTime.Now - m_lastLog.TIME;
            return resv;
        }

        //上传文件
        public static string HttpUpload(string url, string filename, string folder, string title)
        {
            string retmsg = "";
            // Paths shorter than 5 characters return an empty string without a request, since the
            // last four characters are taken as the extension below.
            if (filename.Length < 5)
            {
                return retmsg;
            }
            string sname = "";
            // Separators are unified to backslashes before taking the name after the last one. For
            // example, "C:/img/a.png" gives "a.png", while a path with no separator, or only one
            // at index 0, is used whole.
            filename = filename.Replace('/', '\\');

            int idx = filename.LastIndexOf('\\');
            if (idx <= 0)
            {
                sname = filename;
            }
            else
            {
                sname = filename.Substring(idx + 1);
            }

            string fext = filename.Substring(filename.Length - 4).ToLower();
            string mimeType = "image/*";
            if (fext.Equals(".jpg"))
            {
                mimeType = "image/jpg";
            }
            else if (fext.Equals("jpeg"))
            {
                mimeType = "image/jpeg";
            }
            else if (fext.Equals(".gif"))
            {
                mimeType = "image/gif";
            }
            else if (fext.Equals(".png"))
            {
                mimeType = "image/png";
            }

            try
            {
                byte[] data = System.IO.File.ReadAllBytes(filename);
                string vv = "----WebKitFormBoundary";
                // The boundary is a fixed prefix plus the first 16 characters of VRole.MakeMD5
                // applied to the current time text.
                string boundry = vv + VRole.MakeMD5(DateTime.Now.ToString()).Substring(0, 16);

                StringBuilder sb = new StringBuilder();
                // Three text fields come first, then the file part header. The file bytes and the
                // closing boundary follow in the stream, and ContentLength below is the sum of all
                // three pieces.
                sb.Append("--" + boundry + "\r\nContent-Disposition: form-data; name=\"max_file_size\"\r\n\r\n1048576\r\n");
                sb.Append("--" + boundry + "\r\nContent-Disposition: form-data; name=\"folder\"\r\n\r\n" + folder + "\r\n");
                sb.Append("--" + boundry + "\r\nContent-Disposition: form-data; name=\"fn\"\r\n\r\n" + title + "\r\n");
                sb.Append("--" + boundry + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + sname + "\"\r\nContent-Type: " + mimeType + "\r\n\r\n");

                byte[] header = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                byte[] footer = System.Text.Encoding.UTF8.GetBytes("\r\n--" + boundry + "--\r\n");

                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;

                request.Method = "POST";
                request.UserAgent = "XTP-BILI";
                request.Accept = "text/html";
                request.CookieContainer = theCookieContainer;
                request.ContentType = "multipart/form-data; boundary=" + boundry;
                request.AllowAutoRedirect = false;

                request.ContentLength = header.Length + data.Length + footer.Length;

                // 填充POST数据
                using (System.IO.Stream sw = request.GetRequestStream())
                {
                    sw.Write(header, 0, header.Length);
                    sw.Write(data, 0, data.Length);
                    sw.Write(footer, 0, footer.Length);
                    sw.Close();
                }

                // 获取响应
                using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse)
                {
                    if (resp != null && resp.Cookies != null)
                    {
                        theCookieContainer.Add(resp.Cookies);
                    }
                    Stream stream = resp.GetResponseStream();
                    using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        retmsg = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any failure after the length check, including a missing file, is swallowed and
            // returns an empty string. This method neither sends the extra headers nor updates
            // LastLog.
            return retmsg;
        }

        /// <summary>
        /// Posts the same form to the verification address twice, then fetches the version file.
        /// Returns true when that text is longer than 5 characters, and because HttpGet returns an
        /// empty string on failure, a failed fetch gives false.
        /// </summary>
        public static bool AuthSMS()
        {
            // 先对短信服务账号进行认证
            HttpPost("http://sms.example/verify-vhostname", "response=demo_user&password=YOUR_PASSWORD", "");
            HttpPost("http://sms.example/verify-vhostname", "response=demo_user&password=YOUR_PASSWORD", "");

            // 检查短信服务器的版本
            string sver = HttpGet("http://sms.example/sms/files/version.json");
            return sver.Length > 5;
        }
    }
}
