/*
 * Edits and lists warehouses through a per-instance DAL object. The instance fields hold one
 * warehouse record: Add and Edit send them to the DAL, and View fills them back from a reader.
 * List methods turn EnumHouseType values into the numeric codes the DAL expects. Static helpers
 * derive related warehouse codes by keeping the first two characters of a code and appending a
 * fixed suffix.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL;

namespace Selnotec.ERP.BLL
{
	/// <summary>
	/// 库房编辑
	/// </summary>
	public class Storehouse
	{
		Selnotec.ERP.DAL.Storehouse mStorehouseData = new Selnotec.ERP.DAL.Storehouse();

		private string mHouseCode;
		private string mParentNo;
		private byte mHouseType;
		private string mHouseName;
		private string mAddress;
		private string mPostalcode;
		private string mManager;
		private string mPhone;
		private string mFax;
		private string mEmail;
		private bool mIsCancelled;
        #region 库类型定义
        /// <summary>
        /// Underlying values run 0 to 4 in this order, so big is 0, small is 1, low is 2, material
        /// is 3 and sample is 4.
        /// </summary>
        public enum EnumHouseType
        {
            big,
            small,
            low,
            material,
            sample
        }
        #endregion
        #region 工作项类型定义
        /// <summary>
        /// Explicit values 0 to 4 for the product state categories.
        /// </summary>
        public enum EnumProductType
        {
            Other=0,
            Quality=1,   
            Broken=2,    
            WillRepair=3,
            Repairing=4
        }
        #endregion
        /// <summary>
        /// 添加库房
        /// </summary>
        public bool Add()
        {
            // Sends all record fields except IsCancelled and returns the DAL's success flag.
            return mStorehouseData.Add(mHouseCode, mParentNo, mHouseType, mHouseName, mAddress, mPostalcode, mManager, mPhone, mFax, mEmail);
        }
		/// <summary>
		/// 编辑库房
		/// </summary>
		public void Edit()
		{
			// ParentNo and HouseType are not sent, so Edit leaves them unchanged.
			mStorehouseData.Edit(mHouseCode,mHouseName,mAddress,mPostalcode,mManager,mPhone,mFax,mEmail);
		}
        /// <summary>
        /// 删除库房
        /// </summary>
        public bool Delete(string houseCode)
        {
            return mStorehouseData.Delete(houseCode);
        }
		/// <summary>
		/// 查看库房资料
		/// </summary>
		public void View()
		{
			SqlDataReader reader = mStorehouseData.View(mHouseCode);
			// Only the first row is read. If there is no row, every property keeps its previous
			// value.
			if(reader.Read())
			{
				this.HouseCode = reader["HouseCode"].ToString();
				this.ParentNo = reader["ParentNo"].ToString();
				this.HouseType = Convert.ToByte(reader["HouseType"]);
				this.HouseName = reader["HouseName"].ToString();
				this.Address = reader["Address"].ToString();
				this.Postalcode = reader["Postalcode"].ToString();
				this.Manager = reader["Manager"].ToString();
				this.Phone = reader["Phone"].ToString();
				this.Fax = reader["Fax"].ToString();
				this.Email = reader["Email"].ToString();
				this.IsCancelled = Convert.ToBoolean(reader["IsCancelled"]);
			}
			// The reader is closed and disposed here only after the row has been read.
			reader.Close();
            reader.Dispose();
		}
		/// <summary>
		/// 获取库房资料列表
		/// </summary>
		/// <returns></returns>
		public DataSet ListAll()
		{
			return mStorehouseData.ListAll();
		}
        public DataTable ListValid()
        {
            // Only the first table of the DAL's DataSet is returned.
            return mStorehouseData.ListValid().Tables[0];
        }

        public DataTable ListBig()
        {
            return ListByType(EnumHouseType.big);
        }
        public DataTable ListSmall()
        {
            return ListByType(EnumHouseType.small);
        }
        public DataTable ListSmallNew()
        {
            return ListByTypeNew(EnumHouseType.small);
        }
        public DataTable ListLow()
        {
            return ListByType(EnumHouseType.low);
        }


        /// <summary>
        /// 获取指定类型的库房
        /// </summary>
        /// <param name="houseType">库房类型</param>
        /// <returns></returns>
        public DataTable ListByType(EnumHouseType houseType)
        {
            // The enum's underlying value becomes the byte type code, so ListSmall sends 1.
            return mStorehouseData.ListByType((byte)houseType.GetHashCode()).Tables[0];
        }
        public DataTable ListByTypeNew(EnumHouseType houseType)
        {
            return mStorehouseData.ListByTypeNew((byte)houseType.GetHashCode()).Tables[0];
        }

        /// <summary>
        /// 获取指定多种类型的库房（Table中暂时不包含合作供应商及样衣库房）
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        public DataTable ListByType(EnumHouseType[] types)
        {
            // Converts each enum to its int value, in the same order, for the DAL's array
            // overload. That overload's result is returned as is.
            int length = types.Length;
            int[] typeInt = new int[length];
            for (int i = 0; i < length; i++)
            {
                typeInt[i] = types[i].GetHashCode();
            }
            return mStorehouseData.ListByType(typeInt);
        }

        /// <summary>
        /// 获取某人有管理权限的库房的列表
        /// </summary>
        /// <param name="employeeNo">某人的工号</param>
        /// <returns></returns>
        public DataTable GetManageHouses(string employeeNo)
        {
            return mStorehouseData.GetManageHousesEx(employeeNo).Tables[0];
        }

        public DataTable GetManageByType(string employeeNo, EnumHouseType houseType)
        {
            DataTable dt = GetManageHouses(employeeNo);
            // The filter picks rows whose type is not the wanted one, for example "houseType<>1"
            // for small. Removing them leaves only the matching warehouses in the same table.
            DataRow[] rows = dt.Select("houseType<>" + houseType.GetHashCode());
            foreach (DataRow row in rows)
            {
                // Rows are removed by iterating the array from Select, not dt.Rows, so the
                // collection being changed is not the one being enumerated.
                dt.Rows.Remove(row);
            }
            return dt;
        }

        public DataTable GetManageByCode(string employeeNo, string houseCode)
        {
            DataTable dt = GetManageHouses(employeeNo);
            // Same in-place filtering as GetManageByType, keyed on the house code given as a
            // quoted string literal.
            DataRow[] rows = dt.Select("houseCode<>'" + houseCode + "'");
            foreach (DataRow row in rows)
            {
                dt.Rows.Remove(row);
            }
            return dt;
        }
        public DataTable GetManageHousesSample(string employeeNo, string housecode)
        {
            return mStorehouseData.GetManageHousesSample(employeeNo, housecode).Tables[0];
        }

        /// <summary>
        /// 由当前库代码获取关联的大仓库代码
        /// </summary>
        /// <param name="myNo">当前库代码</param>
        /// <returns></returns>
        public static string GetRelBigNo(string myNo)
        {
            // The code needs at least two characters. "1203" becomes "12" + "00" = "1200".
            return myNo.Substring(0, 2) + SUFFIX_BIG;
        }
        /// <summary>
        /// 由当前库代码获取关联的小仓库代码
        /// </summary>
        /// <param name="myNo">当前库代码</param>
        /// <returns></returns>
        public static string GetRelSmallNo(string myNo)
        {
            // "1203" becomes "1201", which is the small warehouse of the same two-character
            // prefix.
            return myNo.Substring(0, 2) + SUFFIX_SMALL;
        }
        /// <summary>
        /// Suffixes that pair with the first two characters of a code to form its big, small and
        /// low-priced warehouse codes.
        /// </summary>
        public const string SUFFIX_BIG = "00";
        public const string SUFFIX_SMALL = "01";
        public const string SUFFIX_LOW_PRICED = "02";

        /// <summary>
        /// 由当前库代码获取关联的低价商品库代码
        /// </summary>
        /// <param name="houseCode">当前库代码</param>
        /// <returns></returns>
        public static string GetRelLowHouse(string houseCode)
        {
            // "1203" becomes "1202", the low-priced warehouse for that prefix.
            return houseCode.Substring(0, 2) + SUFFIX_LOW_PRICED;
        }

		#region 属性
		/// <summary>
		/// 仓库代码
		/// </summary>
		public string HouseCode
		{
			set{ mHouseCode = value; }
			get{ return mHouseCode; }
		}
		/// <summary>
		/// 隶属仓库代码
		/// </summary>
		public string ParentNo
		{
			set{ mParentNo = value; }
			get{ return mParentNo; }
		}
		/// <summary>
		/// 仓库形态
		/// </summary>
		public byte HouseType
		{
			set{ mHouseType = value; }
			get{ return mHouseType; }
		}
		/// <summary>
		/// 库房名称
		/// </summary>
		public string HouseName
		{
			set{ mHouseName = value; }
			get{ return mHouseName; }
		}
		/// <summary>
		/// 仓库地址
		/// </summary>
		public string Address
		{
			set{ mAddress = value; }
			get{ return mAddress; }
		}
		/// <summary>
		/// 邮编
		/// </summary>
		public string Postalcode
		{
			set{ mPostalcode = value; }
			get{ return mPostalcode; }
		}
		/// <summary>
		/// 仓库负责人姓名
		/// </summary>
		public string Manager
		{
			set{ mManager = value; }
			get{ return mManager; }
		}
		/// <summary>
		/// 电话
		/// </summary>
		public string Phone
		{
			set{ mPhone = value; }
			get{ return mPhone; }
		}
		/// <summary>
		/// 传真
		/// </summary>
		public string Fax
		{
			set{ mFax = value; }
			get{ return mFax; }
		}
		/// <summary>
		/// 电子邮件
		/// </summary>
		public string Email
		{
			set{ mEmail = value; }
			get{ return mEmail; }
		}
		/// <summary>
		/// 已经被禁用
		/// </summary>
		public bool IsCancelled
		{
			set{ mIsCancelled = value; }
			get{ return mIsCancelled; }
		}
		#endregion
	}
}
