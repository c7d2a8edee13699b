/*
 * Stores and looks up the promotions applied to an order. The promotion list is split into
 * parallel arrays that PostgreSQL's unnest turns back into rows, so a whole list goes in with one
 * insert. ClearAndInsert prepends a delete to the same command so the stored set is replaced.
 */
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单参与的促销
    /// </summary>
    public class OrderPromotionData
    {
        /// <summary>
        /// unnest zips the three arrays position by position into rows, and p.* expands to id, name
        /// and discount in the same order as the column list. Each row is given the same FormCode.
        /// An empty list makes unnest return no rows, so nothing is inserted.
        /// </summary>
        private const string Insert0 = "insert into OrderPromotion(FormCode, PromotionID, PromotionName, Discount) select @FormCode, p.* from unnest(@Ids::varchar[], @Names::varchar[], @Discounts::numeric[]) p";

        private static object[] Params(long formCode, List<OrderPromotionInfo> list)
        {
            // Index i of all three arrays describes the same promotion; keeping them aligned is
            // what lets unnest rebuild each row correctly.
            string[] ids = new string[list.Count], names = new string[list.Count];
            decimal[] discounts = new decimal[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                ids[i] = list[i].PromotionId;
                names[i] = list[i].PromotionName;
                discounts[i] = list[i].Discount;
            }
            return new object[] { ids, names, discounts };
        }

        public void Insert(long formCode, List<OrderPromotionInfo> list)
        {
            object[] p = Params(formCode, list);
            SqlHelper.ExecuteNonQuery(Insert0, SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Ids", p[0]), SqlHelper.Param("@Names", p[1]), SqlHelper.Param("@Discounts", p[2]));
        }

        public void ClearAndInsert(long formCode, List<OrderPromotionInfo> list)
        {
            object[] p = Params(formCode, list);
            // The delete and the insert are sent as one command text, so the old promotions are
            // removed just before the new list is written.
            SqlHelper.ExecuteNonQuery("delete from OrderPromotion where FormCode = @FormCode; " + Insert0,
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@Ids", p[0]), SqlHelper.Param("@Names", p[1]), SqlHelper.Param("@Discounts", p[2]));
        }

        public bool IsAppliedPromotion(long formCode, string promotionId)
        {
            // Any matching row makes the scalar non-null; no match is treated as not applied.
            return SqlHelper.ExecuteScalar("select 1 from OrderPromotion where FormCode = @FormCode and PromotionID = @ID", SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@ID", promotionId)) != null;
        }

        public DataTable GetPromotionByFormCode(long formCode)
        {
            return SqlHelper.ExecuteDataTable("select PromotionID, PromotionName, Discount from OrderPromotion where FormCode = @FormCode order by PromotionID", SqlHelper.Param("@FormCode", formCode));
        }
    }
}
