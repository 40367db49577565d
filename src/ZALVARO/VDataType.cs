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

        /// <summary>
        /// 整数 (同十进制)
        /// </summary>
        dtInt = dtDecimal,

        /// <summary>
        /// VUiItem 解析用的名称: 十进制、十六进制、浮点
        /// </summary>
        DEC = dtDecimal,
        HEX = dtHex,
        FLOAT = dtFloat,

        /// <summary>
        /// 字符型数据类型
        /// </summary>
        ASC = 4,
    }
}
