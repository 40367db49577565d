namespace ZALVARO
{
	/// <summary>
	/// 圆角区域使能标志枚举类
	/// </summary>
	public enum RoundRectFlag
	{
        /// <summary>
        /// 开启左上角区域
        /// </summary>
        roundRectLT = 1,
        /// <summary>
        /// 开启右上角区域
        /// </summary>
        roundRectRT = 2,
        /// <summary>
        /// 开启右下角区域
        /// </summary>
        roundRectRB = 4,
        /// <summary>
        /// 开启左下角区域
        /// </summary>
        roundRectLB = 8,
        /// <summary>
        /// 开启整个区域
        /// </summary>
        roundRectALL = 15,
        /// <summary>
        /// 开启上部区域
        /// </summary>
        roundRectTop = 3,
        /// <summary>
        /// 开启下部区域
        /// </summary>
        roundRectBottom = 12,
    }
}
