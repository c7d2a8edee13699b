/*
 * Maintains factories and their links to suppliers in the SupplierFactory table. A link is
 * soft-deleted by setting its Status to -1 and restored by setting it back to 0; it can also be
 * removed outright. Reads return either DataSets or Factory lists, with the list forms built by
 * ReadList and Read from the first table. Plain factory queries add a constant Status of 0 so the
 * same mapper works with and without a link row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Supplier;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 厂商及其与供应商的关系 (关系状态: 0 有效, -1 已删除)
    /// </summary>
    public class FactoryDal
    {
        /// <summary>
        /// Has no select keyword, so each query prepends it and appends its own Status column.
        /// </summary>
        private const string Fields = "f.FactoryID, f.FactoryName, f.BackAddress, f.LinkMan, f.Phone";

        public bool AddFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // on conflict do nothing makes an insert that clashes with an existing row affect zero
            // rows, so the method returns false instead of throwing.
            return SqlHelper.ExecuteNonQuery("insert into Factory(FactoryID, FactoryName, BackAddress, LinkMan, Phone) values(@FactoryID, @FactoryName, @BackAddress, @LinkMan, @Phone) on conflict do nothing",
                Params(factoryId, factoryName, backAddress, linkMan, phone)) > 0;
        }

        public void UpdateFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // No row changes if the factory Id does not exist.
            SqlHelper.ExecuteNonQuery("update Factory set FactoryName = @FactoryName, BackAddress = @BackAddress, LinkMan = @LinkMan, Phone = @Phone where FactoryID = @FactoryID",
                Params(factoryId, factoryName, backAddress, linkMan, phone));
        }

        public void DeleteFactory(string factoryId)
        {
            // Only the Factory row is deleted by this statement.
            SqlHelper.ExecuteNonQuery("delete from Factory where FactoryID = @FactoryID", SqlHelper.Param("@FactoryID", factoryId));
        }

        public Factory GetFactoryModel(string factoryId)
        {
            // The constant 0 as Status lets Read fill Status for a factory looked up without any
            // link.
            DataTable t = SqlHelper.ExecuteDataTable("select " + Fields + ", 0 as Status from Factory f where f.FactoryID = @FactoryID", SqlHelper.Param("@FactoryID", factoryId));
            return t.Rows.Count == 0 ? null : Read(t.Rows[0]);
        }

        /// <summary>
        /// 各条件为空时不参与过滤, 其余按包含匹配
        /// </summary>
        public DataSet SearchFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // Nulls are turned into empty strings before binding, and an empty value makes its
            // condition true, so only filled fields filter. For example, a name of 'ab' matches
            // 'xaby'. Percent and underscore in the input keep their like meaning.
            return SqlHelper.ExecuteDataSet("select " + Fields + ", 0 as Status from Factory f where (@FactoryID = '' or f.FactoryID like '%' || @FactoryID || '%') " +
                "and (@FactoryName = '' or f.FactoryName like '%' || @FactoryName || '%') and (@BackAddress = '' or f.BackAddress like '%' || @BackAddress || '%') " +
                "and (@LinkMan = '' or f.LinkMan like '%' || @LinkMan || '%') and (@Phone = '' or f.Phone like '%' || @Phone || '%') order by f.FactoryID",
                Params(factoryId ?? "", factoryName ?? "", backAddress ?? "", linkMan ?? "", phone ?? ""));
        }

        public IList<Factory> SearchFactoryList(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            return ReadList(SearchFactory(factoryId, factoryName, backAddress, linkMan, phone));
        }

        public DataSet GetFactoryBySupplierId(int supplierId)
        {
            // Lists linked factories of every link status, including soft-deleted ones at -1.
            return SqlHelper.ExecuteDataSet("select " + Fields + ", sf.Status from SupplierFactory sf join Factory f on f.FactoryID = sf.FactoryID where sf.SupplierID = @SupplierID order by f.FactoryID",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        public IList<Factory> GetFactoryListBySupplierId(int supplierId)
        {
            return ReadList(GetFactoryBySupplierId(supplierId));
        }

        public int SupplierFactoryIsExist(int supplierId, string factoryId)
        {
            // Counts only active links (Status 0).
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from SupplierFactory where SupplierID = @SupplierID and FactoryID = @FactoryID and Status = 0", Relation(supplierId, factoryId)));
        }

        public void AddSupplierFactory(int supplierId, string factoryId)
        {
            // Always inserts an active link, without first checking for an existing row.
            SqlHelper.ExecuteNonQuery("insert into SupplierFactory(SupplierID, FactoryID, Status) values(@SupplierID, @FactoryID, 0)", Relation(supplierId, factoryId));
        }

        public void DeleteSupplierFactory(int supplierId, string factoryId)
        {
            // Soft delete: the link row stays, with Status -1, so it can later be restored by
            // UpdateSupplierFactory.
            SqlHelper.ExecuteNonQuery("update SupplierFactory set Status = -1 where SupplierID = @SupplierID and FactoryID = @FactoryID", Relation(supplierId, factoryId));
        }

        public void DeleteSupplierFactoryRelation(int supplierId, string factoryId)
        {
            // Hard delete of the link row, unlike DeleteSupplierFactory.
            SqlHelper.ExecuteNonQuery("delete from SupplierFactory where SupplierID = @SupplierID and FactoryID = @FactoryID", Relation(supplierId, factoryId));
        }

        /// <summary>
        /// 关系存在时返回其状态 (已删除为 -1), 不存在返回 -2
        /// </summary>
        public int GetSupplierFactoryStatus(int supplierId, string factoryId)
        {
            // coalesce over the scalar subquery turns "no link" into -2. If more than one link row
            // matched, PostgreSQL would raise an error for the subquery.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select Status from SupplierFactory where SupplierID = @SupplierID and FactoryID = @FactoryID), -2)", Relation(supplierId, factoryId)));
        }

        public void UpdateSupplierFactory(int supplierId, string factoryId)
        {
            // Reactivates a link by setting its Status to 0, whatever its previous value was.
            SqlHelper.ExecuteNonQuery("update SupplierFactory set Status = 0 where SupplierID = @SupplierID and FactoryID = @FactoryID", Relation(supplierId, factoryId));
        }

        public IList<Factory> GetValidateFactory(int supplierId)
        {
            // Unlike GetFactoryListBySupplierId, only active links are returned.
            return ReadList(SqlHelper.ExecuteDataSet("select " + Fields + ", sf.Status from SupplierFactory sf join Factory f on f.FactoryID = sf.FactoryID where sf.SupplierID = @SupplierID and sf.Status = 0 order by f.FactoryID",
                SqlHelper.Param("@SupplierID", supplierId)));
        }

        public DataSet GetValidateFactoryDataSet(int supplierId)
        {
            return SqlHelper.ExecuteDataSet("select f.FactoryID, f.FactoryName from SupplierFactory sf join Factory f on f.FactoryID = sf.FactoryID where sf.SupplierID = @SupplierID and sf.Status = 0 order by f.FactoryID",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        /// <summary>
        /// SC投放: 显示名为 厂商Id-厂商名称
        /// </summary>
        public DataSet GetValidateFactoryDataSetEx(int supplierId)
        {
            // For example, FactoryID 'F01' with name 'North' is shown as 'F01-North'.
            return SqlHelper.ExecuteDataSet("select f.FactoryID, f.FactoryID || '-' || f.FactoryName as FactoryName from SupplierFactory sf join Factory f on f.FactoryID = sf.FactoryID where sf.SupplierID = @SupplierID and sf.Status = 0 order by f.FactoryID",
                SqlHelper.Param("@SupplierID", supplierId));
        }

        private static IList<Factory> ReadList(DataSet ds)
        {
            List<Factory> list = new List<Factory>();
            // Only the first table of the DataSet is read.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(Read(row));
            }
            return list;
        }

        private static Factory Read(DataRow row)
        {
            // FactoryID and FactoryName are cast directly and must be non-null. The other text
            // columns use ToString, which turns a database null into an empty string.
            // Convert.ToInt32 accepts Status whether it arrives as the constant or as the column.
            return new Factory { FactoryID = (string)row["FactoryID"], FactoryName = (string)row["FactoryName"], BackAddress = row["BackAddress"].ToString(),
                LinkMan = row["LinkMan"].ToString(), Phone = row["Phone"].ToString(), Status = Convert.ToInt32(row["Status"]) };
        }

        private static SqlParameter[] Params(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // Names match the placeholders in the insert, update and search statements.
            return new SqlParameter[] { SqlHelper.Param("@FactoryID", factoryId), SqlHelper.Param("@FactoryName", factoryName), SqlHelper.Param("@BackAddress", backAddress),
                SqlHelper.Param("@LinkMan", linkMan), SqlHelper.Param("@Phone", phone) };
        }

        private static SqlParameter[] Relation(int supplierId, string factoryId)
        {
            // Parameter pair shared by every SupplierFactory statement.
            return new SqlParameter[] { SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@FactoryID", factoryId) };
        }
    }
}
