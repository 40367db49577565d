/*
 * Maps a named block of shared memory and a named event that serializes access to it, so separate
 * processes opening the same names see the same bytes. Init opens the mapping if it already exists
 * or creates it otherwise, maps a view of the whole block, then opens or creates the event. Read
 * and Write call Init each time, then hold the event while copying bytes one at a time between the
 * block and the caller's array.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZALVARO
{
    class VShareMem
    {
        const string MODBUS_SM_NAME = "bili.shm.modbus";
        const string MODBUS_SM_EVENT_NAME = "bili.shm.event.modbus";

        const uint FILE_MAP_ALL_ACCESS = 983071;
        /// <summary>
        /// Passing this as the file handle makes CreateFileMapping back the block with the paging
        /// file instead of a disk file.
        /// </summary>
        static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        const uint PAGE_READWRITE = 0x00000004;
        /// <summary>
        /// Used both to create and to map the block, so the view covers all of it.
        /// </summary>
        const uint MODBUS_SM_SIZE = 1048576;

        [DllImport("Kernel32.dll")]
        static extern IntPtr CreateFileMapping(IntPtr hFile, IntPtr lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        [DllImport("Kernel32.dll")]
        static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport("Kernel32.dll")]
        static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll")]
        static extern IntPtr OpenFileMapping(uint dwDesiredAccess, bool bInheritHandle,  string lpName);

        [DllImport("Kernel32.dll")]
        static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
        
        [DllImport("Kernel32.dll")]
        static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);

        static IntPtr theMapFile = IntPtr.Zero;
        static IntPtr theData = IntPtr.Zero;
        static EventWaitHandle theEvent = null;

        public static bool Init()
        {
            // A second call returns false without touching the handles; Read and Write call Init
            // every time and ignore its result.
            if (IntPtr.Zero != VShareMem.theMapFile)
            {
                return false;
            }
            VShareMem.theMapFile = VShareMem.OpenFileMapping(VShareMem.FILE_MAP_ALL_ACCESS, false, VShareMem.MODBUS_SM_NAME);
            if (IntPtr.Zero == VShareMem.theMapFile)
            {
                VShareMem.theMapFile = VShareMem.CreateFileMapping(VShareMem.INVALID_HANDLE_VALUE, IntPtr.Zero, VShareMem.PAGE_READWRITE, 0, VShareMem.MODBUS_SM_SIZE, VShareMem.MODBUS_SM_NAME);
                if (IntPtr.Zero == VShareMem.theMapFile)
                {
                    return false;
                }
            }
            VShareMem.theData = VShareMem.MapViewOfFile(VShareMem.theMapFile, VShareMem.FILE_MAP_ALL_ACCESS, 0, 0, VShareMem.MODBUS_SM_SIZE);
            if (IntPtr.Zero == VShareMem.theData)
            {
                return false;
            }
            // Auto-reset and created signaled: the first WaitOne passes and resets it, and each
            // Set after a copy lets one waiter through, across every process using this name.
            VShareMem.theEvent = new EventWaitHandle(true, EventResetMode.AutoReset, VShareMem.MODBUS_SM_EVENT_NAME);
            return true;
        }

        /// <summary>
        /// address is a byte offset into the block, and offset and count index buf; the method
        /// returns count.
        /// </summary>
        public static int Read(int address, byte[] buf, int offset, int count)
        {
            Init();
            VShareMem.theEvent.WaitOne();
            for (int index = 0; index < count; index++)
            {
                buf[ index + offset] = Marshal.ReadByte(VShareMem.theData, address + index);
            }
            VShareMem.theEvent.Set();
            return count;
        }

        public static int Write(int address, byte[] buf, int offset, int count)
        {
            Init();
            VShareMem.theEvent.WaitOne();
            for (int index = 0; index < count; index++)
            {
                Marshal.WriteByte(VShareMem.theData, address + index, buf[ index + offset]);
            }
            VShareMem.theEvent.Set();
            return count;
        }
    }
}
