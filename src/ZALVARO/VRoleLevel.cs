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
		/// <summary>
		/// 系统级别 (同系统管理员)
		/// </summary>
		roleSys = roleSA,
		/// <summary>
		/// 超级管理员级别 (同系统管理员)
		/// </summary>
		roleSuperAdmin = roleSA,
		/// <summary>
		/// 访客级别
		/// </summary>
		roleGuest = 3,
	}
}
