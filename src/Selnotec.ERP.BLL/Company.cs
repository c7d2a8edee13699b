/*
 * Holds one company's details (id, name, address, postal code, phone, fax, email) as plain get/set
 * properties backed by private fields. It also lists every company through a data-access object.
 * ListAll does not read or set any of these properties; it returns whatever the data layer loads,
 * so an instance can be used just for listing.
 */
using System.Data;

namespace Selnotec.ERP.BLL
{
	/// <summary>
	/// Company 的摘要说明。
	/// </summary>
	public class Company
	{
		#region 私有变量
		private string mCompanyID;
		private string mCompanyName;
		private string mAddress;
		private string mPostalcode;
		private string mPhone;
		private string mFax;
		private string mEmail;
		/// <summary>
		/// Each Company instance creates its own data-access object when it is constructed, and
		/// ListAll always goes through that object.
		/// </summary>
		private DAL.Company mCompanyData = new DAL.Company();
		#endregion

		#region 属性
		//公司帐套代码
		public string CompanyID
		{
			//get取得属性值
			get
			{
				return mCompanyID;
			}

			//Set设置属性值
			set 
			{
				mCompanyID = value;
			}
		}
		//公司名称
		public string CompanyName
		{
			//get取得属性值
			get
			{
				return mCompanyName;
			}

			//Set设置属性值
			set 
			{
				mCompanyName = value;
			}
		}
		//地址
		public string Address
		{
			//get取得属性值
			get
			{
				return mAddress;
			}

			//Set设置属性值
			set 
			{
				mAddress = value;
			}
		}
		//邮政编码
		public string Postalcode
		{
			//get取得属性值
			get
			{
				return mPostalcode;
			}

			//Set设置属性值
			set 
			{
				mPostalcode = value;
			}
		}
		//电话号码
		public string Phone
		{
			//get取得属性值
			get
			{
				return mPhone;
			}

			//Set设置属性值
			set 
			{
				mPhone = value;
			}
		}
		//传真
		public string Fax
		{
			//get取得属性值
			get
			{
				return mFax;
			}

			//Set设置属性值
			set 
			{
				mFax = value;
			}
		}
		//E-Mail
		public string Email
		{
			//get取得属性值
			get
			{
				return mEmail;
			}

			//Set设置属性值
			set 
			{
				mEmail = value;
			}
		}
		#endregion

	    /// <summary>
	    /// 查询所有公司
	    /// </summary>
		/// <returns></returns>
		public DataTable ListAll()
		{
			// Only the first table of the returned DataSet is handed back, and any other tables
			// are dropped.
			return mCompanyData.ListAll().Tables[0];
		}

	}
}
