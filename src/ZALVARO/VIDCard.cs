/*
 * Checks an 18-character ID number in four steps, returning false at the first failure. The first
 * 17 characters must be digits and the last a digit or X/x. The first two characters must be one
 * of the listed prefixes. Characters 7 to 14 must form a parseable date with a year above 1900.
 * The last character must match a weighted-sum check character.
 */
using System;
using System.Collections.Generic;

namespace ZALVARO
{
    public class VIDCard
    {
        /// <summary>
        /// 检验中国大陆身份证
        /// </summary>
        /// <param name="strCardNo">身份证号码</param>
        /// <returns>检验结果</returns>
        public static bool Check(string strCardNo)
        {
            if (strCardNo.Length != 18)
                return false;

            int i = 0;
            char[] cCardNo = strCardNo.ToCharArray();

            foreach (char c in cCardNo)
            {
                if (i < 17)
                {
                    if (c < '0' || c > '9')
                        return false;
                }
                // Only the final position may be X or x.
                if (i == 17)
                {
                    if (c < '0' || c > '9')
                        if (c != 'X' && c != 'x')
                            return false;
                }

                i++;
            }

            string sProvince = "11x22x35x44x53x12x23x36x45x54x13x31x37x46x61x14x32x41x50x62x15x33x42x51x63x21x34x43x52x64x65x71x81x82x91";

            // Every entry in the list is two digits separated by 'x', and the prefix is all
            // digits, so it can only match a whole entry.
            if (sProvince.IndexOf(strCardNo.Remove(2)) == -1)
                return false;

            int iYear = int.Parse(strCardNo.Substring(6, 4));
            // For "19900307", inserting at index 6 and then at index 4 gives "1990-03-07".
            string bDate = strCardNo.Substring(6, 8).Insert(6, "-").Insert(4, "-");
            DateTime dtm;

            if (!DateTime.TryParse(bDate, out dtm))
                return false;

            if (iYear <= 1900)
                return false;

            string[] aryVerifyCode = { "1", "0", "x", "9", "8", "7", "6", "5", "4", "3", "2" };
            string[] Wi = { "7", "9", "10", "5", "8", "4", "2", "1", "6", "3", "7", "9", "10", "5", "8", "4", "2" };
            char[] Ai = strCardNo.Remove(17).ToCharArray();
            int iSum = 0;

            for (int j = 0; j < 17; j++)
            {
                // Each of the first 17 digits is multiplied by its weight at the same position,
                // and the products are summed.
                iSum += int.Parse(Wi[j]) * int.Parse(Ai[j].ToString());
            }

            // The remainder picks the expected check character. For example, a sum of 189 gives
            // 189 % 11 = 2, so the last character must be 'x' or 'X', since it is lowercased
            // before comparing.
            int i32 = iSum % 11;

            if (aryVerifyCode[i32] != strCardNo.Substring(17, 1).ToLower())
            {
                return false;
            }

            return true;
        }
    }
}
