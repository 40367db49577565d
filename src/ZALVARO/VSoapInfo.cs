/*
 * Holds the settings for one SOAP call, which can be filled from an ini section. DoPost wraps a
 * string parameter in a SOAP envelope, posts it over HTTP and returns the raw response text, or an
 * "[exception]" message on failure.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Xml;

namespace ZALVARO
{
    /// <summary>
    /// 接口服务信息
    /// </summary>
    public class VSoapInfo
    {
        public string PREFIX = "soap";     // <soap:Envelope>
        public string URL = "";            // URL
        public string SOAP_NSURL = "http://schemas.xmlsoap.org/soap/envelope/"; // <soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
        public string SoapAction = "";     // http soap属性
        public string API = "";            // api 属性
        public string PARAM_TAG = "xmlParam";   // api 参数标签
        public string API_NSURL = "http://tempuri.org/";   // api 默认名字空间

        /// <summary>
        /// 从ini文件进行加载
        /// </summary>
        public void Load(VIniFile ini, string section)
        {
            // Every field is overwritten with whatever GetSetting returns for its key, so the
            // defaults above only hold when Load is not called.
            PREFIX = ini.GetSetting(section, "prefix");
            URL = ini.GetSetting(section, "url");
            SOAP_NSURL = ini.GetSetting(section, "soap.nsurl");
            SoapAction = ini.GetSetting(section, "soap.action");
            API = ini.GetSetting(section, "api");
            API_NSURL = ini.GetSetting(section, "api.nsurl");
            PARAM_TAG = ini.GetSetting(section, "api.param");
        }

        /// <summary>
        /// 发送xml
        /// </summary>
        public string DoPost(string xmlParam)
        {
            // The XML is built outside the try, so an exception here reaches the caller instead of
            // becoming an "[exception]" string.
            XmlDocument xmldoc = new XmlDocument();
            XmlNode xmlenv = xmldoc.CreateElement(PREFIX, "Envelope", SOAP_NSURL);
            xmldoc.AppendChild(xmlenv);

            XmlNode xmlbody = xmldoc.CreateElement(PREFIX, "Body", SOAP_NSURL);
            xmlenv.AppendChild(xmlbody);

            // The API element carries API_NSURL as its namespace and the parameter element shares
            // it, giving the nesting Envelope > Body > API > PARAM_TAG.
            XmlNode xmlapi = xmldoc.CreateElement(API, API_NSURL);
            xmlbody.AppendChild(xmlapi);

            XmlNode xmlparam = xmldoc.CreateElement(PARAM_TAG, API_NSURL);
            // InnerText escapes markup, so an XML string is sent as text, not as child elements.
            // For example, "<a/>" goes out as "&lt;a/&gt;".
            xmlparam.InnerText = xmlParam;
            xmlapi.AppendChild(xmlparam);

            string sdata = xmldoc.InnerXml;
            // ContentLength below uses the UTF-8 byte count, which exceeds the character count for
            // non-ASCII text.
            byte[] data = Encoding.UTF8.GetBytes(sdata);

            string resmsg = "";
            try
            {
                // 创建请求
                HttpWebRequest request = WebRequest.Create(URL) as HttpWebRequest;

                request.Method = "POST";
                request.UserAgent = "xtp-bili";
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers.Add("SOAPAction", SoapAction);
                request.ContentLength = data.Length;
                // Timeout is in milliseconds, so 20000 gives 20 seconds each for getting the
                // request stream and the response.
                request.Timeout = 20000;

                // 填充POST数据
                using (Stream sw = request.GetRequestStream())
                {
                    sw.Write(data, 0, data.Length);
                    sw.Close();
                }

                // 获取响应
                using (Stream stream = request.GetResponse().GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        resmsg = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // GetResponse throws WebException for HTTP error statuses, so a fault sent with an
                // error status ends up here and its body is not returned.
                resmsg = "[exception]" + e.Message;
                VLog.AddLog(e.Message);
            }
            return resmsg;
        }
    }
}
