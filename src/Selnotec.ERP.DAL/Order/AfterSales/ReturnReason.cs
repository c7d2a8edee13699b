/*
 * Maintains a three-level lookup of return reasons: product types in ReturnProductType, reason
 * categories per product type in ReturnReasonCategory, and single reasons in ReturnReason, which
 * carry a TypeID and an optional CategoryID. Product types are only flagged as deleted, while
 * categories and reasons are removed outright. Most string IDs go through Convert.ToInt32 before
 * binding, which throws FormatException on non-numeric text, while reason IDs are bound as the
 * strings given. The Validate methods check for duplicate names separately from the inserts, which
 * do no checking of their own.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退换原因: 商品类型, 原因大类, 原因
    /// </summary>
    public class ReturnReason
    {
        /// <summary>
        /// The reasons this class inserts get TypeID '0' (reasons under a category) or '1'
        /// (rejection reasons).
        /// </summary>
        public DataSet ListByTypeID(string typeID)
        {
            return SqlHelper.ExecuteDataSet("select ReasonID, TypeID, Reason, CategoryID from ReturnReason where TypeID = @TypeID order by ReasonID",
                SqlHelper.Param("@TypeID", typeID));
        }

        public DataTable GetAllProductTypes()
        {
            // Product types flagged IsDeleted are left out.
            return SqlHelper.ExecuteDataTable("select CodeNo, CodeName, Operator, UpdateTime from ReturnProductType where not IsDeleted order by CodeNo");
        }

        public DataTable GetAllReasonTypes()
        {
            // CodeNo is cast to text to compare with the ProductType column. Categories without a
            // matching type keep a null ProductTypeName. Deleted types still match here, because
            // there is no IsDeleted filter.
            return SqlHelper.ExecuteDataTable("select c.CategoryID, c.CategoryName, c.ProductType, t.CodeName as ProductTypeName from ReturnReasonCategory c " +
                "left join ReturnProductType t on t.CodeNo::varchar = c.ProductType order by c.CategoryID");
        }

        public void InsertNewProductType(string text, string oper)
        {
            // CodeNo and UpdateTime are not supplied by this insert.
            SqlHelper.ExecuteNonQuery("insert into ReturnProductType(CodeName, Operator) values(@CodeName, @Operator)",
                SqlHelper.Param("@CodeName", text), SqlHelper.Param("@Operator", oper));
        }

        public void InsertNewReasonType(string text, string productType)
        {
            // Duplicate names are not checked here; ValidateReasonCategoryExists does that
            // separately.
            SqlHelper.ExecuteNonQuery("insert into ReturnReasonCategory(CategoryName, ProductType) values(@CategoryName, @ProductType)",
                SqlHelper.Param("@CategoryName", text), SqlHelper.Param("@ProductType", productType));
        }

        public void InsertNewReasonDetail(string text, string categoryId)
        {
            // TypeID '0' marks reasons that belong to a category. categoryId must be numeric text.
            SqlHelper.ExecuteNonQuery("insert into ReturnReason(TypeID, Reason, CategoryID) values('0', @Reason, @CategoryID)",
                SqlHelper.Param("@Reason", text), SqlHelper.Param("@CategoryID", Convert.ToInt32(categoryId)));
        }

        /// <summary>
        /// 拒收原因不属于任何大类
        /// </summary>
        public void InsertNewRejectReasonDetail(string text)
        {
            // With no CategoryID, these rows never appear in GetDetailReasonsByReasonType.
            SqlHelper.ExecuteNonQuery("insert into ReturnReason(TypeID, Reason) values('1', @Reason)", SqlHelper.Param("@Reason", text));
        }

        public void UpdateProductType(string text, string oper, string codeNo)
        {
            // Stamps the operator and the update time along with the new name.
            SqlHelper.ExecuteNonQuery("update ReturnProductType set CodeName = @CodeName, Operator = @Operator, UpdateTime = getdate() where CodeNo = @CodeNo",
                SqlHelper.Param("@CodeName", text), SqlHelper.Param("@Operator", oper), SqlHelper.Param("@CodeNo", Convert.ToInt32(codeNo)));
        }

        public void UpdateReasonType(string text, string categoryId)
        {
            SqlHelper.ExecuteNonQuery("update ReturnReasonCategory set CategoryName = @CategoryName where CategoryID = @CategoryID",
                SqlHelper.Param("@CategoryName", text), SqlHelper.Param("@CategoryID", Convert.ToInt32(categoryId)));
        }

        public void UpdateReasonDetail(string reasonId, string reason)
        {
            // reasonId is bound as the given string, not converted.
            SqlHelper.ExecuteNonQuery("update ReturnReason set Reason = @Reason where ReasonID = @ReasonID",
                SqlHelper.Param("@Reason", reason), SqlHelper.Param("@ReasonID", reasonId));
        }

        /// <summary>
        /// 商品类型只作删除标记, 记下操作人
        /// </summary>
        public void DeleteProductType(string oper, string codeNo)
        {
            // Only flags the type as deleted, so categories that refer to it remain.
            SqlHelper.ExecuteNonQuery("update ReturnProductType set IsDeleted = true, Operator = @Operator, UpdateTime = getdate() where CodeNo = @CodeNo",
                SqlHelper.Param("@Operator", oper), SqlHelper.Param("@CodeNo", Convert.ToInt32(codeNo)));
        }

        /// <summary>
        /// 删除大类及其下的原因
        /// </summary>
        public void DeleteReasonType(string categoryId)
        {
            // Both deletes run in one batch, with the reasons removed first so that none is left
            // pointing at the deleted category.
            SqlHelper.ExecuteNonQuery("delete from ReturnReason where CategoryID = @CategoryID; delete from ReturnReasonCategory where CategoryID = @CategoryID",
                SqlHelper.Param("@CategoryID", Convert.ToInt32(categoryId)));
        }

        public void DeleteReasonDetail(string reasonId)
        {
            SqlHelper.ExecuteNonQuery("delete from ReturnReason where ReasonID = @ReasonID", SqlHelper.Param("@ReasonID", reasonId));
        }

        public DataTable GetReturnReasonsByProductType(string productType)
        {
            // productType is bound as text, matching the text ProductType column.
            return SqlHelper.ExecuteDataTable("select CategoryID, CategoryName, ProductType from ReturnReasonCategory where ProductType = @ProductType order by CategoryID",
                SqlHelper.Param("@ProductType", productType));
        }

        public DataTable GetDetailReasonsByReasonType(string categoryId)
        {
            // Returns only reasons that have this CategoryID, so rejection reasons are excluded.
            return SqlHelper.ExecuteDataTable("select ReasonID, Reason, CategoryID from ReturnReason where CategoryID = @CategoryID order by ReasonID",
                SqlHelper.Param("@CategoryID", Convert.ToInt32(categoryId)));
        }

        public DataTable GetDetailReasonByReasonId(string reasonId)
        {
            // TypeID is included so the caller can tell a rejection reason from a category reason.
            return SqlHelper.ExecuteDataTable("select ReasonID, TypeID, Reason, CategoryID from ReturnReason where ReasonID = @ReasonID",
                SqlHelper.Param("@ReasonID", reasonId));
        }

        public bool ValidateProductTypeExists(string text)
        {
            // Deleted types are ignored, so a name can be reused once its type is deleted.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnProductType where CodeName = @CodeName and not IsDeleted",
                SqlHelper.Param("@CodeName", text))) > 0;
        }

        public bool ValidateReasonCategoryExists(string productType, string text)
        {
            // The check applies within one product type, so the same category name may exist under
            // other types.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnReasonCategory where ProductType = @ProductType and CategoryName = @CategoryName",
                SqlHelper.Param("@ProductType", productType), SqlHelper.Param("@CategoryName", text))) > 0;
        }

        public bool ValidateReasonDetailExists(string categoryId, string text)
        {
            // The check applies within one category only.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from ReturnReason where CategoryID = @CategoryID and Reason = @Reason",
                SqlHelper.Param("@CategoryID", Convert.ToInt32(categoryId)), SqlHelper.Param("@Reason", text))) > 0;
        }
    }
}
