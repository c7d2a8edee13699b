/*
 * Handles one outbound stock voucher. Callers fill the properties, then Add sends them to the
 * data-layer OutStock object and stores the code it returns. Cancel and GetSendForm later use that
 * code to address the same voucher. Search and SearchByPage pass a caller-built condition string
 * straight through, and SearchByPage also writes the record and page totals back into the shared
 * PagingInfo. The remaining methods are thin pass-throughs for statistics and batch pick codes,
 * plus a static lookup from type number to display text.
 */
using System;
using System.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL;

namespace Selnotec.ERP.BLL.Stock.Voucher
{
    public class OutStock
    {
        /// <summary>
        /// Each OutStock instance owns its own data-layer object, and every database call below
        /// goes through it.
        /// </summary>
        private Selnotec.ERP.DAL.OutStock mOutStockData = new Selnotec.ERP.DAL.OutStock();
        /// <summary>
        /// 分页信息
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        public OutStock()
        { }

        #region - utils -

        /// <summary>
        /// OutTypeSet stores these numbers in mOutType and GetTypeName maps them back to text, so
        /// they must stay 0, 1 and 2 for the two to agree.
        /// </summary>
        public enum OutStockTypeEnum
        {
            normal = 0,    //销售发货
            change = 1,    //换货出库
            append = 2     //补发货
        }

        #endregion

        #region - fields -

        /// <summary>
        /// Empty until Add assigns the code returned by the data layer or a caller sets
        /// OutStockCode. Cancel and GetSendForm act on whatever value it holds, so one of those
        /// must happen first.
        /// </summary>
        private string mOutStockCode;
        /// <summary>
        /// 仓库编号
        /// </summary>
        private string mHousecode;
        /// <summary>
        /// Holds an OutStockTypeEnum value as a byte. It starts at 0, the normal type, if
        /// OutTypeSet is never called.
        /// </summary>
        private byte mOutType;
        /// <summary>
        /// 发货时间
        /// </summary>
        private DateTime mDayTime;
        /// <summary>
        /// 快递公司编号
        /// </summary>
        private int mExpressCompanyID;
        /// <summary>
        /// 快递公司名称
        /// </summary>
        private string mExpressCompany;
        /// <summary>
        /// 快递/物流站编号
        /// </summary>
        private int mExpressStationID;
        /// <summary>
        /// 制单人
        /// </summary>
        private string mInputMan;
        /// <summary>
        /// 是否已取消
        /// </summary>
        private bool mIsCancelled;

        /// <summary>
        /// 分页对象
        /// </summary>
        public PagingInfo PageInfo
        {
            get { return this.mPage; }
            set { this.mPage = value; }
        }
        public string OutStockCode
        {
            get { return mOutStockCode; }
            set { mOutStockCode = value; }
        }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string Housecode
        {
            get { return mHousecode; }
            set { mHousecode = value; }
        }
        public byte OutType
        {
            get { return mOutType; }
        }
        /// <summary>
        /// Write-only counterpart of OutType. For an int-backed enum, GetHashCode returns the
        /// underlying number, so change becomes the byte 1 and append becomes 2.
        /// </summary>
        public OutStockTypeEnum OutTypeSet
        {
            set { mOutType = (byte)value.GetHashCode(); }
        }
        /// <summary>
        /// 发货时间
        /// </summary>
        public DateTime DayTime
        {
            get { return mDayTime; }
            set { mDayTime = value; }
        }
        /// <summary>
        /// 快递公司编号
        /// </summary>
        public int ExpressCompanyID
        {
            get { return mExpressCompanyID; }
            set { mExpressCompanyID = value; }
        }
        /// <summary>
        /// 快递公司名称
        /// </summary>
        public string ExpressCompany
        {
            get { return mExpressCompany; }
            set { mExpressCompany = value; }
        }
        /// <summary>
        /// 快递/物流站编号
        /// </summary>
        public int ExpressStationID
        {
            get { return mExpressStationID; }
            set { mExpressStationID = value; }
        }
        /// <summary>
        /// 制单人
        /// </summary>
        public string InputMan
        {
            get { return mInputMan; }
            set { mInputMan = value; }
        }
        /// <summary>
        /// 是否已取消
        /// </summary>
        public bool IsCancelled
        {
            get { return mIsCancelled; }
            set { mIsCancelled = value; }
        }
        #endregion

        /// <summary>
        /// 新建
        /// </summary>
        public void Add()
        {
            // Only the house, type, express company and station IDs and the input man are sent.
            // DayTime, ExpressCompany and IsCancelled are not part of the insert. The returned
            // code replaces mOutStockCode.
            mOutStockCode = mOutStockData.Add(mHousecode, mOutType, mExpressCompanyID, mExpressStationID, mInputMan);
        }

        /// <summary>
        /// 取消出库单
        /// </summary>
        public void Cancel()
        {
            mOutStockData.Cancel(mOutStockCode);
        }

        /// <summary>
        /// 取发货单（发货单上的订单）
        /// </summary>
        /// <returns>发货单</returns>
        public DataTable GetSendForm()
        {
            // Builds a short-lived SendForm that carries only this voucher's code, and returns its
            // list for that code.
            return new Selnotec.ERP.BLL.Order.SendForm { OutStockCode = mOutStockCode }.ListByOutStockCode();
        }
        /// <summary>
        /// 根据条件查询出库单
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet Search(string condition)
        {
            return mOutStockData.SearchOutStock(condition);
        }
        /// <summary>
        /// 分页查询出库单
        /// </summary>
        public DataSet SearchByPage(string condition)
        {
            int recordCount;
            int pageCount;
            // PageSize and PageNo must be set on PageInfo before the call. The data layer reports
            // the totals through the out parameters.
            DataSet ds = mOutStockData.SearchByPage(condition, mPage.PageSize, mPage.PageNo, out recordCount, out pageCount);
            // Copying the totals back lets the caller drive paging controls from the same
            // PagingInfo instance after the query.
            mPage.Records = recordCount;
            mPage.Pages = pageCount;
            return ds;
        }
        /// <summary>
        /// 根据类型编号返回类型名称
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static string GetTypeName(int typeID)
        {
            string typeName = "";
            // Any number other than 0, 1 or 2 leaves the initial empty string, so an unknown type
            // shows as blank text rather than throwing.
            switch (typeID)
            {
                case 0:
                    typeName = "订单发货";
                    break;
                case 1:
                    typeName = "换货出库";
                    break;
                case 2:
                    typeName = "补发";
                    break;
            }
            return typeName;
        }

        /// <summary>
        /// 统计出库信息
        /// </summary>
        /// <param name="houseCode"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="orders"></param>
        /// <param name="products"></param>
        public void StatOrdersAndProducts(string houseCode, DateTime beginTime, DateTime endTime, out int orders, out int products)
        {
            mOutStockData.StatOrdersAndProducts(houseCode, beginTime, endTime, out orders, out products);
        }


        /// <summary>
        /// 取得批量拣货单号
        /// </summary>
        /// <param name="pHouseCode">库房编号</param>
        public string GetBatchPickCode(string pHouseCode)
        {
            return mOutStockData.GetBatchPickCode(pHouseCode);
        }
    }
}
