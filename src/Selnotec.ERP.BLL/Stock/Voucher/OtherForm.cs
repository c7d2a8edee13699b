using System;
using System.Data;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.Common.Data;


namespace Selnotec.ERP.BLL.Stock.Voucher
{
    #region OtherForm 其它出入库单页
    /// <summary>
    /// 其它出入库单页
    /// </summary>
    public class OtherForm
    {
        /// <summary>
        /// 商品类型
        /// </summary>
        public enum ProductTypeEnum
        {
            /// <summary>
            /// 其它
            /// </summary>
            Other,
            /// <summary>
            /// 残次品
            /// </summary>
            Quality,
            /// <summary>
            /// 报损品
            /// </summary>
            Broken,
            /// <summary>
            /// 待维修
            /// </summary>
            WillRepair,
            /// <summary>
            /// 维修中
            /// </summary>
            Repairing
        };

        /// <summary>
        /// 出入库单据操作结果
        /// </summary>
        public enum ResultEnum
        {
            /// <summary>
            /// 未选择商品
            /// </summary>
            NoDetail = -6,
            /// <summary>
            /// 报损单没选择负责人
            /// </summary>
            NoForOrder = -5,
            /// <summary>
            /// 商品数量不对
            /// </summary>
            AmoutError = -4,
            /// <summary>
            /// 商品编号不存在
            /// </summary>
            ProductCodeError = -3,
            /// <summary>
            /// 库存不足
            /// </summary>
            NoQuality = -2,
            /// <summary>
            /// 仓库编号不存在
            /// </summary>
            HouseCodeError = -1,
            /// <summary>
            /// 其他原因失败
            /// </summary>
            Fail = 0,
            /// <summary>
            /// 成功
            /// </summary>
            Succ = 1,
        }

        /// <summary>
        /// Static, so one DAL instance serves all OtherForm objects.
        /// </summary>
        static Selnotec.ERP.DAL.Stock.Voucher.OtherForm dal = new Selnotec.ERP.DAL.Stock.Voucher.OtherForm();

        /// <summary>
        /// 记录分页信息
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();

        /// <summary>
        /// 记录分页信息
        /// </summary>
        public Selnotec.ERP.Common.Data.PagingInfo PageInfo
        {
            // Paging reads PageSize and PageNo from this object and writes Records and Pages back
            // into it. Two queries paged through one instance overwrite each other's totals.
            get { return mPage; }
            set { mPage = value; }
        }

        /// <summary>
        /// 创建出入库单
        /// </summary>
        /// <param name="ov"></param>
        /// <returns></returns>
        public ResultEnum Create(OtherVoucher ov)
        {
            // DAL codes from -6 to 1 map one to one onto ResultEnum. Any code outside that range
            // is reported as Fail.
            switch (dal.Create(ov))
            {
                case -6: return ResultEnum.NoDetail;
                case -5: return ResultEnum.NoForOrder;
                case -4: return ResultEnum.AmoutError;
                case -3: return ResultEnum.ProductCodeError;
                case -2: return ResultEnum.NoQuality;
                case -1: return ResultEnum.HouseCodeError;
                case 0: return ResultEnum.Fail;
                case 1: return ResultEnum.Succ;
                default: return ResultEnum.Fail;
            }
        }

        /// <summary>
        /// 取消出入库单
        /// </summary>
        /// <param name="otherCode"></param>
        public void Cancel(string otherCode)
        { 
            // An empty code is ignored. The DAL is not called and the caller gets no signal.
            if(string.IsNullOrEmpty(otherCode))return;
            dal.Cancel(otherCode);
        }

        /// <summary>
        /// 根据仓库编号得到能看到的单据类型
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataTable GetOtherTpyeByHouseCode(string houseCode)
        {
            // Only the first table of the result is returned.
            return dal.GetOtherTpyeByHouseCode(houseCode).Tables[0];
        }

        /// <summary>
        /// 查看单据
        /// </summary>
        /// <param name="otherCode"></param>
        public OtherVoucher View(string otherCode)
        {
            // An empty code yields null without a lookup.
            if (string.IsNullOrEmpty(otherCode)) return null;
            return dal.View(otherCode);
        }

        /// <summary>
        /// 按条件分页分页查询出入库单列表
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable Paging(string condition)
        {
            int totalRecords, totalPages;
            // Page size and number come from mPage. The totals come back through the out
            // parameters.
            DataSet ds = dal.Paging(condition, mPage.PageSize, mPage.PageNo, out totalRecords, out totalPages);
            // Stored so the caller can read the total records and pages from PageInfo after the
            // call.
            mPage.Records = totalRecords;
            mPage.Pages = totalPages;
            // Returns null when the DAL returns no table.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="aduiter"></param>
        /// <returns></returns>
        public void Aduit(string otherCode, string aduiter)
        {
            // Both the code and the auditor name are required. If either is empty, nothing happens
            // and nothing is reported.
            if (string.IsNullOrEmpty(otherCode)) return;
            if (string.IsNullOrEmpty(aduiter)) return;
            dal.Aduit(otherCode, aduiter);
        }

        /// <summary>
        /// 执行单据
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="executer"></param>
        /// <returns></returns>
        public ResultEnum Execute(string otherCode, string executer)
        {
            // A missing code or executor is reported as Fail without calling the DAL.
            if (string.IsNullOrEmpty(otherCode)) return ResultEnum.Fail;
            if (string.IsNullOrEmpty(executer)) return ResultEnum.Fail;
            // Only -2, -1, 0 and 1 are mapped here. Any other code, including -3 to -6 that Create
            // distinguishes, becomes Fail.
            switch (dal.Execute(otherCode, executer))
            {
                case -2: return ResultEnum.NoQuality;
                case -1: return ResultEnum.HouseCodeError;
                case 0: return ResultEnum.Fail;
                case 1: return ResultEnum.Succ;
                default: return ResultEnum.Fail;
            }
        }

        /// <summary>
        /// 获取出入库单详细信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <returns></returns>
        public DataTable GetDetail(string otherCode)
        {
            // An empty code gives null. Otherwise the first table is returned.
            if (string.IsNullOrEmpty(otherCode)) return null;
            return dal.GetDetail(otherCode).Tables[0];
        }

        /// <summary>
        /// 获取出入库单详细信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <returns></returns>
        public DataTable GetPrintDetail(string otherCode)
        {
            // Same rule as GetDetail: null for an empty code, otherwise the first table.
            if (string.IsNullOrEmpty(otherCode)) return null;
            return dal.GetPrintDetail(otherCode).Tables[0];
        }

        /// <summary>
        /// 查询出入库单
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="typeID"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="productCode"></param>
        /// <param name="isRepairing"></param>
        /// <returns></returns>
        public DataTable Search(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode, bool isRepairing)
        {
            DataSet ds = dal.Search(otherCode, houseCode, typeID, begin, end, productCode, isRepairing);
            // A null DataSet gives null. Otherwise the first table is returned.
            return ds == null ? null : ds.Tables[0];
        }

        /// <summary>
        /// 查询出入库单详细信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="typeID"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable SearchDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            DataSet ds = dal.SearchDetail(otherCode, houseCode, typeID, begin, end, productCode);
            return ds == null ? null : ds.Tables[0];
        }

        /// <summary>
        /// 查询出入库单统计信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="typeID"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable SumDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            DataSet ds = dal.SumDetail(otherCode, houseCode, typeID, begin, end, productCode);
            return ds == null ? null : ds.Tables[0];
        }
    }
    #endregion
}
