/*
 * Maintains a tree of call-log types in PhoneLogType, where each row points to its parent through
 * ParentID. Types can be added, renamed, re-described, moved under another parent and marked
 * expired; Del removes only a type with no children. The list methods sort by ParentID and then
 * TypeID, so children of the same parent come out together.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 电话日志类型 (树形)
    /// </summary>
    public class PhoneLogType
    {
        public int Add(string typeName, string desp, int parentID)
        {
            // The returning clause makes the insert yield the new TypeID, which is converted and
            // returned.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("insert into PhoneLogType(TypeName, Desp, ParentID) values(@TypeName, @Desp, @ParentID) returning TypeID",
                SqlHelper.Param("@TypeName", typeName), SqlHelper.Param("@Desp", desp), SqlHelper.Param("@ParentID", parentID)));
        }

        public void Edit(int typeID, string typeName, bool isExpire)
        {
            // Sets the name and the expiry flag together; Rename and EditDesp each change a single
            // column.
            SqlHelper.ExecuteNonQuery("update PhoneLogType set TypeName = @TypeName, IsExpire = @IsExpire where TypeID = @TypeID",
                SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@TypeName", typeName), SqlHelper.Param("@IsExpire", isExpire));
        }

        public void Rename(int typeID, string typeName)
        {
            SqlHelper.ExecuteNonQuery("update PhoneLogType set TypeName = @TypeName where TypeID = @TypeID", SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@TypeName", typeName));
        }

        public void EditDesp(int typeID, string desp)
        {
            SqlHelper.ExecuteNonQuery("update PhoneLogType set Desp = @Desp where TypeID = @TypeID", SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@Desp", desp));
        }

        public SqlDataReader View(int typeID)
        {
            return SqlHelper.ExecuteReader("select TypeID, TypeName, Desp, ParentID, IsExpire from PhoneLogType where TypeID = @TypeID", SqlHelper.Param("@TypeID", typeID));
        }

        public string GetDesp(int typeID)
        {
            // Convert.ToString turns a null or DBNull result, such as an unknown TypeID or a null
            // Desp, into an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Desp from PhoneLogType where TypeID = @TypeID", SqlHelper.Param("@TypeID", typeID)));
        }

        /// <summary>
        /// 删除没有下级的类型
        /// </summary>
        public bool Del(int typeID)
        {
            // The not exists check turns the delete into a no-op for a type that still has
            // children. A false result means either that case or that TypeID does not exist.
            return SqlHelper.ExecuteNonQuery("delete from PhoneLogType t where TypeID = @TypeID and not exists(select 1 from PhoneLogType c where c.ParentID = t.TypeID)",
                SqlHelper.Param("@TypeID", typeID)) > 0;
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet("select TypeID, TypeName, ParentID, Desp, IsExpire from PhoneLogType order by ParentID, TypeID");
        }

        public DataSet ListValid()
        {
            // Expiry is tested row by row, so a type that is not itself expired is listed even
            // when its parent is expired.
            return SqlHelper.ExecuteDataSet("select TypeID, TypeName, ParentID, Desp, IsExpire from PhoneLogType where not IsExpire order by ParentID, TypeID");
        }

        public void UpdateParent(int typeID, int parentID)
        {
            // Moves the type together with its whole subtree, since its children keep pointing at
            // its TypeID.
            SqlHelper.ExecuteNonQuery("update PhoneLogType set ParentID = @ParentID where TypeID = @TypeID", SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@ParentID", parentID));
        }

        public DataSet Search(string name)
        {
            // name is wrapped in % for a substring match, so "call" matches "Recall". A null name
            // becomes "%%" and matches every non-null TypeName, and any % or _ inside name acts as
            // a wildcard.
            return SqlHelper.ExecuteDataSet("select TypeID, TypeName, ParentID, Desp, IsExpire from PhoneLogType where TypeName like @Name order by TypeID",
                SqlHelper.Param("@Name", "%" + name + "%"));
        }
    }
}
