using System.Windows.Forms;

namespace ZALVARO
{
	/// <summary>
	/// wd文件
	/// </summary>
	public struct WDSample
	{

		/// <summary>
		/// 采集的秒数
		/// </summary>
		public int secondes ;
		/// <summary>
		/// 采集到的数据
		/// </summary>
		public short val ;
	}

}
