/*
 * These are Win32 interop helpers and services for a WinForms application. VWin32Api declares
 * window messages and GDI/User32 calls, builds rounded-rectangle paths and swaps byte order.
 * VUiUpdater queues control actions from any thread and posts a custom message to a main window,
 * and a message filter then runs the queued actions on the UI thread. VSampleApi appends timed
 * sample records to one binary file per day under samples, and reads them back either as CSV or as
 * one channel's list. VIOMonitor loads coil addresses from XML into a grid, reads their states in
 * blocks and, through VUiUpdater, colours the rows whose coil is on. VPropertyManager and
 * VCustomPropertyDescriptor show the entries of a JSON element as property-grid properties and
 * write edits back into it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;

namespace ZALVARO
{
    public class VWin32Api
    {

        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HTCAPTION after ReleaseCapture is the usual Win32 way to
        /// let a window be dragged from any point, as if by its caption.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 2;
        /// <summary>
        /// The MK_ values are key-state bit flags carried in the low word of a WM_MOUSEWHEEL
        /// wParam, and they can be combined with a bitwise OR.
        /// </summary>
        public const int WM_MOUSEWHEEL = 0x20A; 
        public const int MK_LBUTTON = 0x0001; 
        public const int MK_RBUTTON = 0x0002; 
        public const int MK_SHIFT = 0x0004; 
        public const int MK_CONTROL = 0x0008; 
        public const int MK_MBUTTON = 0x0010;
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_MOVE = 0xF010;

        /// <summary>
        /// These three lie at or above 0x400, the WM_USER range reserved for messages an
        /// application defines for itself. VUiUpdater posts and filters WM_ASYNC_ACTION.
        /// </summary>
        public const int WM_UPDATEUI = 0x0500;
        public const int WM_EXIT_THREAD = 0x04ff;
        public const int WM_ASYNC_ACTION = 0x04fe;
        
        /// <summary>
        /// SetROP2 sets the raster mix mode that later line drawing uses on the same device
        /// context. MoveToEx sets the start point and LineTo draws from it to the given point.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SetROP2(IntPtr hDC,int rop2);
        [DllImport("gdi32.dll")]
        public static extern int MoveToEx(IntPtr hDC,int x,int y,IntPtr lp);
        [DllImport("gdi32.dll")]
        public static extern int LineTo(IntPtr hDC, int x, int y);
        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd,int Msg,int wParam,int lParam);
        [DllImport("User32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// hWnd is declared as int, so callers cast a window handle down to 32 bits, as VUiUpdater
        /// does.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "PostMessage",SetLastError=true)]
        public static extern bool PostMessage(int hWnd, int msg, int wParam, int lParam);


        public static GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int cornerRadius)
        {
            // Rounds all four corners with the same radius.
            return CreateRoundedRectanglePath(rect, cornerRadius, RoundRectFlag.roundRectALL);

        }
        /// <summary>
        /// The corners are visited clockwise from the top-left. Each corner whose flag bit is set
        /// gets a quarter arc inside a square of side 2*cornerRadius. Any other corner gets a
        /// zero-length line at the exact corner point, so the path still runs through that point.
        /// GDI+ angles go clockwise from the positive x axis, so the arcs cover 180-270 at
        /// top-left, 270-360 at top-right, 0-90 at bottom-right and 90-180 at bottom-left. For rect
        /// (0,0,100,50) with radius 10, the top-right arc box starts at x 80 and the bottom-right
        /// box at (80,30).
        /// </summary>
        public static GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int cornerRadius, RoundRectFlag flag)
        {
            GraphicsPath roundedRect = new GraphicsPath();
            if ((flag & RoundRectFlag.roundRectLT) == RoundRectFlag.roundRectLT)
            {
                // Within one figure, GraphicsPath joins each new arc or line to the previous end
                // point with a straight segment, and these segments form the straight edges.
                roundedRect.AddArc(rect.X, rect.Y, cornerRadius * 2, cornerRadius * 2, 180, 90);
            }
            else {
                roundedRect.AddLine(rect.X,rect.Y,rect.X, rect.Y);
            }
            if ((flag & RoundRectFlag.roundRectRT) == RoundRectFlag.roundRectRT)
            {
                roundedRect.AddArc(rect.X + rect.Width - cornerRadius * 2, rect.Y, cornerRadius * 2, cornerRadius * 2, 270, 90);
            }
            else
            {
                roundedRect.AddLine(rect.X+rect.Width, rect.Y, rect.X + rect.Width, rect.Y);
            }

            if ((flag & RoundRectFlag.roundRectRB) == RoundRectFlag.roundRectRB)
            {
                roundedRect.AddArc(rect.X + rect.Width - cornerRadius * 2, rect.Y + rect.Height - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 0, 90);
            }
            else
            {
                roundedRect.AddLine(rect.X + rect.Width, rect.Y + rect.Height, rect.X + rect.Width, rect.Y + rect.Height);
            }

            if ((flag & RoundRectFlag.roundRectLB) == RoundRectFlag.roundRectLB)
            {
                // rect.Bottom is the same value as rect.Y + rect.Height used for the other bottom
                // corner.
                roundedRect.AddArc(rect.X, rect.Bottom - cornerRadius * 2, cornerRadius * 2, cornerRadius * 2, 90, 90);
            }
            else
            {
                roundedRect.AddLine(rect.X, rect.Y+rect.Height, rect.X, rect.Y + rect.Height);
            }
            // CloseFigure draws the last edge from the bottom-left corner back up to the start at
            // the top-left.
            roundedRect.CloseFigure();
            return roundedRect;
        }


        /// <summary>
        /// Swaps the two bytes of a 16-bit value. For 0x1234 the sum is 0x12 + 0x123400 = 0x123412,
        /// and the ushort cast drops the upper bits, leaving 0x3412.
        /// </summary>
        public static ushort SWAP(ushort a)
        {
            return (ushort)((a >> 8) + (a << 8));
        }
        /// <summary>
        /// Reverses the four bytes, so 0x11223344 becomes 0x44332211. Each shifted term fills a
        /// different byte, so adding them acts like a bitwise OR, and a &lt;&lt; 24 drops the upper
        /// bits because unchecked uint arithmetic wraps.
        /// </summary>
        public static uint SWAP(uint a)
        {
            return (a >> 24) + ((a & 0xff0000) >> 8) + ((a & 0xff00) << 8) + (a << 24);
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF "
        /// with a trailing space. The buffer is sized at three characters per byte.
        /// </summary>
        public static string GetHexString(byte[] bb){
            StringBuilder bld = new StringBuilder(bb.Length * 3);
            foreach (byte b in bb) {
                bld.AppendFormat("{0:X02} ",b);
            }
            return bld.ToString();
        }

    }
    /// <summary>
    /// UI线程安全控制
    /// </summary>
    public class VUiUpdater
    {
        // record who is the ui thread & current ui handle;
        static Stack<IntPtr> m_stackWnd = new Stack<IntPtr>();
        /// <summary>
        /// m_hWnd is the window that receives the posted action messages. m_stackWnd keeps the
        /// handle it replaced, so each UninitUpdater restores the handle that was in use before the
        /// matching InitUpdater.
        /// </summary>
        static IntPtr m_hWnd = IntPtr.Zero;

        /// <summary>
        /// The filter runs in the message loop of the thread that called
        /// Application.AddMessageFilter, so CallAction runs on that thread. Returning true keeps
        /// the message from being dispatched to the window.
        /// </summary>
        class MessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == VWin32Api.WM_ASYNC_ACTION)
                {
                    CallAction();
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// One queued call, holding the delegate, the control it acts on and the optional argument
        /// array.
        /// </summary>
        class ActionInfo {
            public ControlAction m_action;
            public Control m_control;
            public object[] m_args;
            public ActionInfo(ControlAction action,Control control,object[] args) {
                m_action = action;
                m_control = control; 
                m_args = args;
            }
        }
        /// <summary>
        /// Posting threads and the UI thread share this list, and every access to it goes through a
        /// lock on the list itself.
        /// </summary>
        static List<ActionInfo> m_lstAction = new List<ActionInfo>();

        
        /// <summary>
        /// 在主窗口初始化的地方调用一次
        /// </summary>
        /// <param name="hWnd"></param>
        public static void InitUpdater(IntPtr hWnd) {
            // The old handle is saved before being replaced. Init and Uninit must be called in
            // pairs, because Pop on an empty stack throws.
            m_stackWnd.Push(m_hWnd);
            Application.AddMessageFilter(new MessageFilter());
            m_hWnd = hWnd;
        }
        /// <summary>
        /// 在应用结束的地方需要调用一次
        /// </summary>
        public static void UninitUpdater() {
            m_hWnd = m_stackWnd.Pop();
        }
        /// <summary>
        /// 线程安全操作窗口
        /// </summary>
        /// <param name="control">操作的控件</param>
        /// <param name="action">操作接口</param>
        public static void AsyncAction(Control control, ControlAction action)
        {
            // args is null here, so the action receives a null array.
            AsyncAction(control, null, action);
        }

        /// <summary>
        /// 线程安全的操作窗口
        /// </summary>
        /// <param name="control">控制的控件</param>
        /// <param name="args">参数</param>
        /// <param name="action">操作接口</param>
        public static void AsyncAction(Control control,object[] args, ControlAction action) {
            // The posted message carries no data and only wakes the UI thread, which then runs the
            // whole queue. A single message can therefore run several queued actions, and later
            // messages may find the queue empty.
            lock (m_lstAction)
            {
                m_lstAction.Add(new ActionInfo(action, control,args));
            }
            VWin32Api.PostMessage((int)m_hWnd, VWin32Api.WM_ASYNC_ACTION, 0, 0);
        }


        // call this action in ui thread;
        private static void CallAction() {
            // Actions run in the order they were queued while the lock is held, so a thread
            // calling AsyncAction waits until the current batch has finished.
            lock(m_lstAction){
                foreach (ActionInfo ai in m_lstAction) {
                    ai.m_action(ai.m_control,ai.m_args);
                }
                m_lstAction.Clear();
            }
        }
    }
    public static class VSampleApi
    {
        /// <summary>
        /// The writer stays open across calls for the day held in mCurDate. A call with a different
        /// date closes that file and opens the next day's file.
        /// </summary>
        static FileStream mFileStream = null;
        static BinaryWriter mWriter = null;
        static DateTime mCurDate = DateTime.FromFileTimeUtc(0);
        static string mFilename = "";

        /// <summary>
        /// Writes one record per call to that day's file. The file starts with a 32-byte header: an
        /// Int32 channel count, an Int64 day as a UTC file time and 20 zero bytes. Records follow,
        /// each an Int32 second of the day and then count Int16 values, and an Int32 zero marks the
        /// end. With count 4, each record takes 4 + 8 = 12 bytes and the first one starts at offset
        /// 32.
        /// </summary>
        public static void Write(DateTime dt, short[] arr,int count) {
            bool needCreate = false;
            if(mWriter == null || dt.Date != mCurDate.Date){
                // close the old file;
                if (mWriter != null){
                    // The zero after the last record is the end marker that the readers look for.
                    mWriter.Write((int)0);
                    mWriter.Flush();
                    mWriter.Close();
                    mWriter = null;
                    mFileStream = null;
                }
                needCreate = false;
                string filename;
                mCurDate = dt.Date;
                filename = VPath.GetAppPath() + string.Format("\\samples\\{0:d4}-{1:d2}-{2:d2}.bin", dt.Year,dt.Month,dt.Day);
                if (File.Exists(filename))
                {
                    mFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryReader reader = new BinaryReader(mFileStream);
                    // An existing file is reused only when its stored channel count equals count.
                    // Otherwise it is deleted and created again, and its old records are lost.
                    Int32 val = reader.ReadInt32();
                    if (val == count)
                    {
                        // Skips the header, then moves from record to record by jumping over
                        // count*2 bytes of values after each 4-byte second, until it reads the
                        // zero second that marks the end.
                        mFileStream.Seek(32, SeekOrigin.Begin);
                        val = reader.ReadInt32();
                        while (val != 0)
                        {
                            mFileStream.Seek(count * 2, SeekOrigin.Current);
                            val = reader.ReadInt32();
                        }
                        // Steps back over the zero just read, so the next record overwrites the
                        // end marker.
                        mFileStream.Seek(-4,SeekOrigin.Current);
                        Int64 offset = mFileStream.Position;
                        reader.Close();
                        // Closing the reader also closed the read stream. A write stream is opened
                        // again and placed at the saved offset so that appending continues from
                        // there.
                        mFileStream = new FileStream(filename,FileMode.Open,FileAccess.Write,FileShare.Read);
                        mFileStream.Seek(offset, SeekOrigin.Begin);
                        mWriter = new BinaryWriter(mFileStream);
                    }
                    else {
                        reader.Close();
                        File.Delete(filename);
                        needCreate = true;
                    }
                }
                else
                {
                    needCreate = true;
                }
                if (needCreate) {
                    mFilename = filename;
                    mFileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                    // Extending the file to 1 MiB fills it with zeros, so any record slot not yet
                    // written reads as second 0, which is the end marker, even before Close writes
                    // one.
                    mFileStream.SetLength(1024 * 1024);
                    mWriter = new BinaryWriter(mFileStream);
                    mWriter.Seek(0, SeekOrigin.Begin);
                    mWriter.Write(count);
                    mWriter.Write((Int64)dt.Date.ToFileTimeUtc());
                    // 4 + 8 + 20 bytes make the 32-byte header that every reader skips.
                    mWriter.Write(new byte[20]);
                    mWriter.Flush();
                }
            }
            Int32 sec = (int)dt.TimeOfDay.TotalSeconds;
            // A second value of 0 would read as the end marker, so a sample at exactly 00:00:00 is
            // not stored.
            if (sec == 0) return;
            mWriter.Write(sec);
            for (int i = 0; i < count; i++)
            {
                mWriter.Write(arr[i]);
            }
            mWriter.Flush();
        }

        /// <summary>
        /// Turns each record into one CSV line, passing its second and values to
        /// VCsvHelper.AppendCsv. The file is opened with FileShare.None, so opening fails, and
        /// false is returned, while another stream such as the day's writer has it open. An
        /// unreadable file also gives false.
        /// </summary>
        public static bool ToCSV(string sourFile, string destFile) {
            if (!File.Exists(sourFile)) return false;
            FileStream fs = null;
            try
            {
                StringBuilder bld = new StringBuilder(2 * 1024 * 1024);
                fs = new FileStream(sourFile, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader reader = new BinaryReader(fs);
                Int32 count = reader.ReadInt32();
                fs.Seek(32, SeekOrigin.Begin);
                Int32 val = reader.ReadInt32();
                while (val != 0)
                {
                    short[] arr = new short[count];
                    for (int i = 0; i < count; i++)
                    {
                        arr[i] = reader.ReadInt16();
                    }
                    // Each record's line holds its second of the day followed by its count values,
                    // as VCsvHelper.AppendCsv formats them.
                    VCsvHelper.AppendCsv(bld,val, arr);
                    bld.AppendLine();
                    val = reader.ReadInt32();
                }
                reader.Close();
                File.WriteAllText(destFile, bld.ToString());
                return true;
            }
            catch (Exception ex) {
                if (fs != null) fs.Close();
                return false;
            }
        }

        /// <summary>
        /// Returns one channel's series, holding each record's second and the value at index
        /// offset. FileShare.ReadWrite lets this run while Write still has the file open. With
        /// count 4 and offset 2, the code reads the second, skips 4 bytes, reads 2 bytes, then
        /// skips 2 bytes and lands on the next record.
        /// </summary>
        public static List<WDSample> Query(DateTime dt,int offset) {
            string filename = VPath.GetAppPath() + string.Format("\\samples\\{0:d4}-{1:d2}-{2:d2}.bin", dt.Year, dt.Month, dt.Day);
            List<WDSample> lst = new List<WDSample>();
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fileStream == null) return null;
                BinaryReader reader = new BinaryReader(fileStream);
                int count = reader.ReadInt32();
                // An offset past the channel count returns an empty list. A missing or unreadable
                // file also ends with an empty list through the catch block.
                if (offset >= count)
                {
                    reader.Close();
                    return lst;
                }
                fileStream.Seek(32, SeekOrigin.Begin);
                WDSample smp;
                while (true)
                {
                    smp = new WDSample();
                    smp.secondes = reader.ReadInt32();
                    if (smp.secondes == 0) break;
                    fileStream.Seek(2 * offset, SeekOrigin.Current);
                    smp.val = reader.ReadInt16();
                    fileStream.Seek(2 * (count - offset - 1), SeekOrigin.Current);
                    lst.Add(smp);
                }
                reader.Close();
                return lst;
            }
            catch (Exception ex)
            {
                if (fileStream != null) fileStream.Close();
                return lst;
            }
        }
        /// <summary>
        /// Writes the end marker and closes the writer. mCurDate is left as it is, so the next
        /// Write for the same day opens the file again and seeks back to the marker.
        /// </summary>
        public static void Close()
        {
            if (mWriter != null)
            {
                mWriter.Write((int)0);
                mWriter.Flush();
                mWriter.Close();
                mWriter = null;
            }
        }

    }
    public class VIOMonitor {
        /// <summary>
        /// One configured coil: the address from VHmiApi.ParsePlcAddress, its grid row, its label
        /// and the text shown in the grid.
        /// </summary>
        class IOItem {
            public int addr = 0;
            public int rowIndex = 0;
            public string content = "";
            public string strAddr = "";
            public bool isCoil = true;  // 软元件类型是否为线圈,如果是的话，可以用多个线圈批次操作函数
        }

        List<IOItem> mItems = new List<IOItem>();
        DataGridView m_dgv = null;
        int mMinAddr = int.MaxValue;
        int mMaxAddr = int.MinValue;
        /// <summary>
        /// Each items/item node becomes one grid row, in file order, and rowIndex records that row.
        /// The addr values must all start with the same character and parse as coils, or an
        /// exception is thrown partway through loading. An alias replaces the address text shown in
        /// the grid, but whichever of addr and alias comes later in the node sets that text. The
        /// parsed address always comes from addr.
        /// </summary>
        public void Load(string xmlpath,DataGridView dgv) {
            mMinAddr = int.MaxValue;
            mMaxAddr = int.MinValue;
            m_dgv = dgv;
            if (dgv is MyDataGridView)
                ((MyDataGridView)dgv).CleanRow();
            else
                dgv.Rows.Clear();

            mItems.Clear();
            XmlDocument xml = new XmlDocument();
            xml.Load(xmlpath);

            char app = ' ';
            int row = 0;

            foreach (XmlNode node in xml.SelectNodes("items/item"))
            {

                IOItem ii = new IOItem();
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attr.Name.Equals("addr"))
                    {
                        if (app == ' ')
                        {
                            app = attr.Value[0];
                        }
                        if (app != attr.Value[0])
                        {
                            throw new Exception("Software Unites are not same!");
                        }
                        VHmiApi.ParsePlcAddress(attr.Value, out ii.addr, out ii.isCoil);
                        if (!ii.isCoil) {
                            throw new Exception("Software Unites mast be coil!");
                        }
                        ii.strAddr = attr.Value;
                    }
                    else if (attr.Name.Equals("content"))
                    {
                        ii.content = attr.Value;
                    }
                    else if (attr.Name.Equals("alias"))
                    {
                        ii.strAddr = attr.Value;
                    }
                }
                // The smallest and largest addresses set the range that GetIOList reads. An item
                // with no addr attribute keeps address 0, which lowers mMinAddr to 0.
                if (ii.addr < mMinAddr) {
                    mMinAddr = ii.addr;
                }
                if (ii.addr > mMaxAddr) {
                    mMaxAddr = ii.addr;
                }
                ii.rowIndex = row++;
                mItems.Add(ii);
                if (dgv is MyDataGridView)
                    ((MyDataGridView)dgv).AddRow(ii.strAddr, ii.content);
                else
                    dgv.Rows.Add(ii.strAddr, ii.content);
            }
            if (dgv is MyDataGridView)
                ((MyDataGridView)dgv).RefreshData();

        }

        /// <summary>
        /// Reads coils in blocks of up to 2000 from mMinAddr through mMaxAddr, and returns the
        /// items whose coil reads as on. The row index only ever moves forward through mItems, so
        /// items must be listed in rising address order for each one to be matched to its own
        /// block.
        /// </summary>
        List<IOItem> GetIOList(VPlcXinje mb) {
            List<IOItem> list = new List<IOItem>(mItems.Count);
            try
            {
                int row = 0;
                int tmp;
                int addr = mMinAddr;
                int sz = 2000;
                while (addr <= mMaxAddr) {
                    if(addr + 2000 > mMaxAddr)
                        sz = mMaxAddr - addr + 1;
                    else
                        sz = 2000;
                    // Blocks are cut short so they end at 20543 or 24639, and they restart at
                    // 20736 or 24832, so addresses between those points are not read. For example,
                    // addr 20000 with sz 2000 is cut to sz 544, ending at 20543. The next block
                    // starts at 20544, so sz drops by 192 to 1808 and addr jumps to 20736.
                    if (addr <= 20543 && addr + sz > 20543)
                        sz = 20543 - addr + 1;
                    else if (addr < 20736 && addr + sz > 20736) {
                        sz -= (20736 - addr);
                        addr = 20736;
                    }
                    else if (addr <= 24639 && addr + sz > 24639)
                        sz = 24639 - addr + 1;
                    else if (addr < 24832 && addr + sz > 24832) {
                        sz -= (24832 - addr);
                        addr = 24832;
                    }
                    // Finds the first item at or beyond the end of the block. The items from row
                    // up to tmp - 1 fall inside this block.
                    for (tmp = row; tmp < mItems.Count; tmp++)
                    {
                        if (mItems[tmp].addr >= addr + sz)
                            break;
                    }
                    // A block with no configured items is not read at all.
                    if (tmp != row)
                    {
                        bool[] arr = mb.ReadMultiCoil("M" + addr, sz);
                        if (arr != null)
                        {
                            for (; row < tmp; row++)
                            {
                                IOItem ii = mItems[row];
                                // The item's address minus the block start gives its position in
                                // the returned array.
                                int index = ii.addr - addr;
                                if (arr[index])
                                {
                                    list.Add(ii);
                                }
                            }
                        }
                        // When the read returns null, the items of that block are skipped and left
                        // out of the list.
                        row = tmp;

                    }
                    addr += sz;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the items found before it are still returned.
                VLog.AddError(ex.Message);
            }
            return list;
        }
        /// <summary>
        /// Items are compared by reference, so the lists match only when they hold the same IOItem
        /// objects in the same order. A null list never matches, so the first Update always
        /// repaints.
        /// </summary>
        private bool CompareList(List<IOItem> aa, List<IOItem> bb) {
            if (aa == null || bb == null) return false;
            if (aa.Count != bb.Count) return false;
            for (int i = 0; i < aa.Count; i++) {
                if (aa[i] != bb[i]) return false;
            }
            return true;
        }
        List<IOItem> mLastDGV = null;
        /// <summary>
        /// Returns true and schedules a repaint on the UI thread only when the set of lit coils has
        /// changed. The delegate captures arr, so it paints that snapshot even if a later Update
        /// replaces mLastDGV.
        /// </summary>
        public bool Update(VPlcXinje mb) {
            List<IOItem> arr = GetIOList(mb);
            if (CompareList(mLastDGV, arr)) {
                return false;
            }
            mLastDGV = arr;
            VUiUpdater.AsyncAction(m_dgv, delegate(Control dgvx,object[] args) {
                DataGridView dgv = (DataGridView)dgvx;
                // Every row is reset first, so coils that turned off lose their green colour
                // before the rows that are on are coloured again.
                foreach(DataGridViewRow row in dgv.Rows){
                    row.DefaultCellStyle.BackColor = dgv.DefaultCellStyle.BackColor;
                }
                foreach (IOItem item in arr) {
                    dgv.Rows[item.rowIndex].DefaultCellStyle.BackColor = Color.Green;
                }

            });
            return true;
        }
    }
    /// <summary>
    /// All members except GetProperties(Attribute[]) pass true as noCustomTypeDesc, so
    /// TypeDescriptor reads this class by reflection instead of calling back into this interface.
    /// </summary>
    public class VPropertyManager:ICustomTypeDescriptor
    {
        VJsonElement m_el;
        public VPropertyManager(VJsonElement el) {
            m_el = el;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Each pair in the element becomes one property. Its value must itself be an element
            // holding a Value entry, which VCustomPropertyDescriptor reads.
            List<VJsonPair> lst = m_el.ToListPair();
            
            // Create a new collection object PropertyDescriptorCollection
            PropertyDescriptor[] newProps = new PropertyDescriptor[lst.Count];
            for (int i = 0; i < lst.Count; i++) {
                VJsonPair kv = lst[i];
                newProps[i] = new VCustomPropertyDescriptor(ref kv,attributes);
            }
            return new PropertyDescriptorCollection(newProps);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// The descriptors ignore the component and keep the value themselves, so returning this is
        /// enough.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }

        // Class that defines the custom PropertyDescriptor.
    class VCustomPropertyDescriptor : PropertyDescriptor
    {
        string m_key;
        object m_val;
        VJsonElement m_el;
        /// <summary>
        /// The value is read once, here. When IsColor is true, Value is parsed as HTML colour text
        /// into a Color. Otherwise its raw object is used.
        /// </summary>
        public VCustomPropertyDescriptor(ref VJsonPair kv,Attribute[] attrs):base(kv.Key,attrs)
        {
            m_key = kv.Key;
            m_el = (VJsonElement)kv.Value;
            if (m_el["IsColor"].asBoolean())
            {
                m_val = System.Drawing.ColorTranslator.FromHtml(m_el["Value"].asString());
            }
            else
            {
                m_val = m_el["Value"].asObject();
            }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override Type ComponentType
        {
            get { return null; }
        }

        public override object GetValue(object component)
        {
            return m_val;
        }

        public override string Description
        {
            // Description, Category, DisplayName and IsReadOnly are read from the element on each
            // access. Their defaults are empty text, "defualt", the key and false.
            get { return  m_el.Read("Description",new VJsonElement("")).asString(); }
        }

        public override string Category
        {
            get { return m_el.Read("Category", new VJsonElement("defualt")).asString(); }
        }

        public override string DisplayName
        {
            get { return m_el.Read("DisplayName", new VJsonElement(m_key)).asString(); }
        }

        public override bool IsReadOnly
        {
            get { return m_el.Read("IsReadOnly", new VJsonElement(false)).asBoolean(); }
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object a)
        {

            // Specifies whether the value of the property can
            // persist. 
            return false;
        }

        /// <summary>
        /// The new value is stored both in m_val and in the element's Value entry. A Color is
        /// stored as ColorTranslator.ToHtml text, the same form that FromHtml reads in the
        /// constructor.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            m_val = value;
            if (value is Color) 
            {
                m_el.Add("Value", System.Drawing.ColorTranslator.ToHtml((Color)value));
            }
            else 
            {
                m_el.Add("Value", value);
            }

        }

        public override TypeConverter Converter
        {
            get { return null; }
        }

        public override Type PropertyType
        {
            // The property type follows the runtime type of the current value, and the grid picks
            // an editor from that type.
            get { return m_val.GetType();  }
        }
        public override object GetEditor(Type editorBaseType)
        {
            return base.GetEditor(editorBaseType);

        }

    }

}
