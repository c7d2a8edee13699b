/*
 * Holds one address-book entry of a customer in private fields and maps it to the data layer's
 * Addressee object. Add, Edit and Delete send the current fields, while View fills them from one
 * reader row looked up by AddresseeID. ListByUserID builds a collection of new entries from the
 * rows for UserID. Callers set AddresseeID or UserID first, since each call reads that field as
 * its key.
 */
using System;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using DataProvider=Selnotec.ERP.DAL.Customer;
namespace Selnotec.ERP.BLL.Customer 
{
	/// <summary>
    /// 管理收件人表，记录客户的地址簿的属性与操作
    /// 现在送货上门的功能去掉了；页面上的地址栏称地址薄
	/// </summary>
	public class Addressee 
	{
		private int mAddresseeID;
		private int mUserID;
		/// <summary>
		/// Stored and read under the column named Addressee, which both View and ListByUserID copy
		/// back into this field.
		/// </summary>
		private string mAddresser;
		private string mCity;
		private string mProvince;
		private string mAddress;
		private string mPostalcode;
		private string mPhone;
		private string mMobilePhone;
		private string mEmail;
		private string mArea;
        private string mIM;
        #region 页面
        protected PagingInfo mPage = new PagingInfo();
        public PagingInfo PageInfo
        {
            get
            {
                return mPage;
            }
            set
            {
                mPage = value;
            }
        }
		#endregion
		
        /// <summary>
        /// Each entry gets its own data-layer object, including every entry created by
        /// ListByUserID.
        /// </summary>
        DataProvider.Addressee mAddresseeData = new DataProvider.Addressee();
        #region 属性
		public int AddresseeID
		{
			get { return mAddresseeID; }
			set { mAddresseeID = value; }
		}
		public int UserID
		{
			get { return mUserID; }
			set { mUserID = value; }
		}
		public string Addresser
		{
			get { return mAddresser; }
			set { mAddresser = value; }
		}
		public string City
		{
			get { return mCity; }
			set { mCity = value; }
		}
		public string Province
		{
			get { return mProvince; }
			set { mProvince = value; }
		}
		public string Address
		{
			get { return mAddress; }
			set { mAddress = value; }
		}
		public string Postalcode
		{
			get { return mPostalcode; }
			set { mPostalcode = value; }
		}
		public string Phone
		{
			get { return mPhone; }
			set { mPhone = value; }
		}
		public string MobilePhone
		{
			get { return mMobilePhone; }
			set { mMobilePhone = value; }
		}
		public string Email
		{
			get { return mEmail; }
			set { mEmail = value; }
		}
		public string Area
		{
			get { return mArea; }
			set { mArea = value; }
        }
        
        public string IM
		{
			get { return mIM; }
			set { mIM = value; }
		}
        #endregion

        #region 收件人的操作
        /// <summary>
        /// 增加收件人
        /// </summary>
        /// <returns></returns>
        public int Add()
		{
            // Sends every field except AddresseeID and returns the data layer's integer unchanged.
            // That result is not stored in AddresseeID, so a later Edit or Delete on this same
            // object needs the ID set by the caller.
            return mAddresseeData.Add(mUserID,mAddresser,mCity,mProvince,mAddress,mPostalcode,mPhone,mMobilePhone,mEmail,mIM,mArea);
		}
		public void Delete()
		{
			mAddresseeData.Delete(mAddresseeID);
		}
		public void Edit()
		{
            // Sends AddresseeID as the key together with all current fields, including any that
            // were never set on this object.
            mAddresseeData.Edit(mAddresseeID,mUserID,mAddresser,mCity,mProvince,mAddress,mPostalcode,mPhone,mMobilePhone,mEmail,mIM,mArea);                        
		}

        public int InsertDeliverInfoLog(int infoID, string infoType)
        {
            // A non-positive infoID returns 3 without calling the data layer; any other ID returns
            // the data layer's own result for the insert.
            if (infoID <= 0)
            {
                return 3;
            }
            return mAddresseeData.InsertDeliverInfoLog(infoID, infoType);
        }
		public void View()
		{
			using SqlDataReader dr= mAddresseeData.View(mAddresseeID);
			// Only the first row is read. With no matching row, every field, including
			// AddresseeID, keeps its previous value.
			if(dr.Read())
			{
				mAddresseeID = Convert.ToInt32(dr["AddresseeID"]);
				mUserID = Convert.ToInt32(dr["UserID"]);
				mAddresser = dr["Addressee"].ToString();
				mCity = dr["City"].ToString();
				mProvince = dr["Province"].ToString();
				mAddress = dr["Address"].ToString();
				mPostalcode = dr["Postalcode"].ToString();
				mPhone = dr["Phone"].ToString();
				mMobilePhone = dr["MobilePhone"].ToString();
				mEmail = dr["Email"].ToString();
                mIM = dr["IM"].ToString();
                mArea= dr["Area"].ToString();              
			}
			dr.Close();
			dr.Dispose();
		}
		/// <summary>
		/// 根据用户ID返回收件人的集合
		/// </summary>
		/// <returns></returns>
		public AddresseeCollection ListByUserID()
		{
			using SqlDataReader dr= mAddresseeData.ListByUserID(mUserID);
			AddresseeCollection ac = new AddresseeCollection();
			while(dr.Read())
			{
				Addressee a = new Addressee();
				// UserID is not copied onto the new entries, so each returned item has UserID 0.
				// An owner with no rows yields an empty collection.
				a.mAddresseeID = Convert.ToInt32(dr["AddresseeID"]);
				a.mAddresser = dr["Addressee"].ToString();
				a.mCity = dr["City"].ToString();
				a.mProvince = dr["Province"].ToString();
                a.mArea = dr["Area"].ToString();
				a.mAddress = dr["Address"].ToString();
				a.mPostalcode = dr["Postalcode"].ToString();
				a.mPhone = dr["Phone"].ToString();
				a.mMobilePhone = dr["MobilePhone"].ToString();
				a.mEmail = dr["Email"].ToString();
                a.mIM = dr["IM"].ToString();
				ac.Add(a);
			}
			dr.Close();
			dr.Dispose();
			return ac;
		}
		#endregion
	}
}
