/*
 * Serves product dictionary data and caches results in static fields, so every instance in the
 * process shares one copy. The full dictionary loads on first access and is reused after that.
 * Per-product dictionaries are cached by product code, and the category list is fetched fresh on
 * each call.
 */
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
		private static System.Collections.Hashtable dsAllByProduct = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
		public DataSet GetProductDict(string productCode)
		{
			// A null result from the data layer is not kept, so that product code is fetched again
			// on the next call.
			if (dsAllByProduct[productCode] == null)
			{
				dsAllByProduct[productCode] = mData.GetProductDict(productCode);
			}
			return (DataSet)dsAllByProduct[productCode];
		}

		public DataSet GetProductCategory() 
		{
			return mData.GetProductCategory();
		}
	}
}
