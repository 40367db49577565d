/*
 * Prints XML text documents on a page layout loaded from an XML config. The config gives page
 * size, page count, named positioned items and fixed texts. InitPrinter picks the printer, hooks
 * the PrintDocument events and loads the layout. PrintText stores the text and an optional socket,
 * then starts one print job per configured page. Each PrintPage event parses the stored text and
 * draws its fields and the fixed texts. EndPrint counts the jobs down and sends a finish marker
 * after the last one. All state is static, so there is one layout and one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Printing;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ZALVARO
{
    public class VPrintHelper
    {
        /// <summary>
        /// One positioned element from the config. The initial values apply when an attribute is
        /// absent.
        /// </summary>
        private class DispItem
        {
            /// <summary>
            /// "text", "bar-code" or "qr-code". Other values draw nothing.
            /// </summary>
            public string type;
            public string name;
            public RectangleF bound;
            public float fontSize = 12.0f;
            public string textalign = "L";
            public float scale = 1.0f;
            public int level = 1;
        };

        private class PageDisp
        {
            public int pageWidth;
            public int pageHeight;
            public int pageCount;
            public List<DispItem> lstItem = new List<DispItem>();
        };

        /// <summary>
        /// Name-to-text pairs drawn on every page after the document's fields. LoadConfig does not
        /// clear it, so entries survive a reload, and a repeated name overwrites the earlier entry.
        /// </summary>
        private static Dictionary<string, string> mFixItem = new Dictionary<string, string>();

        private static PageDisp mPage = new PageDisp();

        /// <summary>
        /// Text of the current request, parsed again for each page.
        /// </summary>
        private static string mCurrText;

        private static Socket mConn;
        private static int mPagesLeft;

        /// <summary>
        /// Parses "x,y,w,h". For example, "10,20,100,30" gives a 100 by 30 box at (10,20). Fewer
        /// than four parts throws inside the try, so it returns false and keeps the values parsed
        /// so far. An unparseable number becomes 0 but still returns true.
        /// </summary>
        private static bool TryParseRectangle(string text, out RectangleF rc)
        {
            float x, y, w, h;
            x = y = w = h = 0;
            bool bOk = true;
            string[] vp = text.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                float.TryParse(vp[0], out x);
                float.TryParse(vp[1], out y);
                float.TryParse(vp[2], out w);
                float.TryParse(vp[3], out h);
            }
            catch (Exception)
            {
                bOk = false;
            }
            rc = new RectangleF(x,y,w,h);
            return bOk;
        }

        public static void LoadConfig(string filename)
        {
            // Clearing the list makes a reload replace the layout instead of adding to it.
            mPage.lstItem.Clear();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(filename);
            // The config must have /config/page with width, height and count attributes. A missing
            // one throws here.
            XmlNode page = doc.SelectSingleNode("/config/page");
            int.TryParse(page.Attributes["width"].Value, out mPage.pageWidth);
            int.TryParse(page.Attributes["height"].Value, out mPage.pageHeight);
            int.TryParse(page.Attributes["count"].Value, out mPage.pageCount);

            // Each element child becomes one item. Attribute names are matched case-sensitively,
            // and unknown attributes are ignored.
            foreach (XmlNode node in page.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    DispItem itm = new DispItem();
                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (attr.Name.Equals("name"))
                        {
                            itm.name = attr.Value;
                        }
                        else if (attr.Name.Equals("type"))
                        {
                            itm.type = attr.Value;
                        }
                        else if (attr.Name.Equals("bound"))
                        {
                            TryParseRectangle(attr.Value, out itm.bound);
                        }
                        else if (attr.Name.Equals("fontsize"))
                        {
                            float.TryParse(attr.Value, out itm.fontSize);
                        }
                        else if (attr.Name.Equals("textalign"))
                        {
                            itm.textalign = attr.Value;
                        }
                        else if (attr.Name.Equals("scale"))
                        {
                            float.TryParse(attr.Value, out itm.scale);
                        }
                        else if (attr.Name.Equals("level"))
                        {
                            int.TryParse(attr.Value, out itm.level);
                        }
                    }
                    mPage.lstItem.Add(itm);
                }
            }
            {
                XmlNode fix = doc.SelectSingleNode("/config/fix");
                if (fix != null)
                {
                    foreach(XmlNode item in fix.ChildNodes)
                    {
                        if (item.NodeType == XmlNodeType.Element)
                        {
                            // Each fixed element needs both name and text attributes.
                            string name = item.Attributes["name"].Value;
                            string text = item.Attributes["text"].Value;
                            mFixItem[name] = text;
                        }
                    }
                }

            }
        }

        private static void printItem(string name, string text, Graphics g)
        {
            // Every item with a matching name is drawn, case-insensitively, so one field can
            // appear in several places.
            foreach (DispItem itm in mPage.lstItem)
            {
                if (itm.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (itm.type.Equals("text"))
                    {
                        StringFormat format = new StringFormat();
                        Font drawFont = new Font("宋体", itm.fontSize, FontStyle.Regular);
                        if (itm.textalign.Equals("L"))
                        {
                            // "L" uses the default layout, top-left in the box. Any textalign
                            // other than L, M or LM draws no text.
                            g.DrawString(text, drawFont, System.Drawing.Brushes.Black, itm.bound);
                        }
                        else if (itm.textalign.Equals("M"))
                        {
                            format.Alignment = StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;
                            g.DrawString(text, drawFont, System.Drawing.Brushes.Black, itm.bound, format);
                        }
                        else if (itm.textalign.Equals("LM"))
                        {
                            format.Alignment = StringAlignment.Near;
                            format.LineAlignment = StringAlignment.Center;
                            // An '&' starts a new line, so "A&B" prints as two lines.
                            string text1 = text.Replace("&", "\r\n");
                            g.DrawString(text1, drawFont, System.Drawing.Brushes.Black, itm.bound, format);
                        }
                        drawFont.Dispose();
                        format.Dispose();
                    }
                    else if (itm.type.Equals("bar-code"))
                    {
                        VZintHelper.drawBarcode(itm.bound, itm.scale, text, g);
                    }
                    else if (itm.type.Equals("qr-code"))
                    {
                        VZintHelper.drawQrcode(itm.bound, itm.scale, itm.level, text, g);
                    }
                }
            }
        }

        public static void Print(XmlDocument doc, Graphics g)
        {
            // Whites out the configured page area before drawing.
            g.FillRectangle(Brushes.White, new Rectangle(0, 0, mPage.pageWidth, mPage.pageHeight));
            // Each child of the root "page" element names an item, and its "text" attribute
            // supplies the text. For example, <page><code text="123"/></page> draws 123 at the
            // item named "code".
            XmlNodeList fldlst = doc.SelectSingleNode("page").ChildNodes;
            foreach (XmlNode fld in fldlst)
            {
                printItem(fld.Name, fld.Attributes["text"].Value, g);
            }
            foreach (KeyValuePair<string, string> itm in mFixItem)
            {
                printItem(itm.Key, itm.Value, g);
            }
        }

        public static int PageCount
        {
            get
            {
                return mPage.pageCount;
            }
        }

        /// <summary>
        /// Each call adds another set of event handlers, so a second call would run each handler
        /// twice per event.
        /// </summary>
        public static void InitPrinter()
        {
            VIniFile ini = VIniFile.getInstance();
            string power_printer = ini.GetSetting("print", "printer", "导出为WPS PDF");
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                // The configured printer applies only if it is installed. Otherwise docPrint keeps
                // its default printer.
                if (printer.Equals(power_printer))
                {
                    docPrint.PrinterSettings.PrinterName = power_printer;
                }
            }
            docPrint.PrintPage += new PrintPageEventHandler(docPrint_PrintPage);
            docPrint.EndPrint += new PrintEventHandler(docPrint_EndPrint);
            docPrint.BeginPrint+=new PrintEventHandler(docPrint_BeginPrint);
            VLog.AddLog("SETPRINTER" + docPrint.PrinterSettings.ToString());
            VLog.AddLog("SETPAGE" + docPrint.PrinterSettings.DefaultPageSettings.ToString());
            VPrintHelper.LoadConfig(VPath.GetAppPath() + "\\peach.xml");
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a malformed text gives an undrawn page while the
        /// job still ends normally. HasMorePages is left false, so each job prints one page.
        /// </summary>
        static private void docPrint_PrintPage(object sender, PrintPageEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(mCurrText);
                VPrintHelper.Print(doc, e.Graphics);
            }
            catch (Exception ex1)
            {
                VLog.AddLog("docPrint_PrintPage error:[" + ex1.Message + "]");
            }
        }

        static private void docPrint_EndPrint(object sender, PrintEventArgs e)
        {
            // Each page is its own print job; only the last one ends the request.
            if (--mPagesLeft > 0) return;
            m_isPrinting = false;
            VLog.AddLog("打印完成!");
            if (mConn != null)
            {
                // The socket belongs to the caller and is not closed here.
                mConn.Send(Encoding.Default.GetBytes("[finish]"));
            }
        }

        static private void docPrint_BeginPrint(object sender, PrintEventArgs e)
        {
            VLog.AddLog("打印开始!");
        }


        /// <summary>
        /// One PrintDocument serves every request, which is why the request state above is kept in
        /// statics.
        /// </summary>
        private static PrintDocument docPrint = new PrintDocument();

        /// <summary>
        /// The state is set before printing because the event handlers read it. For PageCount = 3,
        /// three identical one-page jobs run, and "[finish]" is sent after the third EndPrint.
        /// </summary>
        public static void PrintText(string text, Socket conn)
        {
            mCurrText = text;
            mConn = conn;
            m_isPrinting = true;
            VLog.AddLog("print:[" + mCurrText + "]");
            mPagesLeft = PageCount;
            try
            {
                for (int i = PageCount; i > 0; i--)
                {
                    docPrint.Print();
                }
            }
            catch (Exception ex)
            {
                VLog.AddLog("PrintText:[" + ex.Message + "]");
                // Clears the flag so IsPrinting reports idle. No finish marker is sent from here.
                m_isPrinting = false;
            }
        }

        private static bool m_isPrinting = false;
        /// <summary>
        /// Without a socket, completion is only logged.
        /// </summary>
        public static void PrintText(string text)
        {
            PrintText(text, null);
        }

        /// <summary>
        /// Sets the name directly, with no check against the installed printers.
        /// </summary>
        public static void SetPrinterName(string printer)
        {
            docPrint.PrinterSettings.PrinterName = printer;
        }

        public static bool IsPrinting
        {
            // True from PrintText until the last EndPrint or a caught failure.
            get { return m_isPrinting; }
        }
    }
}
