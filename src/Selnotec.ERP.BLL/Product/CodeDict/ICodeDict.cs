using System.Data;

namespace Selnotec.ERP.BLL.Product.CodeDict
{
	/// <summary>
	/// 编码字典构建接口
	/// </summary>
	public interface ICodeDict
	{
		/// <summary>
		/// 新增编码
		/// </summary>
		/// <returns>bool</returns>
		bool Add();
		
		/// <summary>
		/// 描述更改时编辑编码
		/// </summary>
		string EditCode
		{
			// Set-only: callers cannot read this value back through the interface.
			set;
		}
		
		/// <summary>
		/// 描述更改时编辑编码的描述
		/// </summary>
		string EditName
		{
			set;
		}
		
		/// <summary>
		/// 父级编码
		/// </summary>
		string RootCode
		{
			set;
		}
		
		/// <summary>
		/// 编辑编码
		/// </summary>
		void Edit();
		
		/// <summary>
		/// 列出全部资料
		/// </summary>
		/// <returns>DataTable</returns>
		DataTable ListAll();
		
		/// <summary>
		/// Takes no argument, so any product code it filters on comes from the implementing object.
		/// </summary>
		DataTable ListByProductCode();
	}
}
