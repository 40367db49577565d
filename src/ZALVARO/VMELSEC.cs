/*
 * Builds MELSEC MC protocol binary request frames, writes them through a TCP connection and parses
 * the reply. Each request starts with the same seven bytes, followed by a length field counting
 * the bytes after it. Addresses are three bytes, low byte first. mc_read_ack reads the reply in
 * three stages and returns null on a short read, a header mismatch or a nonzero end code. SetRJY
 * sets the device code used by the register calls.
 */
using System.Net.Sockets;

namespace ZALVARO {
	public class VMELSEC {
		public VMELSEC(TcpClient conn) {
			mIO = new VTcpRead(conn);
		}

		public VMELSEC SetRJY(byte bt) {
			m_rjy = bt;
			return this;
		}

		/// <summary>
		/// Example: addr=100 and len=10 send start bytes 64 00 00 and a point count of (10+1)/2=5.
		/// The frame is always 21 bytes, which gives the fixed length 12: the 21 bytes minus the 9
		/// bytes up to and including the length field.
		/// </summary>
		public byte[] ReadMultipleRegisters(int addr, int len) {
			int APP_DT_MAX_LEN = 21;
			VBytesBuilder send = new VBytesBuilder(APP_DT_MAX_LEN);
			int RECYL = 12;
			int data_len = (len + 1) / 2;
			byte[] data;

			send.push(new byte[]{
				0x50, 0x00, // network number & PLC number
				0x00, 0xFF, // I/O number
				0xFF, 0x03, 0x00, //app dev
			}).push((byte)RECYL).push((byte)(RECYL >> 8))//后续数据长度
			.push(new byte[]{
				0x10,0x00, //监视定时器
				0x01,0x04, //成批读
				0x00, 0x00 //子站
			}).push((byte)addr).push((byte)(addr >> 8)).push((byte)(addr >> 16))//起始软元件号
			.push(m_rjy)//软元件代码，字十六进制
			.push((byte)data_len).push((byte)(data_len >> 8));//读点数
			
			data = send.ToBytes();
			mIO.Write(data, 0, data.Length);
			return mc_read_ack();
		}

		/// <summary>
		/// Example: a 5-byte content gives data_len=3, a 27-byte frame and a length field of 18.
		/// One zero byte is appended after the content to fill the last word. Returns true for any
		/// reply mc_read_ack accepts, including an empty success payload.
		/// </summary>
		public bool WriteMultipleRegisters(int addr, byte[] content) {
			//content 16进制表示 最终为100000，如果给一个0，就会变成010000了
			int data_len = (content.Length + 1) / 2;
			int APP_DT_MAX_LEN = 21 + data_len * 2;

			int recyl_len = APP_DT_MAX_LEN - 9;
			VBytesBuilder send = new VBytesBuilder(APP_DT_MAX_LEN);
			byte[] data;

			send.push(new byte[]{
				0x50, 0x00, // network number & PLC number
				0x00, 0xFF, // I/O number
				0xFF, 0x03, 0x00, //app dev
			}).push((byte)recyl_len).push((byte)(recyl_len >> 8))//后续数据长度
			.push(new byte[]{
				0x10,0x00, //监视定时器
				0x01,0x14,//写
				0x00, 0x00 //子站
			}).push((byte)addr).push((byte)(addr >> 8)).push((byte)(addr >> 16))
			.push(m_rjy)//软元件代码，字十六进制
			.push((byte)data_len).push((byte)(data_len >> 8)).push(content);//写点数
			
			if (data_len * 2 > content.Length)
				send.push(0);	
				
			data = send.ToBytes();
			mIO.Write(data, 0, data.Length);
			return mc_read_ack() != null; //is write success?
		}

