namespace Selnotec.ERP.BLL.Customer
{
	/// <summary>
	/// 用户状态
	/// </summary>
	public enum LoginMsg
	{
		/// <summary>
		/// 用户名错误
		/// </summary>
		idFail=-1,
		/// <summary>
		/// 密码错误
		/// </summary>
		pwdFail=-2,
		
		/// <summary>
		/// 成功
		/// </summary>
		success=1
	}
}
