/*
 * Data access for purchase orders (Purchase and PurchaseDetail): creating an order with a
 * generated code, status changes, storing, shelving into locations (PurchasePlus), payment,
 * contract checks, logs and many reports. Each status change is one update whose where clause
 * names the allowed prior statuses, so a call on an order in another status changes nothing and
 * reports nothing. For example, Pass requires 0 and ConfirmArriving requires 1. The shared SQL
 * pieces below are pasted into many queries and fix the aliases p and d. Storing, red reversal,
 * detail adjustment and contract checks run in database functions that return a result code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.Model.PO;
using Selnotec.Services.Manufacture.Purchase;
using Selnotec.Services.Manufacture.Purchase.DTO;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 进货单. 各 condition 为 " and ..." 条件 (p: 进货单, d: 进货单明细), SearchPurchaseCheckDetail 的为整个 where 子句
    /// </summary>
    public class Purchase
    {
        /// <summary>
        /// Header query with per-order totals: Amount sums the detail quantities and Money sums
        /// UnitPrice * Amount. Both are 0 for an order with no details because of coalesce. The
        /// text ends after "from Purchase p ", so callers append a where clause. Example: details
        /// (2 at 10) and (3 at 5) give Amount 5 and Money 35.
        /// </summary>
        private const string Heads = "select p.*, p.ContractCode as HeTong, (select coalesce(sum(Amount), 0) from PurchaseDetail x where x.PurchaseCode = p.PurchaseCode) as Amount, " +
            "(select coalesce(sum(UnitPrice * Amount), 0) from PurchaseDetail x where x.PurchaseCode = p.PurchaseCode) as Money from Purchase p ";
        private const string ManagedBy = " and (@EmployeeNo = '' or exists (select 1 from SupplierManager m where m.SupplierID = p.SupplierID and m.ManagerID = @EmployeeNo)) ";
        /// <summary>
        /// Joins orders to their detail lines with aliases p and d; callers append "where ..."
        /// after it.
        /// </summary>
        private const string Lines = " from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode ";
        /// <summary>
        /// Money here is UnitPrice * Quality, the value of accepted items, not of the ordered
        /// Amount used in Heads. The text starts with "select " (7 characters), which
        /// PagingFinishClothes strips.
        /// </summary>
        private const string DetailFields = "select p.PurchaseCode, p.HouseCode, p.SupplierID, p.SupplierName, p.ContractCode, p.Status, p.StoreTime, d.ProductCode, d.ProductName, d.Size, d.Amount, d.Quality, " +
            "d.BrokenAmount as Broken, d.Unrepaired, d.UnitPrice, d.UnitPrice * d.Quality as Money";
        /// <summary>
        /// Puts purchase lines and backtrack lines into one shape. Backtrack amounts are the
        /// negative of Quality + Broken + Unrepaired, so summing Amount over both gives a net
        /// quantity. Example: 10 received and 3 returned sum to 7. Binds the two arrays produced by
        /// CodeLists.
        /// </summary>
        private const string PurchaseAndBacktrackLines = "select 'P' as VoucherType, d.PurchaseCode as Code, d.ProductCode, d.ProductName, d.Quality + d.BrokenAmount as Amount, d.UnitPrice from PurchaseDetail d where d.PurchaseCode = any(@Purchases) " +
            "union all select 'B', b.BacktrackCode, b.ProductCode, b.ProductName, -(b.Quality + b.Broken + b.Unrepaired), b.UnitPrice from BacktrackDetail b where b.BacktrackCode = any(@Backtracks)";

        public string Add(string houseCode, int supplierID, string supplierName, string maker, string remark, string recorder, DateTime arriveTime, string contractCode, int targetSupplierID,
            bool isLast, int status, string factoryId, DateTime contractDate, bool isBackRepair, string receivingHouseCode, int boxs, int orderState)
        {
            // VoucherSerialNumber_Get, called with the house code, produces the code inside the
            // insert, and returning PurchaseCode hands it back in the same command. ArriveTime and
            // ContractDate go through Time, so DateTime.MinValue is stored as null.
            return Convert.ToString(SqlHelper.ExecuteScalar("insert into Purchase(PurchaseCode, HouseCode, SupplierID, SupplierName, Maker, Remark, Recorder, ArriveTime, ContractCode, TargetSupplierID, IsLast, Status, " +
                "FactoryID, ContractDate, IsBackRepair, ReceivingHouse, Boxs, OrderState) values (VoucherSerialNumber_Get('JH', @HouseCode, 4), @HouseCode, @SupplierID, @SupplierName, @Maker, @Remark, @Recorder, " +
                "@ArriveTime, @ContractCode, @TargetSupplierID, @IsLast, @Status, @FactoryID, @ContractDate, @IsBackRepair, @ReceivingHouse, @Boxs, @OrderState) returning PurchaseCode",
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@SupplierID", supplierID), SqlHelper.Param("@SupplierName", supplierName), SqlHelper.Param("@Maker", maker),
                SqlHelper.Param("@Remark", remark), SqlHelper.Param("@Recorder", recorder), Time("@ArriveTime", arriveTime), SqlHelper.Param("@ContractCode", contractCode),
                SqlHelper.Param("@TargetSupplierID", targetSupplierID), SqlHelper.Param("@IsLast", isLast), SqlHelper.Param("@Status", status), SqlHelper.Param("@FactoryID", factoryId),
                Time("@ContractDate", contractDate), SqlHelper.Param("@IsBackRepair", isBackRepair), SqlHelper.Param("@ReceivingHouse", receivingHouseCode), SqlHelper.Param("@Boxs", boxs),
                SqlHelper.Param("@OrderState", orderState)));
        }

        public void Edit(string purchaseCode, string remark, DateTime arriveTime, string receivingHouseCode, int boxs)
        {
            // Changes only these four columns, whatever the order's status.
            SqlHelper.ExecuteNonQuery("update Purchase set Remark = @Remark, ArriveTime = @ArriveTime, ReceivingHouse = @ReceivingHouse, Boxs = @Boxs where PurchaseCode = @Code",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Remark", remark), Time("@ArriveTime", arriveTime), SqlHelper.Param("@ReceivingHouse", receivingHouseCode), SqlHelper.Param("@Boxs", boxs));
        }

        public DataTable ListByStatus(int statusId, string employeeNo, List<string> houses)
        {
            // Supplier 0 disables the supplier filter through the @SupplierID = 0 test.
            return ListByStatusBySupplier(statusId, employeeNo, houses, 0);
        }

        public DataTable ListByStatusBySupplier(int statusId, string employeeNo, List<string> houses, int supplierID)
        {
            // houses must not be null because ToArray is called on it, and an empty list matches
            // no order. A null employeeNo is bound as '', which turns ManagedBy off.
            return SqlHelper.ExecuteDataTable(Heads + "where p.Status = @Status and p.HouseCode = any(@Houses) and (@SupplierID = 0 or p.SupplierID = @SupplierID)" + ManagedBy + "order by p.PurchaseCode",
                SqlHelper.Param("@Status", statusId), SqlHelper.Param("@EmployeeNo", employeeNo ?? ""), SqlHelper.Param("@Houses", houses.ToArray()), SqlHelper.Param("@SupplierID", supplierID));
        }

        public DataTable ListByStatusAndHouse(int statusId, string employeeNo, string houseCode)
        {
            return ListByStatus(statusId, employeeNo, new List<string> { houseCode });
        }

        public void Cancel(string purchaseCode, string oper)
        {
            // Only orders in status 0, 1 or 11 are cancelled; any other order is left unchanged
            // without an error.
            SqlHelper.ExecuteNonQuery("update Purchase set Status = -1, Canceler = @Oper, CancelTime = localtimestamp where PurchaseCode = @Code and Status in (0, 1, 11)",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Oper", oper));
        }

        /// <summary>
        /// 到货后的整批返厂, 记入日志
        /// </summary>
        public bool CancelPurchaseBatch(PurchaseBatchDTO dto)
        {
            // The CTE updates only orders in status 11 to 14 and inserts one log row for each
            // updated order. The log entry therefore exists only when the status actually changed,
            // and the method returns true when the insert added a row.
            return SqlHelper.ExecuteNonQuery("with u as (update Purchase set Status = 17, Canceler = @Oper, CancelTime = localtimestamp where PurchaseCode = @Code and Status in (11, 12, 13, 14) returning PurchaseCode) " +
                "insert into PurchaseLog(PurchaseCode, OperationType, EmployeeName, Remark) select PurchaseCode, '整批返厂', @Oper, @Reason from u",
                SqlHelper.Param("@Code", dto.PurchaseId), SqlHelper.Param("@Oper", dto.Operator), SqlHelper.Param("@Reason", dto.Reason)) > 0;
        }

        public void Pass(string purchaseCode, string manager)
        {
            // The guard on status 0 means a repeated call, or a call on an order already moved on,
            // does nothing.
            SqlHelper.ExecuteNonQuery("update Purchase set Status = 1, Manager = @Manager, PassTime = localtimestamp where PurchaseCode = @Code and Status = 0",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Manager", manager));
        }

        public void ConfirmArriving(string purchaseCode, string oper, string comment)
        {
            // Moves status 1 to 11 and records the arriving operator, comment and time.
            SqlHelper.ExecuteNonQuery("update Purchase set Status = 11, ArriveOper = @Oper, ArriveComment = @Comment, ArrivedTime = localtimestamp where PurchaseCode = @Code and Status = 1",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Oper", oper), SqlHelper.Param("@Comment", comment));
        }

        public DataSet GetPassedOfStoreHouse(string houseCode)
        {
            return SqlHelper.ExecuteDataSet(Heads + "where p.Status = 1 and p.HouseCode = @HouseCode order by p.PurchaseCode", SqlHelper.Param("@HouseCode", houseCode));
        }

        public bool InStore(string purchaseCode, string houseAdmin)
        {
            // The three InStore variants differ only in the SQL expression that selects the target
            // house and in the sample flag passed to Purchase_InStore.
            return InStore(purchaseCode, houseAdmin, "HouseCode", false);
        }

        /// <summary>
        /// 入库并转入接收仓位 (未指定时入本库)
        /// </summary>
        public bool InStoreAndAutoRedeploy(string purchaseCode, string houseAdmin)
        {
            // nullif turns an empty ReceivingHouse into null, so coalesce falls back to HouseCode.
            // Example: ReceivingHouse '' and HouseCode H1 stores into H1.
            return InStore(purchaseCode, houseAdmin, "coalesce(nullif(ReceivingHouse, ''), HouseCode)", false);
        }

        public bool InStoreSample(string purchaseCode, string houseAdmin)
        {
            return InStore(purchaseCode, houseAdmin, "HouseCode", true);
        }

        public SqlDataReader View(string purchaseCode)
        {
            // The caller owns the returned reader and must dispose it.
            return SqlHelper.ExecuteReader(Heads + "where p.PurchaseCode = @Code", SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 按款分组的明细
        /// </summary>
        public DataTable GetBalanceDetail(string purchaseCode)
        {
            // Groups by the first seven characters of ProductCode. Amount and Quality are summed,
            // name and price take the maximum in each group, and Money sums UnitPrice * Quality
            // per line. Example: two sizes of one style at price 50 with Quality 3 and 2 give
            // Money 250.
            return SqlHelper.ExecuteDataTable("select left(ProductCode, 7) as ProductCode, max(ProductName) as ProductName, sum(Amount) as Amount, sum(Quality) as Quality, max(UnitPrice) as UnitPrice, " +
                "sum(UnitPrice * Quality) as Money from PurchaseDetail where PurchaseCode = @Code group by left(ProductCode, 7) order by 1", SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 该单品最近一张未入库进货单的数量和到货时间; 返回系统中是否有该单品 (有商品资料或进货单)
        /// </summary>
        public bool CheckProduct(string clothesCode, out int amount, out string arriveTime)
        {
            // Reads only the newest order in status 0, 1 or 11 that holds this item.
            DataTable table = SqlHelper.ExecuteDataTable("select d.Amount, to_char(p.ArriveTime, 'YYYY-MM-DD') as ArriveTime" + Lines + "where d.ProductCode = @Code and p.Status in (0, 1, 11) order by p.CreateTime desc limit 1",
                SqlHelper.Param("@Code", clothesCode));
            // With no such order, amount is 0 and arriveTime is "".
            amount = table.Rows.Count == 0 ? 0 : (int)table.Rows[0]["Amount"];
            arriveTime = table.Rows.Count == 0 ? "" : table.Rows[0]["ArriveTime"].ToString();
            // Because || short-circuits, the Clothes count runs only when no open order was found.
            // The result is true when there is an open order or a Clothes row.
            return table.Rows.Count > 0 || Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Clothes where ClothesCode = @Code", SqlHelper.Param("@Code", clothesCode))) > 0;
        }

        public DataTable SearchToCheckIn(List<string> arrHouse, int status, int supplierId)
        {
            // Same filters as ListByStatusBySupplier but without the ManagedBy check.
            return SqlHelper.ExecuteDataTable(Heads + "where p.Status = @Status and p.HouseCode = any(@Houses) and (@SupplierID = 0 or p.SupplierID = @SupplierID) order by p.PurchaseCode",
                SqlHelper.Param("@Status", status), SqlHelper.Param("@Houses", arrHouse.ToArray()), SqlHelper.Param("@SupplierID", supplierId));
        }

        /// <summary>
        /// 质检明细; condition 为 "where ..." (p: 进货单, pd: 明细)
        /// </summary>
        public DataSet SearchPurchaseCheckDetail(string condition)
        {
            // condition is pasted in as the whole where clause, so an empty string returns every
            // detail line.
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.HouseCode, p.SupplierName, pd.ProductCode, pd.ProductName, pd.Amount, pd.Quality, pd.BrokenAmount as Broken, pd.Unrepaired, pd.CreateTime " +
                "from Purchase p join PurchaseDetail pd on pd.PurchaseCode = p.PurchaseCode " + condition + " order by p.PurchaseCode, pd.ProductCode");
        }

        public DataTable sumQualityAndBrokenByPurchases(List<string> purchases)
        {
            // having count(*) > 0 makes the query return no row, instead of one row of nulls, when
            // no lines match. Callers must check for an empty table.
            return SqlHelper.ExecuteDataTable("select sum(Quality) as sumQuality, sum(BrokenAmount) as sumBroken from PurchaseDetail where PurchaseCode = any(@Codes) having count(*) > 0",
                SqlHelper.Param("@Codes", purchases.ToArray()));
        }

        /// <summary>
        /// 上架储位; condition 为 " and ..." (pu: 进货单, plus: 储位记录)
        /// </summary>
        public DataSet SearchPurchasePlus(string condition)
        {
            // where 1=1 lets condition start with " and"; an empty condition lists every shelving
            // record.
            return SqlHelper.ExecuteDataSet("select plus.PurchaseCode, pu.HouseCode, pu.SupplierName, plus.ProductCode, plus.HouseCode as StoreHouse, plus.LocationNo, plus.Amount, plus.IsQuality, plus.Oper, plus.CreateTime " +
                "from PurchasePlus plus join Purchase pu on pu.PurchaseCode = plus.PurchaseCode where 1=1 " + condition + " order by plus.PurchaseCode, plus.ID");
        }

        /// <summary>
        /// 进货单及同合同的退供单数
        /// </summary>
        public DataSet SearchPurchase(string condition)
        {
            // BacktrackCount counts the backtracks with the same contract code and a status other
            // than -1, cast to int.
            return SqlHelper.ExecuteDataSet("select p.PurchaseCode, p.HouseCode, p.SupplierID, p.SupplierName, p.ContractCode, p.Status, p.StoreTime, " +
                "(select count(*) from Backtrack b where b.ContractCode = p.ContractCode and b.Status <> -1)::int as BacktrackCount from Purchase p where 1=1 " + condition + " order by p.PurchaseCode");
        }

        /// <summary>
        /// 进货单列表, 及其件数与金额合计
        /// </summary>
        public DataSet Search(string condition)
        {
            // Returns two tables. Table 0 lists orders with at least one row matching condition;
            // the left join lets conditions on p alone also match orders without lines. Its Heads
            // totals cover every line of an order. Table 1 sums only the lines matching condition
            // over an inner join, so the two tables can disagree when condition filters on d.
            return SqlHelper.ExecuteDataSet(Heads + "where p.PurchaseCode in (select p.PurchaseCode from Purchase p left join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where 1=1 " + condition + ") " +
                "order by p.PurchaseCode; select coalesce(sum(d.Amount), 0)::int, coalesce(sum(d.UnitPrice * d.Amount), 0)" + Lines + "where 1=1 " + condition);
        }

        public DataTable SearchDetailPurchaseAndBackTrack(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            // PurchaseAmount sums purchase lines only and is null for a product with none.
            // BacktrackAmount flips the sign back to a positive count and is 0 for a product with
            // none. Money is the net value. Example: a product bought 10 at 5 and returned 3 gives
            // PurchaseAmount 10, BacktrackAmount 3 and Money 35.
            return SqlHelper.ExecuteDataTable("select x.ProductCode, max(x.ProductName) as ProductName, sum(x.Amount) filter (where x.VoucherType = 'P') as PurchaseAmount, " +
                "coalesce(-sum(x.Amount) filter (where x.VoucherType = 'B'), 0) as BacktrackAmount, sum(x.Amount * x.UnitPrice) as Money from (" + PurchaseAndBacktrackLines + ") x group by x.ProductCode order by 1",
                CodeLists(pPurchaseCodes, pBacktrackCodes));
        }

        public DataTable SearchPurchaseAndBackTrack(int supplierId, List<string> contractCodes)
        {
            // Includes only status 2 documents of this supplier within the listed contracts.
            // Backtrack money is negated, so summing all rows gives the net. Rows are ordered by
            // the second column, the document code.
            return SqlHelper.ExecuteDataTable("select 'P' as VoucherType, p.PurchaseCode as Code, p.ContractCode, p.StoreTime as VoucherTime, (select sum(UnitPrice * Quality) from PurchaseDetail d where d.PurchaseCode = p.PurchaseCode) as Money " +
                "from Purchase p where p.SupplierID = @SupplierID and p.ContractCode = any(@Contracts) and p.Status = 2 union all " +
                "select 'B', b.BacktrackCode, b.ContractCode, b.AuditTime, -(select sum(UnitPrice * (Quality + Broken + Unrepaired)) from BacktrackDetail d where d.BacktrackCode = b.BacktrackCode) " +
                "from Backtrack b where b.SupplierID = @SupplierID and b.ContractCode = any(@Contracts) and b.Status = 2 order by 2",
                SqlHelper.Param("@SupplierID", supplierId), SqlHelper.Param("@Contracts", contractCodes.ToArray()));
        }

        /// <summary>
        /// 进货与退供明细按款合计
        /// </summary>
        public DataTable GroupPurchaseDetailAndBackTrackDetailBySerial(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            // Net quantity and money for each seven-character code prefix; backtrack lines count
            // negative.
            return SqlHelper.ExecuteDataTable("select left(x.ProductCode, 7) as SerialCode, max(x.ProductName) as ProductName, sum(x.Amount) as Amount, sum(x.Amount * x.UnitPrice) as Money from (" +
                PurchaseAndBacktrackLines + ") x group by left(x.ProductCode, 7) order by 1", CodeLists(pPurchaseCodes, pBacktrackCodes));
        }

        /// <summary>
        /// 进货与退供明细按款和颜色合计
        /// </summary>
        public DataTable GroupPurchaseDetailAndBackTrackDetailByColor(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            // Color is looked up in Clothes by the exact code. Items with no Clothes row fall into
            // the empty color group.
            return SqlHelper.ExecuteDataTable("select left(x.ProductCode, 7) as SerialCode, coalesce(c.Color, '') as Color, max(x.ProductName) as ProductName, sum(x.Amount) as Amount, sum(x.Amount * x.UnitPrice) as Money from (" +
                PurchaseAndBacktrackLines + ") x left join Clothes c on c.ClothesCode = x.ProductCode group by left(x.ProductCode, 7), coalesce(c.Color, '') order by 1, 2", CodeLists(pPurchaseCodes, pBacktrackCodes));
        }

        public DataTable ExportDetail(string condition)
        {
            // Columns are renamed to Chinese headings for export, and condition is appended after
            // where 1=1.
            return SqlHelper.ExecuteDataTable("select p.PurchaseCode as 进货单号, p.HouseCode as 仓库, p.SupplierName as 供应商, p.ContractCode as 合同号, p.StoreTime as 入库时间, d.ProductCode as 商品编号, " +
                "d.ProductName as 商品名称, d.Size as 尺码, d.Amount as 进货数量, d.Quality as 正品数, d.BrokenAmount as 残品数, d.UnitPrice as 进价" + Lines + "where 1=1 " + condition + " order by p.PurchaseCode, d.ProductCode");
        }

        /// <summary>
        /// 按月统计入库数量和金额
        /// </summary>
        public DataSet ExportDetailPerMonth(string condition, string productCode, DateTime dtBegin, DateTime dtEnd)
        {
            // Includes only orders in status 2 or -2 whose StoreTime lies between the two dates,
            // inclusive. An empty or null productCode disables the prefix filter. Results are
            // grouped by month text and product, so a product stored in two months gives two rows.
            return SqlHelper.ExecuteDataSet("select to_char(p.StoreTime, 'YYYY-MM') as 月份, d.ProductCode as 商品编号, max(d.ProductName) as 商品名称, sum(d.Quality) as 入库数量, sum(d.UnitPrice * d.Quality) as 入库金额" + Lines +
                "where p.Status in (2, -2) and p.StoreTime between @Begin and @End and (@ProductCode = '' or d.ProductCode like @ProductCode || '%') " + condition + " group by 1, 2 order by 1, 2",
                SqlHelper.Param("@ProductCode", productCode ?? ""), SqlHelper.Param("@Begin", dtBegin), SqlHelper.Param("@End", dtEnd));
        }

        /// <summary>
        /// 未到齐的进货明细
        /// </summary>
        public DataTable ExportNonDeliveryDetail(int status)
        {
            // An empty house code matches every house.
            return ExportNonDeliveryDetailSample(status, "");
        }

        public DataTable ExportNonDeliveryDetailSample(int status, string houseCode)
        {
            // Keeps only lines where Quality + BrokenAmount is below Amount. Example: Amount 10,
            // Quality 6 and Broken 1 give 7 arrived and 3 missing.
            return SqlHelper.ExecuteDataTable("select p.PurchaseCode as 进货单号, p.HouseCode as 仓库, p.SupplierName as 供应商, p.ArriveTime as 预计到货, d.ProductCode as 商品编号, d.ProductName as 商品名称, " +
                "d.Amount as 进货数量, d.Quality + d.BrokenAmount as 已到数量, d.Amount - d.Quality - d.BrokenAmount as 未到数量" + Lines +
                "where p.Status = @Status and (@HouseCode = '' or p.HouseCode = @HouseCode) and d.Amount > d.Quality + d.BrokenAmount order by p.PurchaseCode, d.ProductCode",
                SqlHelper.Param("@Status", status), SqlHelper.Param("@HouseCode", houseCode ?? ""));
        }

        public DataTable ExportSum(string condition)
        {
            // One row per supplier name: the count of distinct orders and sums over their lines.
            // Money is based on Quality, not Amount.
            return SqlHelper.ExecuteDataTable("select p.SupplierName as 供应商, count(distinct p.PurchaseCode) as 进货单数, sum(d.Quality) as 正品数, sum(d.BrokenAmount) as 残品数, sum(d.UnitPrice * d.Quality) as 金额" +
                Lines + "where 1=1 " + condition + " group by p.SupplierName order by 1");
        }

        /// <summary>
        /// 已入库进货单的质检明细 (分页)
        /// </summary>
        public DataSet PagingFinishClothes(string condition, int pageSize, int pageNo, out int recordCount, out int pageCount)
        {
            // Substring(7) drops "select " so Paging gets a bare column list. The filter is status
            // 2 plus condition, which must start with " and".
            return SqlHelper.Paging(DetailFields.Substring(7), "Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode", "p.Status = 2 " + condition,
                "order by p.StoreTime desc, p.PurchaseCode, d.ProductCode", pageSize, pageNo, out recordCount, out pageCount);
        }

        /// <summary>
        /// 各供应商的质检合计与正品率
        /// </summary>
        public DataSet StatFinishClothes(string condition)
        {
            // nullif turns a zero total into null, so a supplier with nothing counted gets a null
            // rate instead of a division error. Example: Quality 95 and Broken 5 give 0.9500.
            return SqlHelper.ExecuteDataSet("select p.SupplierID, max(p.SupplierName) as SupplierName, sum(d.Quality) as Quality, sum(d.BrokenAmount) as Broken, " +
                "round(sum(d.Quality) * 1.0 / nullif(sum(d.Quality + d.BrokenAmount), 0), 4) as QualityRate" + Lines + "where p.Status = 2 " + condition + " group by p.SupplierID order by p.SupplierID");
        }

        public DataSet ListFinishClothes(string condition)
        {
            return SqlHelper.ExecuteDataSet(DetailFields + Lines + "where p.Status = 2 " + condition + " order by p.StoreTime desc, p.PurchaseCode, d.ProductCode");
        }

        /// <summary>
        /// 返回 1 成功, 0 未入库或已红冲, -1 库存不足
        /// </summary>
        public int HongChongInStore(string purchaseCode, string houseCode, string maker, string reason)
        {
            // Purchase_HongChong applies all the red reversal rules; this method only passes the
            // arguments and converts the result.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select Purchase_HongChong(@Code, @HouseCode, @Maker, @Reason)", SqlHelper.Param("@Code", purchaseCode),
                SqlHelper.Param("@HouseCode", houseCode), SqlHelper.Param("@Maker", maker), SqlHelper.Param("@Reason", reason)));
        }

        public void RequestPay(List<string> purchaseCode)
        {
            // Stamps only orders in status 2 with PayState 0; other codes in the list are skipped.
            SqlHelper.ExecuteNonQuery("update Purchase set RequestPayTime = localtimestamp where PurchaseCode = any(@Codes) and Status = 2 and PayState = 0", SqlHelper.Param("@Codes", purchaseCode.ToArray()));
        }

        /// <summary>
        /// 结算: 所列进货单, 及同列的已出库退供单 (冲减货款)
        /// </summary>
        public void Pay(List<string> purchaseCode, string staffID)
        {
            // The same code array is checked against both Purchase and Backtrack codes, so the
            // list may mix both kinds. Each update touches only status 2 rows with PayState 0, so
            // paying the same list twice changes nothing.
            SqlHelper.ExecuteNonQuery("update Purchase set PayState = 1, PayTime = localtimestamp, PayStaff = @Staff where PurchaseCode = any(@Codes) and Status = 2 and PayState = 0; " +
                "update Backtrack set PayState = 1 where BacktrackCode = any(@Codes) and Status = 2 and PayState = 0",
                SqlHelper.Param("@Codes", purchaseCode.ToArray()), SqlHelper.Param("@Staff", staffID));
        }

        public DataTable ListByContract(string contractCode)
        {
            // Lists every order of the contract except those in status -1, with Heads totals.
            return SqlHelper.ExecuteDataTable(Heads + "where p.ContractCode = @Contract and p.Status <> -1 order by p.PurchaseCode", SqlHelper.Param("@Contract", contractCode));
        }

        /// <summary>
        /// 合同下已入库进货单的金额; lastIn: 是否已有最后一次送货
        /// </summary>
        public DataTable SumByContract(string contractCode, out decimal totalSum, out bool lastIn)
        {
            // One row per stored order, with its value computed from Quality.
            DataTable table = SqlHelper.ExecuteDataTable("select p.PurchaseCode, p.StoreTime, p.IsLast, coalesce(sum(d.UnitPrice * d.Quality), 0) as Money" + Lines +
                "where p.ContractCode = @Contract and p.Status = 2 group by p.PurchaseCode order by p.PurchaseCode", SqlHelper.Param("@Contract", contractCode));
            totalSum = 0;
            lastIn = false;
            // The totals are accumulated here from the rows. lastIn becomes true as soon as any
            // stored order has IsLast set. Example: orders worth 100 and 250 give totalSum 350.
            foreach (DataRow row in table.Rows)
            {
                totalSum += (decimal)row["Money"];
                lastIn = lastIn || (bool)row["IsLast"];
            }
            return table;
        }

        /// <summary>
        /// 已入库正品数占合同采购数的比例
        /// </summary>
        public decimal GetQualitySumRate(string contractCode)
        {
            // Stored Quality divided by contracted Amount, rounded to four places. If there are no
            // contract rows the divisor is null, and if nothing is stored the numerator is null;
            // either way coalesce returns 0. Example: 90 stored of 120 contracted gives 0.75.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(round((select sum(d.Quality)" + Lines + "where p.ContractCode = @Contract and p.Status = 2) * 1.0 / " +
                "nullif((select sum(Amount) from ContractPurchaseProject where ContractCode = @Contract), 0), 4), 0)", SqlHelper.Param("@Contract", contractCode)));
        }

        public bool LastInputed(string contractCode)
        {
            // Counts IsLast orders in any status except -1, so an order not yet stored also
            // counts, unlike lastIn in SumByContract.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Purchase where ContractCode = @Contract and IsLast and Status <> -1", SqlHelper.Param("@Contract", contractCode))) > 0;
        }

        public bool AdjustDetail(int ifFirst, string purchaseCode, int type, decimal oldVal, decimal newVal, string productCode, string oper)
        {
            // Purchase_AdjustDetail applies all the adjustment rules; its result is converted to
            // bool.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select Purchase_AdjustDetail(@First, @Code, @Type, @Old, @New, @ProductCode, @Oper)", SqlHelper.Param("@First", ifFirst),
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Type", type), SqlHelper.Param("@Old", oldVal), SqlHelper.Param("@New", newVal),
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Oper", oper)));
        }

        /// <summary>
        /// 该明细是否已做过该类调整
        /// </summary>
        public bool JudgeDetail(string purchaseCode, string productCode, int boxType)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PurchaseAdjust where PurchaseCode = @Code and ProductCode = @ProductCode and AdjustType = @Type",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Type", boxType))) > 0;
        }

        /// <summary>
        /// 返回 1 可调整, -1 未入库, -2 已结算
        /// </summary>
        public int IsBillCanBeAdjust(string purchaseCode)
        {
            // A missing order gives -1 through the outer coalesce, the same as an unstored order.
            // The status check comes before the payment check.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce((select case when Status <> 2 then -1 when PayState = 1 then -2 else 1 end from Purchase where PurchaseCode = @Code), -1)",
                SqlHelper.Param("@Code", purchaseCode)));
        }

        /// <summary>
        /// 各明细尚可上架的数量
        /// </summary>
        public DataSet GetPurchaseStoreInfosByCode(string purchaseCode)
        {
            // The lateral subquery sums the shelved amounts for each line, 0 when there are none.
            // CanStoreAmount is the line's Amount minus that sum.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, d.ProductName, d.Amount, x.Amount as StoredAmount, d.Amount - x.Amount as CanStoreAmount from PurchaseDetail d " +
                "cross join lateral (select coalesce(sum(Amount), 0)::int as Amount from PurchasePlus x where x.PurchaseCode = d.PurchaseCode and x.ProductCode = d.ProductCode) x where d.PurchaseCode = @Code order by d.ProductCode",
                SqlHelper.Param("@Code", purchaseCode));
        }

        /// <summary>
        /// 上架到货位; 超出进货数时不上架. 返回上架的数量
        /// </summary>
        public int MultiInStroe(string purchaseCode, string productCode, string housecode, string locationNo, int amount, bool isquality, string oper)
        {
            // The insert selects from the detail line, so it adds a row only when the line exists,
            // @Amount is positive, and the amount already shelved plus @Amount stays within the
            // line's Amount. The method then returns amount; otherwise it returns 0. Example:
            // Amount 10 with 7 already shelved: 3 succeeds, 4 returns 0. A null locationNo is
            // stored as ''.
            return SqlHelper.ExecuteNonQuery("insert into PurchasePlus(PurchaseCode, ProductCode, HouseCode, LocationNo, Amount, IsQuality, Oper) select d.PurchaseCode, d.ProductCode, @HouseCode, @LocationNo, @Amount, @IsQuality, @Oper " +
                "from PurchaseDetail d where d.PurchaseCode = @Code and d.ProductCode = @ProductCode and @Amount > 0 and d.Amount >= @Amount + coalesce((select sum(Amount) from PurchasePlus x where x.PurchaseCode = d.PurchaseCode and x.ProductCode = d.ProductCode), 0)",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@HouseCode", housecode), SqlHelper.Param("@LocationNo", locationNo ?? ""),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@IsQuality", isquality), SqlHelper.Param("@Oper", oper)) > 0 ? amount : 0;
        }

        /// <summary>
        /// 多个明细一并作为正品上架, 一个不成则都不上架
        /// </summary>
        public bool MultiInStroe(IList<PurchaseDetailInfo> lstDetails, string houseCode, string oper)
        {
            // Each line is shelved as quality stock with an empty location. Complete is reached
            // only when every line returns a nonzero amount. The first 0 returns false before
            // Complete, and the using block disposes the unit without completing it.
            using (IUnitOfWork unit = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                foreach (PurchaseDetailInfo detail in lstDetails)
                {
                    if (MultiInStroe(detail.PurchaseCode, detail.ProductCode, houseCode, "", detail.Amount, true, oper) == 0)
                    {
                        return false;
                    }
                }
                unit.Complete();
                return true;
            }
        }

        public void MultiInStoreSure(string purchaseCode, string houseAdmin)
        {
            // Purchase_MultiInStoreSure carries out the whole confirmation.
            SqlHelper.ExecuteNonQuery("select Purchase_MultiInStoreSure(@Code, @HouseAdmin)", SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@HouseAdmin", houseAdmin));
        }

        /// <summary>
        /// 返回 1 成功, -1 已结算, -2 合同不对, -3 合同已结束
        /// </summary>
        public int UpdateContractCode(string purchaseCode, string newContractCode)
        {
            // CTE c computes the check result once from the order's PayState and SupplierID. CTE u
            // updates only when that result is 1, and the result is returned either way. For a
            // missing order c is empty, the scalar is null, and Convert.ToInt32 returns 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with c as (select Voucher_ContractCheck(PayState, SupplierID, @Contract) as Result from Purchase where PurchaseCode = @Code), " +
                "u as (update Purchase set ContractCode = @Contract where PurchaseCode = @Code and (select Result from c) = 1) select Result from c",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Contract", newContractCode)));
        }

        public void WriteLog(PurchaseLog purchaseLog)
        {
            SqlHelper.ExecuteNonQuery("insert into PurchaseLog(PurchaseCode, OperationType, EmployeeName, Remark) values (@Code, @Type, @Employee, @Remark)", SqlHelper.Param("@Code", purchaseLog.PurchaseCode),
                SqlHelper.Param("@Type", purchaseLog.OperationType), SqlHelper.Param("@Employee", purchaseLog.EmployeeName), SqlHelper.Param("@Remark", purchaseLog.Remark));
        }

        public bool IsOperatedBy(string purchaseCode, string operationType, string employeeName)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from PurchaseLog where PurchaseCode = @Code and OperationType = @Type and EmployeeName = @Employee",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Type", operationType), SqlHelper.Param("@Employee", employeeName))) > 0;
        }

        /// <summary>
        /// 商品 (或单品) 是否入库过
        /// </summary>
        public bool IsEverStored(string productId, bool isSKU)
        {
            // When isSKU is true the full code is compared. Otherwise the first seven characters
            // are compared, so a productId of any other length never matches.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*)" + Lines + "where p.Status = 2 and " + (isSKU ? "d.ProductCode = @Code" : "left(d.ProductCode, 7) = @Code"),
                SqlHelper.Param("@Code", productId))) > 0;
        }

        /// <summary>
        /// 上架储位; productCodeList 为逗号分隔的商品编号
        /// </summary>
        public DataTable GetPurchasePlus(string purchaseCode, string productCodeList)
        {
            // Single quotes are removed before splitting at commas, so "'A','B'" and "A,B" select
            // the same codes; spaces are kept. A null list is bound as '', which splits into an
            // empty array and matches nothing.
            return SqlHelper.ExecuteDataTable("select * from PurchasePlus where PurchaseCode = @Code and ProductCode = any(string_to_array(replace(@Products, '''', ''), ',')) order by ID",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@Products", productCodeList ?? ""));
        }

        public DataTable GetPurchasePlus(string purchaseCode)
        {
            return SqlHelper.ExecuteDataTable("select * from PurchasePlus where PurchaseCode = @Code order by ID", SqlHelper.Param("@Code", purchaseCode));
        }

        public int GetPurchaseDetailAmount(string purchaseCode, string productCode)
        {
            // Returns 0 when the line does not exist.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from PurchaseDetail where PurchaseCode = @Code and ProductCode = @ProductCode",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode)));
        }

        public int GetPurchaseDetailAmount(string purchaseCode)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select coalesce(sum(Amount), 0) from PurchaseDetail where PurchaseCode = @Code", SqlHelper.Param("@Code", purchaseCode)));
        }

        /// <summary>
        /// 按款: 合同数, 已收数 (containOnRoad 时含未入库的在途), 超收数
        /// </summary>
        public DataSet SumByProduct(string contractCode, bool containOnRoad)
        {
            // The contract side groups ContractPurchaseProject by ClothesCode, or by ProductCode
            // when ClothesCode is null. The received side counts Quality + Broken for stored
            // orders and the ordered Amount for open ones; open orders are included only when
            // containOnRoad is true. ExceedAmount is received minus contracted, floored at 0; for
            // example, contract 100 and received 110 give 10. Items received but not in the
            // contract are left out, because the contract side drives the left join.
            return SqlHelper.ExecuteDataSet("select c.ClothesCode as ProductCode, c.Amount::int as ContractAmount, coalesce(r.Amount, 0)::int as ReceivedAmount, greatest(coalesce(r.Amount, 0) - c.Amount, 0)::int as ExceedAmount " +
                "from (select coalesce(ClothesCode, ProductCode) as ClothesCode, sum(Amount) as Amount from ContractPurchaseProject where ContractCode = @Contract group by 1) c " +
                "left join (select d.ProductCode, sum(case when p.Status = 2 then d.Quality + d.BrokenAmount else d.Amount end) as Amount" + Lines +
                "where p.ContractCode = @Contract and (p.Status = 2 or @OnRoad and p.Status in (0, 1, 11, 12, 13, 14)) group by d.ProductCode) r on r.ProductCode = c.ClothesCode order by 1",
                SqlHelper.Param("@Contract", contractCode), SqlHelper.Param("@OnRoad", containOnRoad));
        }

        /// <summary>
        /// 超出合同的情况: index 0 为合同全部进货单, 1 为截至本进货单
        /// </summary>
        public DataSet PurchaseExceedReason(int index, string contractCode, string purchaseCode, string productCode)
        {
            // Returns a row only when the ordered Amount exceeds the contracted amount for this
            // item. When index is not 0, only orders whose code sorts at or before purchaseCode as
            // a string count. Orders in status -1 and -2 are excluded.
            return SqlHelper.ExecuteDataSet("select d.ProductCode, (select coalesce(sum(Amount), 0) from ContractPurchaseProject where ContractCode = @Contract and coalesce(ClothesCode, ProductCode) = @ProductCode) as ContractAmount, " +
                "sum(d.Amount) as PurchaseAmount" + Lines + "where p.ContractCode = @Contract and d.ProductCode = @ProductCode and p.Status not in (-1, -2) and (@Index = 0 or p.PurchaseCode <= @Code) " +
                "group by d.ProductCode having sum(d.Amount) > (select coalesce(sum(Amount), 0) from ContractPurchaseProject where ContractCode = @Contract and coalesce(ClothesCode, ProductCode) = @ProductCode)",
                SqlHelper.Param("@Index", index), SqlHelper.Param("@Contract", contractCode), SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@ProductCode", productCode));
        }

        private static bool InStore(string purchaseCode, string houseAdmin, string houseColumn, bool sample)
        {
            // houseColumn is SQL text evaluated against this order's row; it picks the target
            // house passed to Purchase_InStore.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select Purchase_InStore(@Code, @HouseAdmin, (select " + houseColumn + " from Purchase where PurchaseCode = @Code), @Sample)",
                SqlHelper.Param("@Code", purchaseCode), SqlHelper.Param("@HouseAdmin", houseAdmin), SqlHelper.Param("@Sample", sample)));
        }

        private static SqlParameter Time(string name, DateTime value)
        {
            // DateTime.MinValue, the default value of an unset DateTime, is bound as null.
            return SqlHelper.Param(name, value == DateTime.MinValue ? (object)null : value);
        }

        private static SqlParameter[] CodeLists(List<string> purchaseCodes, List<string> backtrackCodes)
        {
            // A null list becomes an empty array, so = any matches nothing on that side.
            return new SqlParameter[] { SqlHelper.Param("@Purchases", (purchaseCodes ?? new List<string>()).ToArray()), SqlHelper.Param("@Backtracks", (backtrackCodes ?? new List<string>()).ToArray()) };
        }
    }
}