		/// <summary>
		/// Builds the same 21-byte frame as ReadMultipleRegisters but uses the fixed device code
		/// 0x90 instead of m_rjy. The point count is still (len+1)/2.
		/// </summary>
		public byte[] ReadBits(int addr, int len) {
			int APP_DT_MAX_LEN = 21;
			int recyl_len = APP_DT_MAX_LEN - 9;
			int data_len = (len + 1) / 2;
			VBytesBuilder send = new VBytesBuilder(APP_DT_MAX_LEN);
			byte[] data;

			send.push(new byte[]{
				0x50, 0x00, // network number & PLC number
				0x00, 0xFF, // I/O number
				0xFF, 0x03, 0x00, //app dev
			}).push((byte)recyl_len).push((byte)(recyl_len >> 8))//后续数据长度
			.push(new byte[]{
				0x10,0x00, //监视定时器
				0x01,0x04,//成批读
				0x00, 0x00 //子站
			}).push((byte)addr).push((byte)(addr >> 8)).push((byte)(addr >> 16))//起始软元件号
			.push(0x90)//软元件代码，字十六进制
			.push((byte)data_len).push((byte)(data_len >> 8));//读点数

			data = send.ToBytes();
			mIO.Write(data, 0, data.Length);
			return mc_read_ack();
		}

		/// <summary>
		/// The 16 fixed bytes end with a one-byte count. Each point then adds five bytes: a
		/// three-byte address, the device code, and 1 or 0 depending on whether val&gt;0. Example:
		/// count=2 gives 26 bytes and a length field of 17. Only the first count entries of addr
		/// are sent, and the reply is read but not returned.
		/// </summary>
		public void WriteBits(int[] addr, int count, byte val) {
			int APP_DT_MAX_LEN = 16 + 5 * count;
			int recyl_len = APP_DT_MAX_LEN - 9;
			VBytesBuilder send = new VBytesBuilder(APP_DT_MAX_LEN);
			byte[] data;

			send.push(new byte[]{
				0x50, 0x00, // network number & PLC number
				0x00, 0xFF, // I/O number
				0xFF, 0x03, 0x00, //app dev
			}).push((byte)recyl_len).push((byte)(recyl_len >> 8))//后续数据长度
			.push(new byte[]{
				0x10,0x00, //监视定时器
				0x02,0x14,//多点写入
				0x01, 0x00 //子命令
			}).push((byte)count);//写点数

			for (int i = 0; i < count; ++i) {
				send.push((byte)addr[i]).push((byte)(addr[i] >> 8)).push((byte)(addr[i] >> 16))
				.push(0x90)//软元件代码
				.push(val > 0 ? (byte)1 : (byte)0);
			}
			data = send.ToBytes();
			mIO.Write(data, 0, data.Length);
			mc_read_ack();
		}

		void WriteBit(int addr, byte val) {
			int[] bits = {addr};
			WriteBits(bits, 1, val);
		}

		byte[] mc_read_ack() {
			int _nwk_all_len = 7;
			byte[] nwk_all = new byte[_nwk_all_len];
			int redLen = mIO.Read(nwk_all, 0, nwk_all.Length);

			if (redLen != nwk_all.Length) {
				return null;
			}

			byte[] ack_header = new byte[]{
				0xD0, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00
			};
			for (int i = 0; i < nwk_all.Length; ++i) {
				if (nwk_all[i] != ack_header[i]) return null;
			}

			nwk_all = new byte[4];
			redLen = mIO.Read(nwk_all, 0, nwk_all.Length);
			if (redLen != nwk_all.Length) {
				return null;
			}
			// These four bytes hold the length and the end code, each low byte first. The length
			// includes the two end-code bytes, so all_len=2 means no payload follows.
			int ack_err = nwk_all[3];
			ack_err <<= 8;
			ack_err |= nwk_all[2];
			int all_len = nwk_all[1];
			all_len <<= 8;
			all_len |= nwk_all[0];
			// len is included [End Code]
			if (all_len > 2) {
				nwk_all = new byte[all_len - 2]; //[End Code]: 0 if success
				// The payload is read even when the end code is nonzero, so those bytes are taken
				// off the stream before null is returned.
				redLen = mIO.Read(nwk_all, 0, nwk_all.Length);
				// A nonzero end code is followed by error information, not data.
				if (redLen != nwk_all.Length || ack_err != 0) {
					return null;
				}
				return nwk_all;
			}
			else
				return ack_err == 0 ? new byte[]{} : null;
		}

		public const byte RYJ_D = (byte)0xA8;
		public const byte RYJ_R = (byte)0xAF;
		public const byte RYJ_W = (byte)0xB4;

		IDataIO mIO = null;
		/// <summary>
		/// Device code for the register read and write calls until SetRJY changes it.
		/// </summary>
		byte m_rjy = RYJ_D;		
	}
}
