/*
 * Draws Code 128 barcodes and QR codes into a Graphics area through the native zint library. Each
 * draw method creates a zint symbol and copies it into the managed ZintSymbolStruct. It then sets
 * the symbology and scale, encodes the content into zint's RGB bitmap and copies the pixels out.
 * Next it returns the struct to native memory and deletes the symbol. The pixels go into a 24-bit
 * Bitmap with red and blue swapped, which is drawn centred in the bound; an encode error paints
 * the whole bound black instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZALVARO
{
    class VZintHelper
    {
        /// <summary>
        /// Symbology numbers as zint defines them; the draw methods set 20 and 58 directly, which
        /// are BARCODE_CODE128 and BARCODE_QRCODE here.
        /// </summary>
        public enum Symbology
        {
            BARCODE_CODE11 = 1,
            BARCODE_C25MATRIX = 2,
            BARCODE_C25INTER = 3,
            BARCODE_C25IATA = 4,
            BARCODE_C25LOGIC = 6,
            BARCODE_C25IND = 7,
            BARCODE_CODE39 = 8,
            BARCODE_EXCODE39 = 9,
            BARCODE_EANX = 13,
            BARCODE_EAN128 = 16,
            BARCODE_CODABAR = 18,
            BARCODE_CODE128 = 20,
            BARCODE_DPLEIT = 21,
            BARCODE_DPIDENT = 22,
            BARCODE_CODE16K = 23,
            BARCODE_CODE49 = 24,
            BARCODE_CODE93 = 25,
            BARCODE_FLAT = 28,
            BARCODE_RSS14 = 29,
            BARCODE_RSS_LTD = 30,
            BARCODE_RSS_EXP = 31,
            BARCODE_TELEPEN = 32,
            BARCODE_UPCA = 34,
            BARCODE_UPCE = 37,
            BARCODE_POSTNET = 40,
            BARCODE_MSI_PLESSEY = 47,
            BARCODE_FIM = 49,
            BARCODE_LOGMARS = 50,
            BARCODE_PHARMA = 51,
            BARCODE_PZN = 52,
            BARCODE_PHARMA_TWO = 53,
            BARCODE_PDF417 = 55,
            BARCODE_PDF417TRUNC = 56,
            BARCODE_MAXICODE = 57,
            BARCODE_QRCODE = 58,
            BARCODE_CODE128B = 60,
            BARCODE_AUSPOST = 63,
            BARCODE_AUSREPLY = 66,
            BARCODE_AUSROUTE = 67,
            BARCODE_AUSREDIRECT = 68,
            BARCODE_ISBNX = 69,
            BARCODE_RM4SCC = 70,
            BARCODE_DATAMATRIX = 71,
            BARCODE_EAN14 = 72,
            BARCODE_CODABLOCKF = 74,
            BARCODE_NVE18 = 75,
            BARCODE_JAPANPOST = 76,
            BARCODE_KOREAPOST = 77,
            BARCODE_RSS14STACK = 79,
            BARCODE_RSS14STACK_OMNI = 80,
            BARCODE_RSS_EXPSTACK = 81,
            BARCODE_PLANET = 82,
            BARCODE_MICROPDF417 = 84,
            BARCODE_ONECODE = 85,
            BARCODE_PLESSEY = 86,
            BARCODE_TELEPEN_NUM = 87,
            BARCODE_ITF14 = 89,
            BARCODE_KIX = 90,
            BARCODE_AZTEC = 92,
            BARCODE_DAFT = 93,
            BARCODE_MICROQR = 97,
            BARCODE_HIBC_128 = 98,
            BARCODE_HIBC_39 = 99,
            BARCODE_HIBC_DM = 102,
            BARCODE_HIBC_QR = 104,
            BARCODE_HIBC_PDF = 106,
            BARCODE_HIBC_MICPDF = 108,
            BARCODE_HIBC_BLOCKF = 110,
            BARCODE_HIBC_AZTEC = 112,
            BARCODE_AZRUNE = 128,
            BARCODE_CODE32 = 129,
            BARCODE_EANX_CC = 130,
            BARCODE_EAN128_CC = 131,
            BARCODE_RSS14_CC = 132,
            BARCODE_RSS_LTD_CC = 133,
            BARCODE_RSS_EXP_CC = 134,
            BARCODE_UPCA_CC = 135,
            BARCODE_UPCE_CC = 136,
            BARCODE_RSS14STACK_CC = 137,
            BARCODE_RSS14_OMNI_CC = 138,
            BARCODE_RSS_EXPSTACK_CC = 139,
            BARCODE_CHANNEL = 140,
            BARCODE_CODEONE = 141,
            BARCODE_GRIDMATRIX = 142
        }
        /// <summary>
        /// The layout of struct zint_symbol of libzint 2.11 (zint.h).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ZintSymbolStruct
        {
            /// <summary>
            /// Fields must stay in native order with these exact types and inline sizes, since the
            /// struct is copied byte for byte to and from zint's memory; one wrong size shifts
            /// every later field, including bitmap, bitmap_width and bitmap_height.
            /// </summary>
            public int symbology;
            public float height;
            public float scale;
            public int whitespace_width;
            public int whitespace_height;
            public int border_width;
            public int output_options;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string fgcolour;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
            public string bgcolour;
            public IntPtr fgcolor;
            public IntPtr bgcolor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string outfile;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string primary;
            public int option_1;
            public int option_2;
            public int option_3;
            public int show_hrt;
            public int fontsize;
            public int input_mode;
            public int eci;
            public float dot_size;
            public float guard_descent;
            public int structapp_index;
            public int structapp_count;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string structapp_id;
            public int warn_level;
            public int debug;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
            public byte[] text;
            public int rows;
            public int width;
            /// <summary>
            /// Inline buffer of 200 * 144 = 28800 bytes, so each marshal of the struct copies all
            /// of it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200 * 144, ArraySubType = UnmanagedType.U1)]
            public byte[] encoded_data;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 200, ArraySubType = UnmanagedType.R4)]
            public float[] row_height;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
            public string errtxt;
            public IntPtr bitmap;
            public int bitmap_width;
            public int bitmap_height;
            public IntPtr alphamap;
            public uint bitmap_byte_length;
            public IntPtr vector;
        }
        [DllImport("zint.dll",
            EntryPoint = "ZBarcode_Create",
            CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr ZBarcode_Create();
        [DllImport("zint.dll",
            EntryPoint = "ZBarcode_Delete",
            CallingConvention = CallingConvention.StdCall)]
        private static extern void ZBarcode_Delete(IntPtr symbol);

        /// <summary>
        /// CharSet.Ansi sends input as bytes in the system ANSI code page, so characters outside it
        /// do not reach zint unchanged; a length of 0 makes zint measure the string up to its
        /// terminating zero.
        /// </summary>
        [DllImport("zint.dll",
            EntryPoint = "ZBarcode_Encode_and_Buffer",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int ZBarcode_Encode_and_Buffer(ref ZintSymbolStruct symbol, string input, int length,
            int rotate_angle);

        [DllImport("zint.dll",
            EntryPoint = "ZBarcode_Encode_and_Print",
            CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int ZintEncodeAndPrint(ref ZintSymbolStruct symbol, string input, int length,
            int rotate_angle);
        public static void drawBarcode(RectangleF bound, float scale, string content, Graphics g)
        {
            int structSize = Marshal.SizeOf(typeof(ZintSymbolStruct));
            IntPtr mem = ZBarcode_Create();
            // PtrToStructure copies zint's defaults into the managed struct; the encode call
            // passes that copy by reference, so the bitmap pointer and sizes zint sets come back
            // in symbol.
            ZintSymbolStruct symbol = (ZintSymbolStruct)Marshal.PtrToStructure(mem, typeof(ZintSymbolStruct));
            symbol.symbology = 20; //Code 128 code
            symbol.scale = scale;

            // Content that Code 128 cannot encode, such as none, gives an error and no bitmap.
            if (ZBarcode_Encode_and_Buffer(ref symbol, content, 0, 0) >= 5)
            {
                // zint return values of 5 and up are errors; smaller nonzero ones are warnings,
                // which this method still draws.
                ZBarcode_Delete(mem);
                g.FillRectangle(Brushes.Black, bound);
                return;
            }

            // Only one row of zint's bitmap is read, bitmap_width pixels of 3 bytes each, so a
            // 200-pixel-wide code gives 600 bytes; the Bitmap takes bound.Height as its height.
            byte[] data = new byte[symbol.bitmap_width * 3];
            Marshal.Copy(symbol.bitmap, data, 0, data.Length);
            //生成条形码
            Bitmap temp = new Bitmap(symbol.bitmap_width, (int)bound.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // zint frees the symbol it created, so the encoded copy (with its bitmap) goes back there
            Marshal.StructureToPtr(symbol, mem, false);
            ZBarcode_Delete(mem);

            Rectangle rect = new Rectangle(0, 0, temp.Width, temp.Height);
            System.Drawing.Imaging.BitmapData bmpData = temp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, temp.PixelFormat);

            IntPtr ptr = bmpData.Scan0;
            // Stride is the row width rounded up to a multiple of 4 bytes, so the row start index1
            // is recomputed from it on each row; a 201-pixel row is 603 bytes of data but has a
            // stride of 604.
            int bytes = bmpData.Stride * temp.Height;
            byte[] temp1 = new byte[bytes];

            Marshal.Copy(ptr, temp1, 0, bytes);
            int h, w;
            byte B, G, R;
            int index = 0, index1 = 0;


            for (h = 0; h < temp.Height; h++)
            {
                index1 = bmpData.Stride * h;
                // Resetting index makes every output row copy the same source row, stretching the
                // bars to the height of the bound.
                index = 0;
                for (w = 0; w < temp.Width; w++)
                {
                    // zint stores each pixel as R, G, B, but a Format24bppRgb bitmap keeps its
                    // bytes in B, G, R order, so the two outer bytes are swapped.
                    R = data[index];
                    G = data[index + 1];
                    B = data[index + 2];

                    temp1[index1] = B;
                    temp1[index1 + 1] = G;
                    temp1[index1 + 2] = R;


                    index += 3;
                    index1 += 3;
                }

            }
            // Writes the filled rows back before UnlockBits, which is what puts them into the
            // Bitmap.
            Marshal.Copy(temp1, 0, ptr, bytes);
            temp.UnlockBits(bmpData);
            // Centres the image in the bound: a 60-pixel image in a 100-pixel bound at left 10
            // lands at 10 + 20 = 30, and a larger image gets a negative offset and extends past
            // both sides.
            g.DrawImage(temp, (int)(bound.Left+(bound.Width - temp.Width) / 2), (int)(bound.Top + (bound.Height - temp.Height) / 2));
            temp.Dispose();
        }

        /// <summary>
        /// Same steps as drawBarcode with symbology 58, but any nonzero return, warnings included,
        /// paints the bound black. The whole bitmap_width by bitmap_height image is copied at its
        /// own size rather than stretched.
        /// </summary>
        public static void drawQrcode(RectangleF bound, float scale, int level, string content, Graphics g)
        {
            int structSize = Marshal.SizeOf(typeof(ZintSymbolStruct));
            IntPtr mem = ZBarcode_Create();
            ZintSymbolStruct symbol = (ZintSymbolStruct)Marshal.PtrToStructure(mem, typeof(ZintSymbolStruct));
            symbol.symbology = 58; //QR code
            symbol.scale = scale;

            int ret = ZBarcode_Encode_and_Buffer(ref symbol, content, 0, 0);
            if (ret != 0)
            {
                g.FillRectangle(Brushes.Black, bound);
                return;
            }
            // zint's rows are packed with no padding, so the source index keeps running across
            // rows while the destination restarts at each stride; a 25-pixel-wide code uses 75
            // source bytes per row against a 76-byte stride.
            byte[] data = new byte[symbol.bitmap_width * symbol.bitmap_height * 3];
            Marshal.Copy(symbol.bitmap, data, 0, data.Length);
            //生成条形码
            Bitmap temp = new Bitmap(symbol.bitmap_width, symbol.bitmap_height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            // zint frees the symbol it created, so the encoded copy (with its bitmap) goes back there
            Marshal.StructureToPtr(symbol, mem, false);
            ZBarcode_Delete(mem);

            Rectangle rect = new Rectangle(0, 0, temp.Width, temp.Height);
            System.Drawing.Imaging.BitmapData bmpData = temp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, temp.PixelFormat);

            IntPtr ptr = bmpData.Scan0;
            int bytes = bmpData.Stride * temp.Height;
            byte[] temp1 = new byte[bytes];

            Marshal.Copy(ptr, temp1, 0, bytes);
            int h, w;
            byte B, G, R;
            int index = 0, index1 = 0;


            for (h = 0; h < temp.Height; h++)
            {
                index1 = bmpData.Stride * h;
                for (w = 0; w < temp.Width; w++)
                {
                    R = data[index];
                    G = data[index + 1];
                    B = data[index + 2];

                    temp1[index1] = B;
                    temp1[index1 + 1] = G;
                    temp1[index1 + 2] = R;


                    index += 3;
                    index1 += 3;
                }

            }
            Marshal.Copy(temp1, 0, ptr, bytes);
            temp.UnlockBits(bmpData);
            g.DrawImage(temp, (int)(bound.Left + (bound.Width - temp.Width) / 2), (int)(bound.Top + (bound.Height - temp.Height) / 2));
            temp.Dispose();
        }
    }
}
