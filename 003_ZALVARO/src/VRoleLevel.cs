namespace ZALVARO
{
	/// <summary>
	///角色级别枚举类
	/// </summary>
	public enum VRoleLevel
	{
		/// <summary>
		/// 系统管理员级别
		/// </summary>
		roleSA = 0,
		/// <summary>
		/// 管理员级别
		/// </summary>
		roleAdmin = 1,
		/// <summary>
		/// 操作员级别
		/// </summary>
		roleUser = 2,
	}
}
