/*
 * Writes and reads the lines of a send form. Product rows go in SendDetail and suit rows in
 * SendSuit, both keyed by SendCode. Add and AddSuit insert one row each, and Clear removes both
 * kinds for one send code. The remaining queries read SendDetail, some joined to SendForm, to list
 * or total what was sent.
 */
using System;
using System.Collections;
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 发货单明细及套装
    /// </summary>
    public class SendDetail
    {
        public void Add(string sendCode, string productCode, string productName, string unit, string size, int amount, decimal sellPrice, int premiumID, string suitCode, int suitRowNo)
        {
            // SuitCode and SuitRowNo are stored as given; they carry the same values that AddSuit
            // writes to SendSuit for that send code.
            SqlHelper.ExecuteNonQuery("insert into SendDetail(SendCode, ProductCode, ProductName, Unit, Size, Amount, SellPrice, PremiumID, SuitCode, SuitRowNo)"
                + " values(@SendCode, @ProductCode, @ProductName, @Unit, @Size, @Amount, @SellPrice, @PremiumID, @SuitCode, @SuitRowNo)",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Size", size), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@SellPrice", sellPrice), SqlHelper.Param("@PremiumID", premiumID),
                SqlHelper.Param("@SuitCode", suitCode), SqlHelper.Param("@SuitRowNo", suitRowNo));
        }

        public void AddSuit(string sendCode, int suitRowNo, string suitCode, string suitName, decimal vPrice, decimal price)
        {
            // One suit row per call; SuitRowNo is the value product rows of the same send code
            // carry in their SuitRowNo column.
            SqlHelper.ExecuteNonQuery("insert into SendSuit(SendCode, SuitRowNo, SuitCode, SuitName, VPrice, Price) values(@SendCode, @SuitRowNo, @SuitCode, @SuitName, @VPrice, @Price)",
                SqlHelper.Param("@SendCode", sendCode), SqlHelper.Param("@SuitRowNo", suitRowNo), SqlHelper.Param("@SuitCode", suitCode),
                SqlHelper.Param("@SuitName", suitName), SqlHelper.Param("@VPrice", vPrice), SqlHelper.Param("@Price", price));
        }

        public void Clear(string sendCode)
        {
            // Both tables are emptied for the send code in one command text, product rows first,
            // then suit rows.
            SqlHelper.ExecuteNonQuery("delete from SendDetail where SendCode = @SendCode; delete from SendSuit where SendCode = @SendCode", SqlHelper.Param("@SendCode", sendCode));
        }

        /// <summary>
        /// 仓库发出的某商品 (编号前缀) 明细, checkTime 时限定发货时间
        /// </summary>
        public DataSet ListDetailByCondition(string productCode, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            // The product code is a prefix: 'AB' matches 'AB01' and 'AB02', and a null code
            // becomes an empty prefix that matches every product. Send forms with negative status
            // are left out. When checkTime is false the time range is ignored; when true, End is
            // exclusive.
            return SqlHelper.ExecuteDataSet("select s.SendCode, s.FormCode, s.FormType, s.SendTime, d.ProductCode, d.ProductName, d.Size, d.Amount, d.SellPrice"
                + " from SendDetail d inner join SendForm s on s.SendCode = d.SendCode where s.HouseCode = @HouseCode and d.ProductCode like @ProductCode || '%' and s.Status >= 0"
                + " and (not @CheckTime or (s.SendTime >= @Begin and s.SendTime < @End)) order by s.SendTime, d.AutoID",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ProductCode", productCode ?? ""), SqlHelper.Param("@CheckTime", checkTime),
                SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 发货单上的商品合计
        /// </summary>
        public DataSet StatDetailBySendCodeArray(ArrayList sendCodes)
        {
            // The send codes are spliced into the SQL text by ValueArrayToQueryString. An empty
            // list becomes in (null), which matches no row instead of producing in (), which is
            // not valid SQL. Lines are merged across all listed forms per product and size, with
            // ProductName taken as the largest value.
            return SqlHelper.ExecuteDataSet("select ProductCode, max(ProductName) as ProductName, Size, sum(Amount) as Amount from SendDetail where SendCode in ("
                + (sendCodes.Count == 0 ? "null" : Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(sendCodes.ToArray())) + ") group by ProductCode, Size order by ProductCode, Size");
        }

        /// <summary>
        /// 订单最新一张未作废换货发货单的明细
        /// </summary>
        public DataSet GetLatestChangeOut(long formCode)
        {
            // The subquery picks the order's type 2 form with non-negative status, newest
            // CreateTime first and the larger SendCode on a tie. When the order has none, the
            // subquery is null and no detail row matches.
            return SqlHelper.ExecuteDataSet("select d.* from SendDetail d where d.SendCode = (select SendCode from SendForm where FormCode = @FormCode and FormType = 2 and Status >= 0 order by CreateTime desc, SendCode desc limit 1) order by d.AutoID",
                SqlHelper.Param("@FormCode", formCode));
        }

        public DataSet ListByChangeOut(string sendCode)
        {
            // Lines with the same product and size are summed into one row; when their sell prices
            // differ, the highest is shown.
            return SqlHelper.ExecuteDataSet("select ProductCode, max(ProductName) as ProductName, Size, sum(Amount) as Amount, max(SellPrice) as SellPrice from SendDetail where SendCode = @SendCode group by ProductCode, Size order by ProductCode, Size",
                SqlHelper.Param("@SendCode", sendCode));
        }
    }
}
