using System;

namespace ZALVARO
{
	/// <summary>
	/// 數據類型
	/// </summary>
	public enum VNumberType
	{
        
        /// <summary>
        /// 十進制數據類型
        /// </summary>
        Decimal,

        /// <summary>
        /// 十六進制數據類型
        /// </summary>
        Hex,

        /// <summary>
        /// 浮點數據類型
        /// </summary>
        Float,

        /// <summary>
        /// 無符號十進制數據類型
        /// </summary>
        Unsigned,

        /// <summary>
        /// 字符型數據類型
        /// </summary>
        Char,

        /// <summary>
        /// 整數 (同十進制)
        /// </summary>
        Integer = Decimal,

        /// <summary>
        /// 未知類型
        /// </summary>
        Unknown = 5,
    }   
}
