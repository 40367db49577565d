/*
 * Byte transport over TCP with a 2-second receive timeout. It reconnects through BeginConnect
 * without waiting, so the first calls after a reconnect may find the socket still unconnected.
 * Write sets mWriteOK only after a send succeeds, and Read returns 0 unless that flag is set, so a
 * failed send looks like a missing reply. Exceptions during reads become 0, and exceptions during
 * writes are logged.
 */
using System;
using System.Net.Sockets;
using System.IO.Ports;
using System.Windows;
using System.Net;

namespace ZALVARO
{
    class VTcpRead : IDataIO
    {
        public VTcpRead(TcpClient conn)
        {
            mClient = conn;
            mClient.ReceiveTimeout = 2000;
            // Remembered so that Reconnect can dial the same peer on a fresh client.
            mRemoteEP = mClient.Client.RemoteEndPoint as IPEndPoint;
        }
        public VTcpRead(string ip, int port)
        {
            mClient = new TcpClient();
            mClient.ReceiveTimeout = 2000;
            mRemoteEP = new IPEndPoint(IPAddress.Parse(ip), port);
            Reconnect();
        }

        public int Read(byte[] buf, int offset, int count)
        {
            try
            {
                if (!mWriteOK)
                {                  
                    return 0;
                }

                if (mClient.Connected)
                {
                    // This blocks for up to ReceiveTimeout; a timeout throws, and the catch below
                    // turns it into 0.
                    return mClient.GetStream().Read(buf, offset, count);
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public void Write(byte[] buf, int offset, int count)
        {
            try
            {
                mWriteOK = false;
                if (!mClient.Connected)
                {                 
                    // If an attempt is already pending, Reconnect returns at once and the send is
                    // skipped.
                    Reconnect();
                }
                if (mClient.Connected)
                {
                    mClient.GetStream().Write(buf, offset, count);
                    mWriteOK = true;
                }
            }
            catch (Exception ex)
            {
                VLog.AddError(ex.Message);
            }

        }
        public void Reconnect()
        {
            try
            {
                if (mAR != null)
                {
                    // An unfinished attempt is left alone, so repeated calls do not stack
                    // connects.
                    if (!mAR.IsCompleted)
                    {
                        return;
                    }
                }
                mWriteOK = false;
                mClient.Close();
                // A closed TcpClient cannot be reused, so each attempt uses a new one with the
                // same timeout.
                mClient = new TcpClient();
                mClient.ReceiveTimeout = 2000;
                mAR = mClient.BeginConnect(mRemoteEP.Address, mRemoteEP.Port, null, null);
            }
            catch (Exception)
            {
            	
            }            
        }
        public TcpClient mClient;
        IPEndPoint mRemoteEP;
        bool mWriteOK;
        IAsyncResult mAR;
    }
}
