namespace ZALVARO
{
	/// <summary>
	/// 数据类型
	/// </summary>
	public enum VDataType
	{

        /// <summary>
        /// 十进制数据类型
        /// </summary>
        dtDecimal,

        /// <summary>
        /// 十六进制数据类型
        /// </summary>
        dtHex,

        /// <summary>
        /// 浮点数据类型
        /// </summary>
        dtFloat,

        /// <summary>
        /// 无符号十进制数据类型
        /// </summary>
        dtUnsigned,

    }
}
