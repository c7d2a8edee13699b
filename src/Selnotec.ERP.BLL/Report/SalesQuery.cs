/*
 * Forwards sales and stock queries to the report data layer. The paged GetSalesInfo reads page
 * size and number from PageInfo and writes the total rows and pages back into it. Its export
 * overload takes the same inputs in a different order and returns without paging. Each mLoadData
 * method calls a different data-layer query with the same Hashtable of parameters. It returns
 * either that query's result or, if the query throws, the exception message as a string.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using Selnotec.ERP.DAL.Report;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using CommD = Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Report
{
    public class SalesQuery
	{       
        /// <summary>
        /// Report data-layer instance shared by every method of this object.
        /// </summary>
        private Selnotec.ERP.DAL.Report.Report dal = new Selnotec.ERP.DAL.Report.Report();
		
		/// <summary>
        /// 分页对象
        /// </summary>
        protected PagingInfo page = new PagingInfo();
		
        /// <summary>
        /// 分页
        /// </summary>
        public PagingInfo PageInfo
        {
            get { return page; }
            set { page = value; }
        }

	    /// <summary>
	    /// 查销售实时库存income
	    /// </summary>
	    /// <param name="strCondition">查询条件</param>
	    /// <param name="startDate"></param>
	    /// <param name="endDate"></param>
	    /// <param name="isCollect"></param>
        public DataTable GetSalesInfo(string startDate, string endDate, string strHouseCode, string strCondition, byte isCollect,
                                      out decimal sumForOrder, out decimal sumOrderTotal, out decimal SumPurchaseOnWay, out decimal SumRedeployQuantity, out decimal SumType)
        {
            int totalRows;
            int totalPages;
            // The five sums come straight from the data layer's out parameters and pass through to
            // the caller unchanged.
            DataSet ds = dal.GetSalesInfo(startDate, endDate, strHouseCode, strCondition, isCollect, page.PageSize, page.PageNo, out totalRows, out totalPages,
                                          out sumForOrder, out sumOrderTotal, out SumPurchaseOnWay, out SumRedeployQuantity, out SumType);
	        // Page totals are stored before the table is returned. A data set with no tables
	        // yields null.
	        page.Records = totalRows;
            page.Pages = totalPages;
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 查销售实时库存income导出
        /// </summary>
        /// <param name="strCondition">查询条件</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="isCollect"></param>
        public DataTable GetSalesInfo( string strCondition, byte isCollect, string startDate, string endDate, string houseCode)
        {           
            // The argument order differs from the paged overload: the condition and collect flag
            // come first, the house code last.
            DataSet ds = dal.GetSalesInfo(strCondition, isCollect, startDate, endDate,houseCode);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        #region 明细Worksheet
        /// <summary>
        /// 查询订单到人数据 3天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData(Hashtable hsParam)
        {
            // Any exception is caught and its Message is returned in place of the data. Callers
            // must therefore check whether the returned Object is a string before treating it as a
            // result.
            try
            {
                return dal.mGetSaleQuery(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 5天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData1(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery1; a failure comes back as the exception message.
                return dal.mGetSaleQuery1(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 7天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData2(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery2; a failure comes back as the exception message.
                return dal.mGetSaleQuery2(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 9天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData3(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery3; a failure comes back as the exception message.
                return dal.mGetSaleQuery3(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 12天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData4(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery4; a failure comes back as the exception message.
                return dal.mGetSaleQuery4(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 13天内
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData5(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery5; a failure comes back as the exception message.
                return dal.mGetSaleQuery5(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// 查询订单到人数据 14天以上
        /// </summary>
        /// <param name="hsParam">参数</param>
        /// <returns></returns>
        public Object mLoadData6(Hashtable hsParam)
        {
            try
            {
                // Calls mGetSaleQuery6; a failure comes back as the exception message.
                return dal.mGetSaleQuery6(hsParam);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        #endregion    
	}
}
