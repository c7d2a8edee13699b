/*
 * Reads and writes purchase line items in PurchaseDetail. Each line is keyed by PurchaseCode plus
 * ProductCode, and every statement goes through SqlHelper with named parameters. The single-line
 * writers change one line per call. UpdateDataTable and UpdatePurchaseDetail walk an edited
 * DataTable and write each affected row inside one unit of work from Unit(). Most reads build on
 * one of three shared SQL prefixes, Lines, WithStock or Multi, and each caller appends its own
 * where, group and order clauses. ByProduct is the shared query behind the bar-code and
 * product-code lookups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Common;
using Selnotec.Domain.Repository;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 进货单明细
    /// </summary>
    public class PurchaseDetail
    {
        /// <summary>
        /// Joins each line to its purchase header. The text ends with a space and has no where
        /// clause, so ListByCondition, SendPurchaseDetail and ByProduct can append their own joins
        /// and filters. BrokenAmount is aliased to Broken, which is the same column name
        /// UpdateDataTable reads back.
        /// </summary>
        private const string Lines = "select p.PurchaseCode, p.HouseCode, p.SupplierID, p.SupplierName, p.Status, p.CreateTime, p.StoreTime, d.ProductCode, d.ProductName, d.Unit, d.Size, d.Amount, d.Quality, " +
            "d.BrokenAmount as Broken, d.Unrepaired, d.UnitPrice, d.TaxRate from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode ";
        private const string WithStock = "select d.*, d.BrokenAmount as Broken, s.Quality as StorageQuality, s.Broken as StorageBroken, s.Unrepaired as StorageUnrepaired, s.QualityPos, s.BrokenPos " +
            "from PurchaseDetail d join Purchase p on p.PurchaseCode = d.PurchaseCode left join Storage s on s.HouseCode = p.HouseCode and s.ProductCode = d.ProductCode where d.PurchaseCode = @Code ";
        /// <summary>
        /// Per-line totals from PurchasePlus rows. QualityAmount and BrokenAmount sum x.Amount
        /// split by IsQuality, with coalesce giving 0 when a line has no rows. Locations joins
        /// HouseCode:LocationNo pairs in ID order. Example: rows (A, 1, amount 3, quality) and (B,
        /// 2, amount 2, not quality) give 3, 2 and "A:1,B:2". Callers must add the group by on
        /// d.PurchaseCode, d.ProductCode.
        /// </summary>
        private const string Multi = "select d.PurchaseCode, d.ProductCode, d.ProductName, d.Amount, coalesce(sum(x.Amount) filter (where x.IsQuality), 0) as QualityAmount, " +
            "coalesce(sum(x.Amount) filter (where not x.IsQuality), 0) as BrokenAmount, string_agg(x.HouseCode || ':' || x.LocationNo, ',' order by x.ID) as Locations " +
            "from PurchaseDetail d join Purchase p on p.PurchaseCode = d.PurchaseCode left join PurchasePlus x on x.PurchaseCode = d.PurchaseCode and x.ProductCode = d.ProductCode ";

        /// <summary>
        /// Writes productCode into both ProductCode and ClothesCode. Quality, BrokenAmount and
        /// Unrepaired are not in the column list, so this insert does not set them.
        /// </summary>
        public void Add(string purchaseCode, string productCode, string productName, string unit, string size, int amount, decimal unitPrice, decimal taxRate)
        {
            SqlHelper.ExecuteNonQuery("insert into PurchaseDetail(PurchaseCode, ProductCode, ClothesCode, ProductName, Unit, Size, Amount, UnitPrice, TaxRate) " +
                "values (@Code, @ProductCode, @ProductCode, @ProductName, @Unit, @Size, @Amount, @UnitPrice, @TaxRate)", SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode),
                SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit), SqlHelper.Param("@Size", size), SqlHelper.Param("@Amount", amount),
                SqlHelper.Param("@UnitPrice", unitPrice), SqlHelper.Param("@TaxRate", taxRate));
        }

        public void Edit(string purchaseCode, string productCode, int amount, decimal unitPrice, decimal taxRate)
        {
            // Only quantity, price and tax of the matching line change. When no line matches the
            // purchase and product code, the update affects no rows.
            SqlHelper.ExecuteNonQuery("update PurchaseDetail set Amount = @Amount, UnitPrice = @UnitPrice, TaxRate = @TaxRate where PurchaseCode = @Code and ProductCode = @ProductCode",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Amount", amount), SqlHelper.Param("@UnitPrice", unitPrice), SqlHelper.Param("@TaxRate", taxRate));
        }

        public void UpdateQuality(string purchaseCode, string productCode, int quality)
        {
            SqlHelper.ExecuteNonQuery("update PurchaseDetail set Quality = @Quality where PurchaseCode = @Code and ProductCode = @ProductCode",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Quality", quality));
        }

        /// <summary>
        /// 已入数量与暂存未修数
        /// </summary>
        public void UpdateQualityAndUnrepaired(string purchaseCode, string productCode, int quality, int unrepaired)
        {
            // Both counts are set in one statement, so they change together for the matched line.
            SqlHelper.ExecuteNonQuery("update PurchaseDetail set Quality = @Quality, Unrepaired = @Unrepaired where PurchaseCode = @Code and ProductCode = @ProductCode",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Quality", quality), SqlHelper.Param("@Unrepaired", unrepaired));
        }

        public DataSet ListByCondition(string productCode, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            // Passes brand 0 and an empty name, which the full overload's SQL treats as no brand
            // filter and no name filter.
            return ListByCondition(productCode, 0, "", checkTime, beginTime, endTime, houseCode);
        }

        /// <summary>
        /// productSerialCode: 品牌编号, 0 为不限
        /// </summary>
        public DataSet ListByCondition(string productCode, int productSerialCode, string productName, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            // Every optional filter has the form (@X = '' or ...) or (@Serial = 0 or ...), so one
            // fixed statement serves all combinations. Null strings are turned into '' first so
            // the empty test matches them. Product code matches as a prefix and name as a
            // substring, and purchases with Status -1 are left out. The brand comes from Product
            // via the first 7 characters of the line's code. When checkTime is false, the two
            // times are still bound but ignored.
            return SqlHelper.ExecuteDataSet(Lines + "left join Product pr on pr.ProductCode = left(d.ProductCode, 7) where p.Status <> -1 and (@ProductCode = '' or d.ProductCode like @ProductCode || '%') " +
                "and (@Serial = 0 or pr.BrandID = @Serial) and (@ProductName = '' or d.ProductName like '%' || @ProductName || '%') and (not @CheckTime or p.CreateTime between @Begin and @End) " +
                "and (@HouseCode = '' or p.HouseCode = @HouseCode) order by p.CreateTime, p.PurchaseCode, d.ProductCode", SqlHelper.Param("@ProductCode", productCode ?? ""), SqlHelper.Param("@Serial", productSerialCode),
                SqlHelper.Param("@ProductName", productName ?? ""), SqlHelper.Param("@CheckTime", checkTime), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime), SqlHelper.Param("@HouseCode", houseCode ?? ""));
        }

        /// <summary>
        /// 时间段内入库的明细
        /// </summary>
        public DataSet SendPurchaseDetail(DateTime beginTime, DateTime endTime)
        {
            // Returns only purchases with Status 2 whose StoreTime lies in the inclusive range
            // [beginTime, endTime], ordered by store time.
            return SqlHelper.ExecuteDataSet(Lines + "where p.Status = 2 and p.StoreTime between @Begin and @End order by p.StoreTime, p.PurchaseCode, d.ProductCode",
                SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        public DataSet GetPurchasesByProductBarCode(string productBarCode, string houseParentCode)
        {
            // The bar code is compared with the value the database function ClothesBarCode
            // computes from each line's product code.
            return ByProduct("ClothesBarCode(d.ProductCode) = @Code", productBarCode, houseParentCode);
        }

        public DataSet GetPurchasesByProductCode(string productCode, string houseParentCode)
        {
            return ByProduct("d.ProductCode = @Code", productCode, houseParentCode);
        }

        public DataSet ListByPurchaseCode(string purchaseCode)
        {
            // Adds d.BrokenAmount as Broken next to d.*, so the returned table also carries the
            // Broken column that UpdateDataTable saves.
            return SqlHelper.ExecuteDataSet("select d.*, d.BrokenAmount as Broken from PurchaseDetail d where d.PurchaseCode = @Code order by d.ProductCode", SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 多品上架报表
        /// </summary>
        public DataTable ListByPurchaseCodeForMulti(string purchaseCode)
        {
            // Grouping by purchase and product gives one row per line, however many PurchasePlus
            // rows it has.
            return SqlHelper.ExecuteDataTable(Multi + "where d.PurchaseCode = @Code group by d.PurchaseCode, d.ProductCode order by d.ProductCode", SqlHelper.Param("@Code", purchaseCode));
        }

        public DataTable ListByPurchaseCodeForMulti(string purchaseCode, DateTime startDate, DateTime endDate)
        {
            // A null or empty purchaseCode drops the code filter, leaving only the CreateTime
            // range on the purchase header.
            return SqlHelper.ExecuteDataTable(Multi + "where (@Code = '' or d.PurchaseCode = @Code) and p.CreateTime between @Start and @End group by d.PurchaseCode, d.ProductCode order by d.PurchaseCode, d.ProductCode",
                SqlHelper.Param("@Code", purchaseCode ?? ""), SqlHelper.Param("@Start", startDate), SqlHelper.Param("@End", endDate));
        }

        /// <summary>
        /// 明细及进货库房的正品/残品储位
        /// </summary>
        public DataTable ListByPurchaseCodeWithPos(string purchaseCode)
        {
            // Sorts by QualityPos first; lines without a Storage row have a null position and,
            // under PostgreSQL's default ascending order, come last.
            return SqlHelper.ExecuteDataTable(WithStock + "order by s.QualityPos, d.ProductCode", SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 明细及进货库房的正品、残品、待修品库存
        /// </summary>
        public DataTable ListByPurchaseIDWith3Stock(string purchaseCode)
        {
            return SqlHelper.ExecuteDataTable(WithStock + "order by d.ProductCode", SqlHelper.Param("@Code", purchaseCode));
        }

        public DataTable ListByPurchaseCodes(List<string> purchaseCodes)
        {
            // Passes the list as an array and matches it with = any(@Codes). An empty list yields
            // an empty table.
            return SqlHelper.ExecuteDataTable("select d.*, d.BrokenAmount as Broken from PurchaseDetail d where d.PurchaseCode = any(@Codes) order by d.PurchaseCode, d.ProductCode", SqlHelper.Param("@Codes", purchaseCodes.ToArray()));
        }

        /// <summary>
        /// 明细商品在各库房的库存
        /// </summary>
        public DataSet ListStorageByPurchaseCode(string purchaseCode)
        {
            // The inner join leaves out products with no Storage row anywhere. Each line repeats
            // once per warehouse that holds the product.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, s.HouseCode, s.Quality, s.Broken, s.Unrepaired from PurchaseDetail d join Storage s on s.ProductCode = d.ProductCode " +
                "where d.PurchaseCode = @Code order by d.ProductCode, s.HouseCode", SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 保存改过的明细行的数量 (质检结果)
        /// </summary>
        public void UpdateDataTable(DataTable dt)
        {
            // All updates share one unit of work. Complete is reached only after every modified
            // row has been written, so an exception from any statement skips it.
            using (IUnitOfWork unit = Unit())
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Only rows in Modified state are written; Added, Deleted and Unchanged rows
                    // are ignored. The row's Broken column goes into BrokenAmount, matching the
                    // alias used by the list queries.
                    if (row.RowState == DataRowState.Modified)
                    {
                        SqlHelper.ExecuteNonQuery("update PurchaseDetail set Amount = @Amount, Quality = @Quality, BrokenAmount = @Broken, Unrepaired = @Unrepaired where PurchaseCode = @Code and ProductCode = @ProductCode",
                            SqlHelper.Param("@Code", row["PurchaseCode"]), SqlHelper.Param("@ProductCode", row["ProductCode"]), SqlHelper.Param("@Amount", row["Amount"]),
                            SqlHelper.Param("@Quality", row["Quality"]), SqlHelper.Param("@Broken", row["Broken"]), SqlHelper.Param("@Unrepaired", row["Unrepaired"]));
                    }
                }
                unit.Complete();
            }
        }

        /// <summary>
        /// 按编辑后的表格保存进货单明细: 删去删除的行, 其余行新增或修改数量、进价、税率
        /// </summary>
        public void UpdatePurchaseDetail(string purchaseCode, DataTable dt)
        {
            using (IUnitOfWork unit = Unit())
            {
                foreach (DataRow row in dt.Rows)
                {
                    // A deleted DataRow throws when its current values are read, so the product
                    // code of the line to remove is taken from DataRowVersion.Original.
                    if (row.RowState == DataRowState.Deleted)
                    {
                        SqlHelper.ExecuteNonQuery("delete from PurchaseDetail where PurchaseCode = @Code and ProductCode = @ProductCode",
                            SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", row["ProductCode", DataRowVersion.Original]));
                    }
                    else
                    {
                        // Every row that is not deleted is upserted, whether or not it changed. A
                        // new ProductCode inserts a line. An existing (PurchaseCode, ProductCode)
                        // pair only gets Amount, UnitPrice and TaxRate replaced, and its name,
                        // unit, size and counts stay as stored. The purchaseCode argument is used
                        // for every row.
                        SqlHelper.ExecuteNonQuery("insert into PurchaseDetail(PurchaseCode, ProductCode, ClothesCode, ProductName, Unit, Size, Amount, UnitPrice, TaxRate) " +
                            "values (@Code, @ProductCode, @ProductCode, @ProductName, @Unit, @Size, @Amount, @UnitPrice, @TaxRate) " +
                            "on conflict (PurchaseCode, ProductCode) do update set Amount = excluded.Amount, UnitPrice = excluded.UnitPrice, TaxRate = excluded.TaxRate",
                            SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", row["ProductCode"]), SqlHelper.Param("@ProductName", row["ProductName"]), SqlHelper.Param("@Unit", row["Unit"]),
                            SqlHelper.Param("@Size", row["Size"]), SqlHelper.Param("@Amount", row["Amount"]), SqlHelper.Param("@UnitPrice", row["UnitPrice"]), SqlHelper.Param("@TaxRate", row["TaxRate"]));
                    }
                }
                unit.Complete();
            }
        }

        private static DataSet ByProduct(string match, string code, string houseParentCode)
        {
            return SqlHelper.ExecuteDataSet(Lines + "left join Storehouse h on h.HouseCode = p.HouseCode where " + match + " and p.Status <> -1 and (@Parent = '' or h.ParentNo = @Parent) order by p.CreateTime desc",
                SqlHelper.Param("@Code", code), SqlHelper.Param("@Parent", houseParentCode ?? ""));
        }

        private static IUnitOfWork Unit()
        {
            // Resolves the factory registered as adoNetUnitOfWorkFactory and opens a unit with the
            // default definition; both callers dispose it through using.
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }
    }
}
