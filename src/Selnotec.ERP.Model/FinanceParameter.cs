/*
 * Carries the criteria and output options for a finance query: a date range, warehouse, product,
 * supplier and other filters held as strings, three untyped extra values, the result names to run,
 * and whether and where to write XML. vProcName is a SortedList, so its entries come back ordered
 * by title, not by insertion.
 */
using System;
using System.Collections.Generic;

namespace Selnotec.ERP.Model
{
    /// <summary>
    /// 财务查询参数
    /// </summary>
    public class FinanceParameter
    {
        public string vAgeStyle { get; set; }

        public DateTime vBeginDate { get; set; }

        public DateTime vEndDate { get; set; }

        public string vHouseCode { get; set; }

        public string vNType { get; set; }

        public string vProductCode { get; set; }

        public string vSupplierId { get; set; }

        public string vSettlementTypeId { get; set; }

        public string vDeptCode { get; set; }

        public string vBrandCode { get; set; }

        public string vMonthNo { get; set; }

        public object vObligate_01 { get; set; }

        public object vObligate_02 { get; set; }

        public object vObligate_03 { get; set; }

        /// <summary>
        /// 结果表标题 -> 查询方法名
        /// </summary>
        public SortedList<string, string> vProcName { get; set; }

        /// <summary>
        /// 查询方法名 (基础信息)
        /// </summary>
        public string vTableName { get; set; }

        public string[] vPrimaryKey { get; set; }

        /// <summary>
        /// 导出 xml 的目录
        /// </summary>
        public string vSavePath { get; set; }

        /// <summary>
        /// Pairs with vSavePath, which names the export directory.
        /// </summary>
        public bool vOutputXml { get; set; }
    }
}
