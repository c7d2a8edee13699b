/*
 * Models one return-to-supplier voucher as a mutable object. Its fields are filled by the caller
 * or by View and then written through two per-instance data-layer objects, one for the header and
 * one for the lines. Add or Add1 creates the header and stores the voucher code the data layer
 * returns; AddDetail and AddBacktrackSyn use that code, so they must follow it. GetDetail or
 * GetDetailWithPos load the lines into DetailTable, and Confirm, Auditing and Cancel act on the
 * current code. The search and contract lookup methods take all their input as arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Stock.Voucher;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
	/// <summary>
	/// 退货单
	/// </summary>
	public class Backtrack
	{
		/// <summary>
		/// The header and detail data objects are held per instance, so each Backtrack carries its
		/// own pair.
		/// </summary>
		private Selnotec.ERP.DAL.Stock.Voucher.Backtrack mBacktrackData = new Selnotec.ERP.DAL.Stock.Voucher.Backtrack();
		private Selnotec.ERP.DAL.Stock.Voucher.BacktrackDetail mDetailData = new Selnotec.ERP.DAL.Stock.Voucher.BacktrackDetail();

		private string mBacktrackCode;
		private string mHouseCode;
		private int mSupplierID;
		private string mSupplierName;
		private string mFactoryID;
		private string mFactoryName;
		private string mBackAddress;
		/// <summary>
		///  备注
		/// </summary>
		private string mRemark;
		private string mMaker;
		private DateTime mCreateTime;
		private DateTime mPassTime;
		private string mManager;
		private string mHouseAdmin;
		private DateTime mAuditTime;
		private int mStatus;
		/// <summary>
		/// Filled only by GetDetail or GetDetailWithPos, and it has no setter. It stays null until
		/// one of them runs.
		/// </summary>
		private DataTable mDetailTable;
		//合同号 [正品合同号]
		private string contractCode;
        private string contractCodeFanKu;
        /// <summary>
        /// Defaults to 0. Add and Add1 send it as its text form, so an unset value goes out as "0".
        /// </summary>
        private int supplierIDFanKu = 0;
        private string supplierIDFanName = string.Empty;
		/// <summary>
		/// Numeric status codes: cancel is -1, orginal is 0, pass is 1 and checkout is 2. Status
		/// holds the raw int, not this enum.
		/// </summary>
		public enum BacktrackStatus{cancel = -1,orginal = 0,pass = 1,checkout = 2}

		private int payState = 0;

        private string backtrackType = string.Empty;

		public string BacktrackCode
		{
			get{return mBacktrackCode;}
			set{mBacktrackCode = value;}
		}

		public string HouseCode
		{
			get{return mHouseCode;}
			set{mHouseCode = value;}
		}

		public int SupplierID
		{
			get{return mSupplierID;}
			set{mSupplierID = value;}
		}

		public string SupplierName
		{
			get{return mSupplierName;}
			set{mSupplierName = value;}
		}

		public string FactoryID
		{
			get { return mFactoryID; }
			set { mFactoryID = value; }
		}

		public string FactoryName
		{
			get { return mFactoryName; }
			set { mFactoryName = value; }
		}

		public string BackAddress
		{
			get { return mBackAddress; }
			set { mBackAddress = value; }
		}

		public string Remark
		{
			get{return mRemark;}
			set{mRemark = value;}
		}

		public string Maker
		{
			get{return mMaker;}
			set{mMaker = value;}
		}

		public DateTime CreateTime
		{
			get{return mCreateTime;}
			set{mCreateTime = value;}
		}

		public DateTime PassTime
		{
			get{return mPassTime;}
			set{mPassTime = value;}
		}

		public string Manager
		{
			get{return mManager;}
			set{mManager = value;}
		}

		public string HouseAdmin
		{
			get{return mHouseAdmin;}
			set{mHouseAdmin = value;}
		}

		public DateTime AuditTime
		{
			get{return mAuditTime;}
			set{mAuditTime = value;}
		}

		public int Status
		{
			get{return mStatus;}
			set{mStatus = value;}
		}

		public DataTable DetailTable
		{
			get{return mDetailTable;}
		}

		/// <summary>
		/// 合同号 [正品合同号]
		/// </summary>
		public string ContractCode
		{
			get { return contractCode; }
			set { contractCode = value; }
		}

        /// <summary>
        /// A public property despite the m prefix. Add and Add1 read it instead of the field.
        /// </summary>
        public string mContractCodeFanKu
        {
            get { return contractCodeFanKu; }
            set { contractCodeFanKu = value; }
        }

        public int mSupplierIDFanKu
        {
            get { return supplierIDFanKu; }
            set { supplierIDFanKu = value; }
        }

        public string mSupplierIDFanName
        {
            get { return supplierIDFanName; }
            set { supplierIDFanName = value; }
        }

		/// <summary>
		/// 已结算状态
		/// </summary>
		public int PayState
		{
			get { return payState; }
			set { payState = value; }
		}

		/// <summary>
		/// 判断出库单是否已经退货
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public bool ExistsOutStock(string id)
		{
			return mBacktrackData.ExistsOutStock(id);
		}

		/// <summary>
		/// Asks the data layer for a code based on HouseCode, so HouseCode must be set first. The
		/// result overwrites any code already held.
		/// </summary>
		public void CrtBacktrackCode()
		{
			mBacktrackCode = mBacktrackData.CrtBacktrackCode(mHouseCode);
		}

		/// <summary>
		/// Sends the header fields, with the second contract's supplier ID converted to text, and
		/// replaces BacktrackCode with the code the data layer returns.
		/// </summary>
		public void Add()
		{
			mBacktrackCode =  mBacktrackData.Add(mHouseCode,mSupplierID,mRemark,mMaker,contractCode,mStatus,mFactoryID,mContractCodeFanKu,mSupplierIDFanKu.ToString());
		}
        /// <summary>
        /// 增加二次退供包括：在途退供，返库退供
        /// </summary>
        public void Add1()
        {
            // Same as Add, but it also sends the second supplier's name and BacktrackType. Both
            // start as string.Empty when they are not set.
            mBacktrackCode = mBacktrackData.Add(mHouseCode, mSupplierID, mRemark, mMaker, contractCode, mStatus, mFactoryID, mContractCodeFanKu, mSupplierIDFanKu.ToString(),mSupplierIDFanName,backtrackType);
        }
        public string BacktrackType
        {
            get
            {
                return backtrackType;
            }
            set
            {
                backtrackType = value;
            }
        }
		/// <summary>
		/// Writes one line under the current BacktrackCode, so Add, Add1 or View must supply the
		/// code first.
		/// </summary>
		public void AddDetail(BacktrackDetail de)
		{
			mDetailData.Add(mBacktrackCode,de.ProductCode,de.ProductName,de.Unit, de.Size, de.Quality,de.Broken,de.Unrepaired,de.UnitPrice, de.TaxRate);
		}

		/// <summary>
		/// 创建统退退供单包含的商品
		/// </summary>
		public void AddBacktrackSyn()
		{
			// Like AddDetail, this depends on BacktrackCode already being set.
			mDetailData.AddBacktrackSyn(mBacktrackCode);
		}

		public void GetDetail()
		{
			// Only the first table of the returned DataSet is kept.
			mDetailTable = mDetailData.ListByBacktrackCode(mBacktrackCode).Tables[0];
		}

		public DataTable GetDeatilByBacktrackCodes(List<string> pBacktrackCodes)
		{
			return mDetailData.GetDeatilByBacktrackCodes(pBacktrackCodes);
		}

		public void GetDetailWithPos()
		{
			mDetailTable = mDetailData.GetDetailWithPos(mBacktrackCode);
		}

		public void Cancel()
		{
			mBacktrackData.Cancel(mBacktrackCode);
		}

		public void Confirm()
		{
			// When no code is loaded the call simply returns, so nothing is confirmed and no error
			// reaches the caller.
			if (string.IsNullOrEmpty(mBacktrackCode))
			{
				return;
			}
			mBacktrackData.Confirm(mBacktrackCode,mManager);
		}

		public string Auditing()
		{ 
			// The data layer reports the outcome as an integer. Codes 0 to -3 become messages, and
			// any other value, positive ones included, gives an empty string.
			int ret = mBacktrackData.Auditing(mBacktrackCode, mHouseAdmin);
			string msg = "";
			switch (ret)
			{
				case 0:
                    msg = "已经提交过了";
					break;
				case -1:
					msg = "部分商品正品库存不足";
					break;
				case -2:
					msg ="部分商品待修理品库存不足";
					break;
				case -3:
					msg ="部分商品残品库存不足";
					break;
			}
			return msg;
		}

		public DataTable GetByStatus(int status, string employeeNo, List<string> houses)
		{
			return mBacktrackData.ListByStatus(status, employeeNo,houses);
		}

        public DataTable GetByStatus1(int status, string employeeNo)
        {
            return mBacktrackData.ListByStatus1(status, employeeNo);
        }

		public DataTable GetConfirmedByStoreHouse1(string backtrackCode, List<string> arrHouse, string specialHouse)
		{
			return mBacktrackData.GetConfirmedByStoreHouse1(backtrackCode, arrHouse, specialHouse);
		}

		public DataTable GetConfirmedByStoreHouse(string backtrackCode, List<string> arrHouse, string specialHouse)
		{
			return mBacktrackData.GetConfirmedByStoreHouse(backtrackCode, arrHouse,specialHouse);
		}

		public void View()
		{
			if (string.IsNullOrEmpty(mBacktrackCode))
			{
				return;
			}
			// The using block disposes the reader whether or not a row is found.
			using( IDataReader dr = mBacktrackData.View(mBacktrackCode))
			{
				if (dr.Read())
				{
					this.BacktrackCode = dr["BacktrackCode"].ToString();
					this.HouseCode = dr["HouseCode"].ToString();
					// SupplierID, CreateTime and Status are converted directly, so these columns
					// must hold values. PassTime and AuditTime fall back to DateTime.MinValue when
					// the database returns null.
					this.SupplierID = Convert.ToInt32(dr["SupplierID"]);
					this.mSupplierName = dr["SupplierName"].ToString();
					this.Remark = dr["Remark"].ToString();
					this.Maker = (dr["Maker"]).ToString();
					this.CreateTime = Convert.ToDateTime(dr["CreateTime"]);
					this.PassTime = dr["PassTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr["PassTime"]);
					this.Manager = (dr["Manager"]).ToString();
					this.HouseAdmin = dr["HouseAdmin"].ToString();
					this.AuditTime = dr["AuditTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr["AuditTime"]);
					this.Status = Convert.ToInt32(dr["Status"]);
					this.FactoryName = dr["FactoryName"].ToString();
					this.BackAddress = dr["BackAddress"].ToString();
					this.ContractCode = dr["ContractCode"].ToString();
				}
				else
				{
					// A missing row clears the code, so a caller can test BacktrackCode for empty
					// to learn that the voucher was not found. The other fields keep whatever
					// values they had before.
					mBacktrackCode=string.Empty;
				}
			}
		}

		public DataTable SearchOutStock(string backtrackCode, string houseCode, string byPeople, int supplierId, string employeeNO, DateTime beginTime, DateTime endTime, int payState,int backType, string contractId,out int amount,out decimal sum)
		{
			// Both dates are cut to whole days and the end moves to the next midnight, so a range
			// ending at 15:30 on some day covers that whole day. The row count and total come back
			// through the out parameters.
			return mBacktrackData.SearchOutStock(backtrackCode, houseCode, byPeople, supplierId, employeeNO, beginTime.Date, endTime.Date.AddDays(1), payState, backType,contractId, out amount, out sum).Tables[0];
		}

		public DataTable Search(string condition)
		{
			return mBacktrackData.Search(condition).Tables[0];
		}

		public bool IsRequireRatify(int supplierId, decimal returnSum)
		{
			return mBacktrackData.IsRequireRatify(supplierId, returnSum);
		}

        /// <summary>
        /// The same check as IsRequireRatify, routed to the data layer's FanKu variant. The price
        /// and tax-rate lookups below follow the same pairing of a normal and a FanKu version.
        /// </summary>
        public bool IsRequireRatifyFanKu(int supplierId, decimal returnSum)
        {
            return mBacktrackData.IsRequireRatifyFanKu(supplierId, returnSum);
        }

		public DataTable ExportDetail(string backtrackCode, string houseCode, string byPeople, int supplierID, string employeeNo, DateTime beginTime, DateTime endTime,	int payState, int backType, string contractId)
		{
			// Unlike SearchOutStock, this method passes the begin and end times to the data layer
			// without trimming them.
			return mBacktrackData.ExportDetail(backtrackCode, houseCode, byPeople, supplierID, employeeNo, beginTime, endTime, payState, backType, contractId);
		}

		public void UpdateContractCode(string backtrackCode, string newContractCode)
		{
			// Return codes -1, -2 and -3 become exceptions carrying their messages. Any other
			// value counts as success, and the method returns nothing.
			int ret = mBacktrackData.UpdateContractCode(backtrackCode, newContractCode);

			switch (ret)
			{
				case -1:
					throw new Exception("返厂单已结算，不能再修改合同号");
				case -2:
					throw new Exception("合同号不正确，或者不属于该供应商");
				case -3:
					throw new Exception("合同已结算完成，不能再使用");
				default:
					break;
			}
		}

		public DataSet GetProductCodeByContractCode(string contractId)
		{
			return mBacktrackData.GetProductCodeByContractCode(contractId);
		}

        public DataSet GetProductCodeByFanKuContractCode(string contractId)
        {
            return mBacktrackData.GetProductCodeByFanKuContractCode(contractId);
        }

		public DataSet GetUnitPriceByContractCodeSkuId(string contractId, string clothesCode)
		{
			return mBacktrackData.GetUnitPriceByContractCodeClothesCode(contractId, clothesCode);
		}

        public DataSet GetUnitPriceByFankuContractCodeSkuId(string contractId, string clothesCode)
        {
            return mBacktrackData.GetUnitPriceByFankuContractCodeClothesCode(contractId, clothesCode);
        }

		public decimal GetInTaxRateByContractCode(string contractId)
		{
			return mBacktrackData.GetInTaxRateByContractCode(contractId);
		}

        public decimal GetInTaxRateByFanKuContractCode(string contractId)
        {
            return mBacktrackData.GetInTaxRateByFanKuContractCode(contractId);
        }
	}
}
