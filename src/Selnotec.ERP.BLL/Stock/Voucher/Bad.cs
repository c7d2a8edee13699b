/*
 * Business-layer wrapper around the data-layer damage voucher. Callers fill the properties and
 * then call Add or AddByUnitWork, which send a fixed subset of them and store the returned voucher
 * number in BadID. The search, export and query methods take their filters as parameters, so they
 * do not depend on the properties.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using Selnotec.ERP.DAL.Stock.Voucher;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.DAL.Product;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    /// <summary>
    /// 报残业务逻辑层
    /// </summary>
    public class Bad
    {
        /// <summary>
        /// One data-access instance shared by every instance method.
        /// </summary>
        private Selnotec.ERP.DAL.Stock.Voucher.Bad mBadData = new Selnotec.ERP.DAL.Stock.Voucher.Bad();

        #region 属性
        /// <summary>
        /// Filled by Add and AddByUnitWork from the data layer's return value.
        /// </summary>
        private string mBadID;
        /// <summary>
        /// 报残单号
        /// </summary>
        public string BadID
        {
            get
            {
                return mBadID;
            }
            set
            {
                mBadID = value;
            }
        }

        private string mHouseCode;
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string HouseCode
        {
            get
            {
                return mHouseCode;
            }
            set
            {
                mHouseCode = value;
            }
        }

        private string mMaker;
        /// <summary>
        /// 制单人
        /// </summary>
        public string Maker
        {
            get
            {
                return mMaker;
            }
            set
            {
                mMaker = value;
            }
        }

        /// <summary>
        /// Neither Add nor AddByUnitWork sends this value, and no method here fills it.
        /// </summary>
        private string mMakerName;
        /// <summary>
        /// 制单人仓库名称
        /// </summary>
        public string MakerName
        {
            get
            {
                return mMakerName;
            }
            set
            {
                mMakerName = value;
            }
        }

        private string mByPeople;
        /// <summary>
        /// 报残人
        /// </summary>
        public string ByPeople
        {
            get
            {
                return mByPeople;
            }
            set
            {
                mByPeople = value;
            }
        }

        /// <summary>
        /// Like MakerName, it is not sent by the Add methods and not filled by any method here.
        /// </summary>
        private string mByPeopleName;
        /// <summary>
        /// 报残人仓库名称
        /// </summary>
        public string ByPeopleName
        {
            get
            {
                return mByPeopleName;
            }
            set
            {
                mByPeopleName = value;
            }
        }

        /// <summary>
        /// Not passed to the Add methods, so any time stored for a new voucher comes from the data
        /// layer.
        /// </summary>
        private DateTime mOrderTime;
        /// <summary>
        /// 制单时间
        /// </summary>
        public DateTime OrderTime
        {
            get
            {
                return mOrderTime;
            }
            set
            {
                mOrderTime = value;
            }
        }

        private string mRemarks;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks
        {
            get
            {
                return mRemarks;
            }
            set
            {
                mRemarks = value;
            }
        }

        private string mReason;
        /// <summary>
        /// 报残原因
        /// </summary>
        public string Reason
        {
            get
            {
                return mReason;
            }
            set
            {
                mReason = value;
            }
        }

        private string mBurdeMan;
        /// <summary>
        /// 责任人
        /// </summary>
        public string BurdeMan
        {
            get
            {
                return mBurdeMan;
            }
            set
            {
                mBurdeMan = value;
            }
        }

        /// <summary>
        /// Uses the codes named by GetTypeName, 0 to 3, and is sent with the Add calls.
        /// </summary>
        private int mTypeID;
        /// <summary>
        /// 报残类型
        /// </summary>
        public int TypeID
        {
            get
            {
                return mTypeID;
            }
            set
            {
                mTypeID = value;
            }
        }

        /// <summary>
        /// Separate from Reason: the Add methods send Reason and never send this field.
        /// </summary>
        private string mBadReason;
        /// <summary>
        /// 报残原因
        /// </summary>
        public string BadReason
        {
            get
            {
                return mBadReason;
            }
            set
            {
                mBadReason = value;
            }
        }
        #endregion

        #region 逻辑处理
        /// <summary>
        /// [根据类型编号获得名称]
        /// </summary>
        /// <param name="id">类型编号</param>
        public static string GetTypeName(int id)
        {
            // Returns an empty string for any ID other than 0 through 3; for example, 2 gives the
            // damaged-goods repair name.
            string name = string.Empty;
            switch (id)
            {
                case 0:
                    name = "正品报残";
                    break;
                case 1:
                    name = "残品转正";
                    break;
                case 2:
                    name = "残品报修";
                    break;
                case 3:
                    name = "报修转正";
                    break;
            }
            return name;
        }

        /// <summary>
        /// [添加]
        /// </summary>
        public void Add()
        {
            // Sends the house, maker, reporter, remarks, reason, responsible person and type, then
            // stores the returned number so BadID identifies the new voucher.
            mBadID = mBadData.Add(mHouseCode, mMaker, mByPeople,
                mRemarks, mReason,  mBurdeMan, mTypeID);
        }
        public void AddByUnitWork()
        {
            // Same fields and the same BadID update as Add, but through the data layer's
            // unit-of-work variant.
            mBadID = mBadData.AddByUnitWork(mHouseCode, mMaker, mByPeople,
                mRemarks, mReason, mBurdeMan, mTypeID);
        }

        /// <summary>
        /// [查询]
        /// </summary>
        /// <param name="formNo">表头单号</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="byPeople">报残人</param>
        /// <param name="housecode">仓库</param>
        /// <param name="typeNo">报残类型</param>
        /// <param name="badType">残品原因</param>
        /// <param name="productCode">商品编码</param>
        public DataTable Search(
            string formNo, DateTime beginTime, DateTime endTime, string byPeople,
            string housecode, int typeNo, string badType, string productCode)
        {
            // Returns the first table directly and has no empty-result check, unlike
            // ReturnBrokenQuery.
            return mBadData.Search( 
                formNo, beginTime, endTime, byPeople,
                housecode, typeNo, badType, productCode).Tables[0];
        }

        /// <summary>
        /// 导出
        /// </summary>
        public DataTable Export(string formNo, DateTime beginTime, DateTime endTime, string byPeople,
            string housecode, int typeNo, string badReason, string productCode)
        {
            // Takes the same filters as Search, with badReason in place of badType, and returns
            // the data layer's table unchanged.
            return mBadData.Export(formNo, beginTime, endTime, byPeople,
                housecode, typeNo, badReason, productCode);
        }

        /// <summary>
        /// 根据商品编码查询报损产品
        /// </summary>
        /// <param name="clothesCode">商品编码</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="dtStart">开始时间</param>
        /// <param name="dtEnd">结束时间</param>
        public DataTable ReturnBrokenQuery(string clothesCode, string houseCode, DateTime dtStart, DateTime dtEnd)
        {
            DataSet ds = mBadData.ReturnBrokenQuery(clothesCode, houseCode, dtStart, dtEnd);
            // Returns null when the DataSet is null or has no tables, so callers must check for
            // null before reading rows.
            if (ds == null || ds.Tables.Count <= 0)
            {
                return null;
            }
            else
            {
                return ds.Tables[0];
            }
        }
        #endregion
    }
}
