/*
 * Wraps one product status record. Add inserts StatusName and keeps the new ID the data layer
 * returns, while Rename writes StatusName against the StatusID already held.
 */
namespace Selnotec.ERP.BLL.Product
{
	/// <summary>
	/// ERP商品状态表
	/// </summary>
	public class ProductStatus
	{
		private Selnotec.ERP.DAL.Product.Product mProductData = new Selnotec.ERP.DAL.Product.Product();

		private int mStatusID;
		//状态编号
		private string mStatusName;//状态名称

		public int StatusID
		{
			get { return mStatusID; }
			set { mStatusID = value; }
		}

		public string StatusName
		{
			get { return mStatusName; }
			set { mStatusName = value; }
		}

		public void Add()
		{
			mStatusID = mProductData.AddStatus(mStatusName);
		}

		public void Rename()
		{
			mProductData.RenameStatus(mStatusID,mStatusName);
		}
	}
}
