namespace Selnotec.ERP.BLL.Customer
{
	/// <summary>
	/// 用户来源
	/// </summary>
	public enum UserSource
	{
		/// <summary>
		/// 内网
		/// </summary>
		internet,
		
		
		/// <summary>
		/// 外网
		/// </summary>
		phone
	}
}
