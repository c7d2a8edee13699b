/*
 * Maintains storehouse records and lists them. Every read reuses the FIELDS column list, and house
 * types are bound as short. ListAll and ListByType(byte) include cancelled houses, while the other
 * lists leave them out.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 库房
    /// </summary>
    public class Storehouse
    {
        /// <summary>
        /// The trailing space lets callers append "where ..." or "order by ..." directly.
        /// </summary>
        private const string FIELDS = "select HouseCode, ParentNo, HouseType, HouseName, Address, Postalcode, Manager, Phone, Fax, Email, IsCancelled from Storehouse ";

        public bool Add(string houseCode, string parentNo, byte houseType, string houseName, string address, string postalcode, string manager, string phone, string fax, string email)
        {
            // "on conflict do nothing" makes an insert that conflicts with an existing row return
            // false instead of throwing. A null in an optional field is stored as '', but
            // HouseName is not coalesced. IsCancelled is not written by this insert.
            return SqlHelper.ExecuteNonQuery("insert into Storehouse(HouseCode, ParentNo, HouseType, HouseName, Address, Postalcode, Manager, Phone, Fax, Email) " +
                "values(@HouseCode, coalesce(@ParentNo, ''), @HouseType, @HouseName, coalesce(@Address, ''), coalesce(@Postalcode, ''), coalesce(@Manager, ''), coalesce(@Phone, ''), coalesce(@Fax, ''), coalesce(@Email, '')) on conflict do nothing",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@ParentNo", parentNo), SqlHelper.Param("@HouseType", (short)houseType), SqlHelper.Param("@HouseName", houseName),
                SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode), SqlHelper.Param("@Manager", manager), SqlHelper.Param("@Phone", phone),
                SqlHelper.Param("@Fax", fax), SqlHelper.Param("@Email", email)) > 0;
        }

        public void Edit(string houseCode, string houseName, string address, string postalcode, string manager, string phone, string fax, string email)
        {
            // ParentNo, HouseType and IsCancelled are left unchanged. An unknown HouseCode updates
            // nothing, and no result is reported.
            SqlHelper.ExecuteNonQuery("update Storehouse set HouseName = @HouseName, Address = coalesce(@Address, ''), Postalcode = coalesce(@Postalcode, ''), Manager = coalesce(@Manager, ''), " +
                "Phone = coalesce(@Phone, ''), Fax = coalesce(@Fax, ''), Email = coalesce(@Email, '') where HouseCode = @HouseCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@HouseName", houseName), SqlHelper.Param("@Address", address), SqlHelper.Param("@Postalcode", postalcode),
                SqlHelper.Param("@Manager", manager), SqlHelper.Param("@Phone", phone), SqlHelper.Param("@Fax", fax), SqlHelper.Param("@Email", email));
        }

        /// <summary>
        /// 有库存或货位的库房不能删除
        /// </summary>
        public bool Delete(string houseCode)
        {
            // Returns false when the house has any Storage or Location rows, or does not exist.
            return SqlHelper.ExecuteNonQuery("delete from Storehouse where HouseCode = @HouseCode and not exists (select 1 from Storage where HouseCode = @HouseCode) " +
                "and not exists (select 1 from Location where HouseCode = @HouseCode)", SqlHelper.Param("@HouseCode", houseCode)) > 0;
        }

        public SqlDataReader View(string houseCode)
        {
            // The caller is responsible for disposing the returned reader.
            return SqlHelper.ExecuteReader(FIELDS + "where HouseCode = @HouseCode", SqlHelper.Param("@HouseCode", houseCode));
        }

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet(FIELDS + "order by HouseCode");
        }

        public DataSet ListValid()
        {
            return SqlHelper.ExecuteDataSet(FIELDS + "where not IsCancelled order by HouseCode");
        }

        public DataSet ListByType(byte houseType)
        {
            // Includes cancelled houses; ListByTypeNew is the variant that excludes them.
            return SqlHelper.ExecuteDataSet(FIELDS + "where HouseType = @HouseType order by HouseCode", SqlHelper.Param("@HouseType", (short)houseType));
        }

        /// <summary>
        /// 指定类型的未禁用库房
        /// </summary>
        public DataSet ListByTypeNew(byte houseType)
        {
            return SqlHelper.ExecuteDataSet(FIELDS + "where HouseType = @HouseType and not IsCancelled order by HouseCode", SqlHelper.Param("@HouseType", (short)houseType));
        }

        public DataTable ListByType(int[] houseTypes)
        {
            // Matches any of the given types and skips cancelled houses, sorted by type and then
            // by code. An empty array returns no rows.
            return SqlHelper.ExecuteDataTable(FIELDS + "where HouseType = any(@HouseTypes) and not IsCancelled order by HouseType, HouseCode", SqlHelper.Param("@HouseTypes", houseTypes));
        }

        public DataSet GetManageHousesEx(string employeeNo)
        {
            // Lists the non-cancelled houses the employee is linked to through StorehouseManager.
            // A house appears once for each matching manager row.
            return SqlHelper.ExecuteDataSet("select h.HouseCode, h.HouseName, h.HouseType, h.ParentNo from Storehouse h join StorehouseManager m on m.HouseCode = h.HouseCode " +
                "where m.EmployeeNo = @EmployeeNo and not h.IsCancelled order by h.HouseCode", SqlHelper.Param("@EmployeeNo", employeeNo));
        }

        /// <summary>
        /// 某人管理的样衣库及指定库房
        /// </summary>
        public DataSet GetManageHousesSample(string employeeNo, string houseCode)
        {
            // Restricted to houses this employee manages. Of those, it keeps the ones of HouseType
            // 4 plus the given houseCode.
            return SqlHelper.ExecuteDataSet("select h.HouseCode, h.HouseName, h.HouseType from Storehouse h join StorehouseManager m on m.HouseCode = h.HouseCode " +
                "where m.EmployeeNo = @EmployeeNo and not h.IsCancelled and (h.HouseType = 4 or h.HouseCode = @HouseCode) order by h.HouseCode",
                SqlHelper.Param("@EmployeeNo", employeeNo), SqlHelper.Param("@HouseCode", houseCode));
        }
    }
}
