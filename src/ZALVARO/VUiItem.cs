/*
 * Turns a dash-separated descriptor string into the settings of one UI item: display kind, number
 * format, range limits, word size, required role, and a numeric address with a coil flag. Parse
 * upper-cases each token and picks a branch by its leading letters. Token order matters only where
 * two tokens set the same field, as the later one wins. Fields named by no token keep their
 * defaults.
 */
using System;

namespace ZALVARO
{
    public class VUiItem
    {
        public VUiType uiType;
        public uint nFixedCount;
        public int nMin = int.MinValue;
        public int nMax = int.MaxValue;
        public bool isDW = true;

        public int address;
        public VDataType dt;
        public bool isCoil;
        public bool isReadOnly;

        public VRoleLevel role = VRoleLevel.roleUser;


        /// <summary>
        /// Example: "ud-td-d100" gives uiType uDisplay, dt DEC and address 100. An empty string
        /// yields no tokens and changes nothing.
        /// </summary>
        public void Parse(string text)
        {
            string[] arr = text.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in arr)
            {
                string u = item.ToUpper();
                if (u[0] == 'U')
                {
                    // 界面
                    uiType = (u[1] == 'D' ? VUiType.uDisplay :
                        (u[1] == 'S' ? VUiType.uInput :
                        (u[1] == 'O' ? VUiType.uList :
                        (u[1] == 'F' ? VUiType.uFloat :
                        VUiType.uComobox))));
                }
                else if (u[0] == 'T')
                {
                    // 数据类型
                    dt = (u[1] == 'D' ? VDataType.DEC :
                        (u[1] == 'H' ? VDataType.HEX :
                        (u[1] == 'F' ? VDataType.FLOAT :
                        VDataType.ASC)));

                }
                else if (u[0] == 'F')
                {
                    // fixed 0002
                    nFixedCount = uint.Parse(u.Substring(1));
                }
                else if (u.Length > 3 && u.Substring(0, 3).Equals("MIN"))
                {
                    // 最小值
                    nMin = int.Parse(u.Substring(3));
                }
                else if (u.Length > 3 && u.Substring(0, 3).Equals("MAX"))
                {
                    // 最大值
                    nMax = int.Parse(u.Substring(3));
                }
                else if (u[0] == 'B')
                {
                    // Only a value of exactly 32 sets isDW; B16 or any other number clears it.
                    isDW = int.Parse(u.Substring(1)) == 32;
                }
                else if (u[0] == 'R')
                {
                    // Role 角色
                    role = (u[1] == 'U' ? VRoleLevel.roleAdmin :
                                (u[1] == 'S' ? VRoleLevel.roleUser :
                                VRoleLevel.roleGuest));


                }
                else if (u[0] == 'D')
                {
                    // Data的缩写, 如 D4
                    address = int.Parse(u.Substring(1));
                }
                else if (u[0] == 'M')
                {
                    // MIN and MAX are tested before this branch, so only other M tokens reach it;
                    // M5 gives a coil at address 5.
                    isCoil = true;
                    address = int.Parse(u.Substring(1));
                }
                else if (u[0] == 'H' && u[1] == 'D')
                {
                    // Offsets the number past a fixed base: HD3 gives 40000 + 1088 + 3 = 41091.
                    address = 40000 + 1088 + int.Parse(u.Substring(2));
                }
                else if (u[0] == 'H' && u[1] == 'M')
                {
                    isCoil = true;
                    address = 40000 + 9408 + int.Parse(u.Substring(2));
                }
                else if (u[0] == 'X')
                {
                    // 输入信号, 只能读
                    isCoil = true;
                    int tn = int.Parse(u.Substring(1));
                    // The last decimal digit is the position within a group of eight and the rest
                    // counts groups: X12 gives 20480 + 1*8 + 2 = 20490.
                    address = 20480 + tn / 10 * 8 + tn % 10;
                }
                else if (u[0] == 'Y')
                {
                    isCoil = true;
                    int tn = int.Parse(u.Substring(1));
                    // Same digit scheme as X on another base: Y7 gives 24576 + 0 + 7 = 24583.
                    address = 24576 + tn / 10 * 8 + tn % 10;
                }
                else
                {
                    // Stops at the first unrecognised token; fields set by earlier tokens stay
                    // changed.
                    throw new Exception("解析HDM字符串出错:" + u);
                }
            }
        }
    }
}
