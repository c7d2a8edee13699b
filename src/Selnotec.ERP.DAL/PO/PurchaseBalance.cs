/*
 * Stores purchase settlement lines and reads back those still waiting for a payment request, or
 * those already tied to one. Create inserts a whole batch and never sets PayInfoId, so new lines
 * start unlinked and show up in the contract and supplier queries. All three readers share one
 * column list and one row mapper, so their results have the same shape and are ordered by ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.DAL.PO
{
    /// <summary>
    /// 采购结算明细; 生成付款申请时记下 PayInfoId
    /// </summary>
    public class PurchaseBalance
    {
        /// <summary>
        /// Shared select prefix; each query appends its own where and order by clause after the
        /// trailing space.
        /// </summary>
        private const string Fields = "select ID, SupplierID, ContractCode, PurchaseCode, Money, PayInfoId from PurchaseBalanceDetail ";

        public void Create(List<PurchaseBalanceDetailInfo> details)
        {
            // Each property is gathered into its own array, and unnest zips the four arrays back
            // into rows by position, so every batch is a single insert. Element i of each array
            // belongs to details[i]. An empty list gives empty arrays and inserts nothing.
            SqlHelper.ExecuteNonQuery("insert into PurchaseBalanceDetail(SupplierID, ContractCode, PurchaseCode, Money) select * from unnest(@SupplierIDs, @ContractCodes, @PurchaseCodes, @Moneys)",
                SqlHelper.Param("@SupplierIDs", details.ConvertAll(delegate(PurchaseBalanceDetailInfo d) { return d.SupplierID; }).ToArray()),
                SqlHelper.Param("@ContractCodes", details.ConvertAll(delegate(PurchaseBalanceDetailInfo d) { return d.ContractCode; }).ToArray()),
                SqlHelper.Param("@PurchaseCodes", details.ConvertAll(delegate(PurchaseBalanceDetailInfo d) { return d.PurchaseCode; }).ToArray()),
                SqlHelper.Param("@Moneys", details.ConvertAll(delegate(PurchaseBalanceDetailInfo d) { return d.Money; }).ToArray()));
        }

        public IList<PurchaseBalanceDetailInfo> GetToNotice(string contractCode)
        {
            // Only unlinked lines (PayInfoId is null) are returned, so once a payment request is
            // recorded a line drops out of this list.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where ContractCode = @ContractCode and PayInfoId is null order by ID", SqlHelper.Param("@ContractCode", contractCode)));
        }

        public IList<PurchaseBalanceDetailInfo> GetToNoticeBySupplier(int supplierId)
        {
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierID = @SupplierID and PayInfoId is null order by ID", SqlHelper.Param("@SupplierID", supplierId)));
        }

        public IList<PurchaseBalanceDetailInfo> GetToNoticeByPayInfoId(int payInfoId)
        {
            // No null filter here: this reads back exactly the lines that a given payment request
            // claimed.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where PayInfoId = @PayInfoId order by ID", SqlHelper.Param("@PayInfoId", payInfoId)));
        }

        private static IList<PurchaseBalanceDetailInfo> ReadList(DataTable t)
        {
            List<PurchaseBalanceDetailInfo> list = new List<PurchaseBalanceDetailInfo>();
            foreach (DataRow row in t.Rows)
            {
                // A null PayInfoId becomes 0, so callers see 0 for "not yet linked". A null
                // ContractCode reads as an empty string through ToString.
                list.Add(new PurchaseBalanceDetailInfo { ID = (int)row["ID"], SupplierID = (int)row["SupplierID"], ContractCode = row["ContractCode"].ToString(), PurchaseCode = (string)row["PurchaseCode"],
                    Money = (decimal)row["Money"], PayInfoId = row["PayInfoId"] == DBNull.Value ? 0 : (int)row["PayInfoId"] });
            }
            return list;
        }
    }
}
