/*
 * Business-layer wrapper for scrap-order detail lines. Each instance holds one line's fields:
 * order number, product, quantity, unit, size and updater. It forwards reads, inserts, batch
 * inserts, clearing, stock-out and modification calls to its own ScrapDetailData object and
 * returns that layer's result unchanged. Callers either pass values explicitly or set the
 * properties first and then call the parameterless InsertScrapDetail.
 */
using System;
using Selnotec.ERP.DAL.Defective;
using System.Data;

namespace Selnotec.ERP.BLL.Defective
{
    public class ScrapDetail
    {
        #region Model
        private string _scrapNo;
        private string _productCode;
        private string _productName;
        private int _quality;
        private string _unit;
        private string _size;
        private string _updateBy;
        /// <summary>
        /// UpdateTime is held on the model, but neither InsertScrapDetail overload passes it on.
        /// </summary>
        private DateTime _updateTime;
        public string ScrapNo
        {
            set { _scrapNo = value; }
            get { return _scrapNo; }
        }
        public string ProductCode
        {
            set { _productCode = value; }
            get { return _productCode; }
        }
        public string ProductName
        {
            set { _productName = value; }
            get { return _productName; }
        }
        public int Quality
        {
            set { _quality = value; }
            get { return _quality; }
        }
        public string Unit
        {
            set { _unit = value; }
            get { return _unit; }
        }
        public string Size
        {
            set { _size = value; }
            get { return _size; }
        }
        public string UpdateBy
        {
            set { _updateBy = value; }
            get { return _updateBy; }
        }
        public DateTime UpdateTime
        {
            set { _updateTime = value; }
            get { return _updateTime; }
        }
        #endregion Model

        /// <summary>
        /// Each ScrapDetail creates its own data-access object, so instances share no state.
        /// </summary>
        ScrapDetailData _scrapDetailData = new ScrapDetailData();

        public DataTable GetDetailbyScrapID(string scrapId)
        {
            // Only the first table of the returned DataSet is handed back; any further tables are
            // dropped.
            return _scrapDetailData.GetDetailbyScrapID(scrapId).Tables[0];
        }

        public bool InsertScrapDetail(string scrapNo, string productCode, string productName, int quality, string unit, string size, string updateBy)
        {
            return _scrapDetailData.InsertScrapDetail(scrapNo, productCode, productName, quality, unit, size, updateBy);
        }

        /// <summary>
        /// Reads the current property values, so ScrapNo, ProductCode, ProductName, Quality, Unit,
        /// Size and UpdateBy must be set before calling. Unset strings go through as null and
        /// Quality as 0.
        /// </summary>
        public bool InsertScrapDetail()
        {
            return _scrapDetailData.InsertScrapDetail(ScrapNo, ProductCode, ProductName, Quality, Unit, Size, UpdateBy);
        }

        public bool InsertScrapDetailBatch(string scrapNo, string updateBy)
        {
            return _scrapDetailData.InsertScrapDetailBatch(scrapNo, updateBy);
        }

        public bool ClearScrapDetail(string scrapNo)
        {
            return _scrapDetailData.ClearScrapDetail(scrapNo);
        }

        /// <summary>
        /// Stock-out for one product of a scrap order; OutStockBatch below does it for the whole
        /// order by number alone. Both pass the caller's ip through to the data layer.
        /// </summary>
        public bool OutStock(string scrapNo, string productCode, int amount, string ip)
        {
            return _scrapDetailData.OutStock(scrapNo, productCode, amount, ip);
        }

        public bool OutStockBatch(string scrapNo, string ip)
        {
            return _scrapDetailData.OutStockBatch(scrapNo, ip);
        }

        /// <summary>
        /// Forwards to the data layer's ScrapReject with the same three arguments.
        /// </summary>
        public bool ScrapAddBrokenOnWay(string scrapNo, string productCode, int amount)
        {
            return _scrapDetailData.ScrapReject(scrapNo, productCode, amount);
        }

        public bool ScrapDetailModify(string scrapNo, string productCode, int quality)
        {
            return _scrapDetailData.ScrapDetailModify(scrapNo, productCode, quality);
        }

        /// <summary>
        /// 将报废明细导入到变更报废单中
        /// </summary>
        /// <param name="scrapID">报废单号</param>
        /// <returns>true or false</returns>
        public bool GetDetailbyScrapIDForModify(string scrapID)
        {
            return _scrapDetailData.UpdateModifyByDetail(scrapID);
        }

        /// <summary>
        /// 删除报废变更单的日志
        /// </summary>
        /// <param name="scrapID">报废单号</param>
        /// <param name="productCode">商品代码</param>
        /// <returns>true or false</returns>
        public bool DeleteDetailModify(string scrapID, string productCode)
        {
            return _scrapDetailData.DeleteDetailModify(scrapID, productCode);
        }

        /// <summary>
        /// Same parameter list as the explicit InsertScrapDetail, but writes through the data
        /// layer's InsertDetailModify for the modification order.
        /// </summary>
        public bool InsertDetailModify(string scrapNo, string productCode, string productName, int quality, string unit, string size, string updateBy)
        {
            return _scrapDetailData.InsertDetailModify(scrapNo, productCode, productName, quality, unit, size, updateBy);
        }

    }
}
