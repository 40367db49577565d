namespace ZALVARO
{
	/// <summary>
	/// UI类型枚举类
	/// </summary>
	public enum VUiType
	{
        /// <summary>
        /// 1位开关显示控件
        /// </summary>
        utD1U0 = 0,
        /// <summary>
        /// 双色灯
        /// </summary>
        utMSwap = 1,
        /// <summary>
        /// 全亮
        /// </summary>
        utAllOn = 2,
        /// <summary>
        /// 全灭
        /// </summary>
        utAllOff = 3,
        /// <summary>
        /// 文本框
        /// </summary>
        utTextBox = 4,
        /// <summary>
        /// VUiItem 解析用的名称: 显示 (按下置ON) 、切换输入
        /// </summary>
        uDisplay = utD1U0,
        uInput = utMSwap,
        /// <summary>
        /// 列表
        /// </summary>
        uList = 5,
        /// <summary>
        /// 浮点输入
        /// </summary>
        uFloat = 6,
        /// <summary>
        /// 下拉框
        /// </summary>
        uComobox = 7
    };
}
