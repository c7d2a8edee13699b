using System.Data;

using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.AfterSales
{
    /*
         * 自动算出差异。
         * 要在服务器执行差异算法，直接调用存储过程效率最高，不过差异表最后的数据类型不好用存储表达。只能用C#描述其逻辑。
         * 
         * 算法描述：
        1.  建临时表 
        2. 把应该退回的数据插入到临时表（正数到表A，负数到表B）。
        3. 把实际退回的数据插入到临时表（正数到表C，负数到表D）。
        4. 用应退的正数过滤实退中的负数到差异表，和应退负数过滤实退中的正数到差异表。即得退差表。 
        5. 剩余的应退正数，以正数装入差异表，剩余的实退负数以负数装入差异表。即得入差表。
        6. 统计差异表的记录数，更新退货主表的差异数量字段 
        7. 为差异表编号ID
        8. 差异表删除临时表

        退差标准应该是：应退明细 匹配所有 实退明细，物流订单号匹配，商品匹配，数量匹配正负。即物流宅配号和商品编码是退差的主要匹配基础。
        入差标准应该是：实退明细 匹配所有 应退明细，物流订单号匹配，商品匹配，数量匹配正负。即物流宅配号和商品编码是退差的主要匹配基础。  
        */
    public class ReturnDifference
    {
        private readonly Selnotec.ERP.DAL.Stock.Voucher.ReturnDifference dal = new Selnotec.ERP.DAL.Stock.Voucher.ReturnDifference();
        /// <summary>
        /// 分页信息
        /// </summary>
        protected PagingInfo mPage = new PagingInfo();
        /// <summary>
        /// 分页信息
        /// </summary>
        public PagingInfo PageInfo
        {
            get { return mPage; }
            set { mPage = value; }
        }

        /// <summary>
        /// 创建差异表的临时表
        /// </summary>
        public  void CreatTable()
        {
            dal.CreatTable();
        }
        /// <summary>
        /// 销毁临时表
        /// </summary>
        public void GcTable()
        {
            dal.GcTable();
        }
        /// <summary>
        /// 销毁TMP1,TMP2的数据
        /// </summary>
        public void ClearDiff(string returnsId)
        {
            dal.ClearDiff(returnsId);
        }
        /// <summary>
        /// 往差异计算的第1个临时表插入记录
        /// </summary>
        /// <param name="productCode">商品代码，可关联Product.Code</param>
        /// <param name="qty">数量（负数为退差）</param>
        /// <param name="price">标准单价</param>
        public  void InsertTmp1(string productCode, int qty, decimal price, int type)
        {
            dal.InsertTmp1(productCode, qty, price, type);
        }
        /// <summary>
        /// 往差异计算的第2个临时表插入记录
        /// </summary>
        /// <param name="productCode">商品代码，可关联Product.Code</param>
        /// <param name="qty">数量（负数为退差）</param>
        /// <param name="price">标准单价</param>
        public  void InsertTmp2(string productCode, int qty, decimal price, int type)
        {
            dal.InsertTmp2(productCode, qty, price,type);
        }

        /// <summary>
        /// 添加退货差异
        /// </summary>
        /// <param name="returnsId">退货单Id</param>
        /// <param name="returnType"></param>
        /// <returns></returns>
        public void AddDifference(string returnsId,int returnType)
        {
            dal.AddDifference(returnsId, returnType);
        }

        
        /// <summary>
        /// 分页查询退货差异表
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="conditionEx">退换标志查询条件</param>
        /// <returns></returns>
        public DataTable PagingByCondition(string condition,string conditionEx)
        {
            int records;
            int pages;
            DataSet ds = dal.PagingByCondition(condition,conditionEx, mPage.PageSize, mPage.PageNo, out records, out pages);
            mPage.Records = records;
            mPage.Pages = pages;
            return ds.Tables.Count> 0 ? ds.Tables[0]: null;
        }

        /// <summary>
        /// 查询退货差异表
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="conditionEx">退换标志查询条件</param>
        /// <returns></returns>
        public DataTable ExportByCondition(string condition,string conditionEx)
        {
            DataSet ds = dal.ExportByCondition(condition,conditionEx);
            return ds.Tables.Count> 0 ? ds.Tables[0]: null;
        }

        /// <summary>
        /// 获取最新的应该退回单
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public DataSet GetShouldReturn(string returnsCode, string acceptCode)
        {
            return dal.GetReturnDetail(returnsCode, acceptCode);
        }
        /// <summary>
        /// 将某差异表标记为已处理
        /// </summary>
        /// <param name="returnsId"></param>
        public void SetDifferenceComplete(string returnsId)
        {
            dal.SetDifferenceComplete(returnsId);
        }
        /// <summary>
        /// 将差异表差为已处理
        /// </summary>
        /// <param name="batchNo"></param>
        public void SetDifferenceCompleteByBatchNo(string batchNo)
        {
            dal.SetDifferenceCompleteByBatchNo(batchNo);
        }
    }
}
