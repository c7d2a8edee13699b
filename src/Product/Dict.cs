using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Product.DictData;
namespace Selnotec.ERP.BLL.Product
{
	/// <summary>
	/// 字典表数据操作类
	/// </summary>
	public class Dict
	{
		private static Selnotec.ERP.DAL.Product.DictData.Dict mData = new Selnotec.ERP.DAL.Product.DictData.Dict();

		private static DataSet dsAll = null;
		public static DataSet AllDict
		{
			get
			{
				if (dsAll == null)
				{
					dsAll = mData.GetAllDict();
				}
				return dsAll;
			}
		}
		private static DataSet dsAllByProduct = null;
		public DataSet GetProductDict(string productCode)
		{
			if (dsAllByProduct == null)
			{
				dsAllByProduct = mData.GetProductDict(productCode);
			}
			return dsAllByProduct;
		}

		public DataSet GetProductCategory() 
		{
			return mData.GetProductCategory();
		}
	}
}
