/*
 * Data access for transfer vouchers: Redeploy heads with RedeployDetail lines moving goods between
 * houses. Status changes written here are updates that name the status they expect, so a call on a
 * voucher in any other status changes nothing. Stock-moving steps (out, in, line inserts, quality
 * changes) are delegated to database functions whose result is passed back. Readers build on the
 * HEAD and DETAIL selects; ConditionWhere, ConditionParams and Query treat empty strings and zero
 * or negative flags as "no filter". Several methods append a caller's condition text verbatim.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 调拨单
    /// </summary>
    public class Redeploy
    {
        /// <summary>
        /// Values match Redeploy.Status. The SQL below uses the raw numbers: "in (0, 1)" is Make or
        /// Pass, "between 2 and 4" is Execute through Confirm, 5 is RedeployIn.
        /// </summary>
        public enum RedeployStatus
        {
            Delete = -1,
            Make = 0,
            Pass = 1,
            Execute = 2,
            Send = 3,
            Confirm = 4,
            RedeployIn = 5
        }

        /// <summary>
        /// Stored in Redeploy.RedeployType. Edit treats 5 (IunitHand) specially when it derives the
        /// target house.
        /// </summary>
        public enum Type
        {
            Active = 0,
            Batch = 1,
            Order = 2,
            Pallet = 3,
            PalletHand = 4,
            IunitHand = 5
        }

        /// <summary>
        /// Head 表头; MoveStockDetail 明细带调出货位和调入库货位; MoveStockDetailNoCLocation 调入库尚无货位的明细
        /// </summary>
        public enum RedeployQueryMode
        {
            Head,
            MoveStockDetail,
            MoveStockDetailNoCLocation
        }

        /// <summary>
        /// Chooses between the insert and update branches of Edit.
        /// </summary>
        public enum RedeployEditMode
        {
            Add,
            Modify
        }

        /// <summary>
        /// Ends with a space so callers append "where ..." directly.
        /// </summary>
        private const string HEAD = "select r.RedeployCode, r.RedeployType, r.RedeployTime, r.FromWhere, r.ToWhere, r.Remark, r.Status, r.Maker, r.Manager, r.HouseAdmin, r.ByPeople, r.MakeTime, " +
            "r.PassTime, r.ConfirmTime, r.SendMan, r.SendTime, r.ReceiveMan, r.ReceiveTime, r.ExpressNote, r.DistrictCode, r.PrintCount, r.DownMan, r.DownTime, r.DeleteReason, r.CancelBy from Redeploy r ";
        /// <summary>
        /// The inner join means a head without lines yields no rows here.
        /// </summary>
        private const string DETAIL = "select r.RedeployCode, r.FromWhere, r.ToWhere, r.Status, d.ProductCode, d.ProductName, d.Unit, d.Size, d.Quality, d.Broken, d.LocationNo, d.LocationNoNew, d.UpQuantity " +
            "from Redeploy r join RedeployDetail d on d.RedeployCode = r.RedeployCode ";

        public string Add(DateTime redeployTime, string fromWhere, string toWhere, string remark, string maker, string byPeople, int status)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select Redeploy_Add(@Time, @From, @To, @Remark, @Maker, @ByPeople, @Status)",
                SqlHelper.Param("@Time", redeployTime), SqlHelper.Param("@From", fromWhere), SqlHelper.Param("@To", toWhere), SqlHelper.Param("@Remark", remark),
                SqlHelper.Param("@Maker", maker), SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Status", status)));
        }

        /// <summary>
        /// 在调用方打开的工作单元中添加
        /// </summary>
        public string AddByIunitWork(DateTime redeployTime, string fromWhere, string toWhere, string remark, string maker, string byPeople, int status)
        {
            return Add(redeployTime, fromWhere, toWhere, remark, maker, byPeople, status);
        }

        /// <summary>
        /// 按进货单分发
        /// </summary>
        public string Add(string purchaseCode, string toWhere, decimal percentage, string maker)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar("select Redeploy_AddByPurchase(@PurchaseCode, @To, @Percentage, @Maker)",
                SqlHelper.Param("@PurchaseCode", purchaseCode), SqlHelper.Param("@To", toWhere), SqlHelper.Param("@Percentage", percentage), SqlHelper.Param("@Maker", maker)));
        }

        public void RedeployIn(string redeployCode, string houseAdmin, string byPeople, string remark)
        {
            // The function's result is discarded, so the caller learns nothing about the outcome.
            SqlHelper.ExecuteScalar("select Redeploy_In(@Code, @HouseAdmin, @ByPeople, @Remark)", SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@HouseAdmin", houseAdmin),
                SqlHelper.Param("@ByPeople", byPeople), SqlHelper.Param("@Remark", remark));
        }

        /// <summary>
        /// 出库前的调拨单才能取消
        /// </summary>
        public void Delete(string redeployCode)
        {
            // Vouchers at status 2 or later are untouched. Unlike RedeployDetailDelete, no reason
            // or canceller is recorded.
            SqlHelper.ExecuteNonQuery("update Redeploy set Status = -1 where RedeployCode = @Code and Status in (0, 1)", SqlHelper.Param("@Code", redeployCode));
        }

        /// <summary>
        /// The caller reads and disposes the returned reader.
        /// </summary>
        public SqlDataReader View(string redeployCode)
        {
            return SqlHelper.ExecuteReader(HEAD + "where r.RedeployCode = @Code", SqlHelper.Param("@Code", redeployCode));
        }

        /// <summary>
        /// timeFlag 0 不限 1 制单时间 2 审核时间 3 出库时间; typeID 小于 0 不限; ioFlag 0 不限 1 已出库未入库 2 已入库
        /// </summary>
        public DataSet ListByConditionAll(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFlag)
        {
            // ConditionWhere starts with a space, so it can follow "where" here and "and" in
            // ListByCondition.
            return SqlHelper.ExecuteDataSet(HEAD + "where" + ConditionWhere() + " order by r.RedeployCode",
                ConditionParams(id, sourceHouse, targetHouse, timeFlag, beginTime, endTime, productCode, typeID, ioFlag));
        }

        /// <summary>
        /// 不含取消的
        /// </summary>
        public DataSet ListByCondition(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFlag)
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where r.Status <> -1 and" + ConditionWhere() + " order by r.RedeployCode",
                ConditionParams(id, sourceHouse, targetHouse, timeFlag, beginTime, endTime, productCode, typeID, ioFlag));
        }

        public void ManagerAgree(string redeployCode, string manager)
        {
            // Only a voucher at Make (0) moves to Pass (1).
            SqlHelper.ExecuteNonQuery("update Redeploy set Status = 1, Manager = @Manager, PassTime = localtimestamp where RedeployCode = @Code and Status = 0",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@Manager", manager));
        }

        /// <summary>
        /// 审核过的调拨单出库; 库存不足时不出库
        /// </summary>
        public bool StorageAgree(string redeployCode, string houseAdmin)
        {
            // The only difference from RedeployStorage is the status array passed: array[1] here,
            // array[0, 1] there.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select Redeploy_Out(@Code, @HouseAdmin, array[1])", SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@HouseAdmin", houseAdmin)));
        }

        public DataSet ListByStatus(int status)
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where r.Status = @Status order by r.RedeployCode", SqlHelper.Param("@Status", status));
        }

        public DataSet GetMoveOut(DateTime beginTime, DateTime endTime, string myHouse)
        {
            // Status 2 or above includes vouchers that are received and already taken in. The date
            // filter is on ConfirmTime.
            return SqlHelper.ExecuteDataSet(HEAD + "where r.FromWhere = @House and r.Status >= 2 and r.ConfirmTime between @Begin and @End order by r.RedeployCode",
                SqlHelper.Param("@House", myHouse), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 待本库调出的(已审核)
        /// </summary>
        public DataSet GetMoveOut(string myHouse)
        {
            return SqlHelper.ExecuteDataSet(HEAD + "where r.FromWhere = @House and r.Status = 1 order by r.RedeployCode", SqlHelper.Param("@House", myHouse));
        }

        /// <summary>
        /// 须调入本库的(已出库、在途、已收货)
        /// </summary>
        public DataSet GetMoveIn(DateTime beginTime, DateTime endTime, string myHouse)
        {
            // Covers statuses 2 to 4 only; vouchers already taken in (5) are listed by the other
            // GetMoveIn overload.
            return SqlHelper.ExecuteDataSet(HEAD + "where r.ToWhere = @House and r.Status in (2, 3, 4) and r.ConfirmTime between @Begin and @End order by r.RedeployCode",
                SqlHelper.Param("@House", myHouse), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime));
        }

        /// <summary>
        /// 已调入本库的
        /// </summary>
        public DataSet GetMoveIn(string myHouse)
        {
            // No date filter is applied.
            return SqlHelper.ExecuteDataSet(HEAD + "where r.ToWhere = @House and r.Status = 5 order by r.RedeployCode", SqlHelper.Param("@House", myHouse));
        }

        public bool UpdateReployPrintCount(string redeployNo, string districtCode, Type type)
        {
            // The count grows only when the type matches and, if a district is given, the district
            // matches too; a null or '' district matches any. Returns true when a row changed.
            return SqlHelper.ExecuteNonQuery("update Redeploy set PrintCount = PrintCount + 1 where RedeployCode = @Code and (@District = '' or DistrictCode = @District) and RedeployType = @Type",
                SqlHelper.Param("@Code", redeployNo), SqlHelper.Param("@District", districtCode ?? ""), SqlHelper.Param("@Type", (int)type)) > 0;
        }

        public bool UpdateMoveStatusAndExpressNote(string redeployNo, int newStatus, int oldStatus, string expressNote, string sendMan)
        {
            // The "Status = @Old" guard makes this a compare-and-set: false means the voucher does
            // not exist or was not in oldStatus. A null expressNote is stored as ''.
            return SqlHelper.ExecuteNonQuery("update Redeploy set Status = @New, ExpressNote = coalesce(@ExpressNote, ''), SendMan = @SendMan, SendTime = localtimestamp where RedeployCode = @Code and Status = @Old",
                SqlHelper.Param("@Code", redeployNo), SqlHelper.Param("@New", newStatus), SqlHelper.Param("@Old", oldStatus), SqlHelper.Param("@ExpressNote", expressNote), SqlHelper.Param("@SendMan", sendMan)) > 0;
        }

        public bool UpdateMoveStatus(string redeployNo, int newStatus, int oldStatus, string receiveMan)
        {
            // Same guard as UpdateMoveStatusAndExpressNote; this one records the receiver and
            // leaves ExpressNote alone.
            return SqlHelper.ExecuteNonQuery("update Redeploy set Status = @New, ReceiveMan = @ReceiveMan, ReceiveTime = localtimestamp where RedeployCode = @Code and Status = @Old",
                SqlHelper.Param("@Code", redeployNo), SqlHelper.Param("@New", newStatus), SqlHelper.Param("@Old", oldStatus), SqlHelper.Param("@ReceiveMan", receiveMan)) > 0;
        }

        public DataSet QueryRedeployHeadInfo(RedeployQueryMode mode, string redeployNo, string productCode, string districtCode, Type type, RedeployStatus status)
        {
            return Query(mode, redeployNo, productCode, districtCode, type, (int)status);
        }

        /// <summary>
        /// 自动出库: 已审核的
        /// </summary>
        public DataSet QueryRedeployHeadInfoAutoQuery(RedeployQueryMode mode, string redeployNo, string productCode, string districtCode, Type type)
        {
            // The status is fixed to Pass, so only approved vouchers come back.
            return Query(mode, redeployNo, productCode, districtCode, type, (int)RedeployStatus.Pass);
        }

        public bool RedeployQualityModify(Type mode, string redeployCode, string productCode, int quality, string locationNo, string locationNoNew, string oper, out int result)
        {
            // Null locations are sent as ''. Any value other than 1 yields false, with the raw
            // value left in result.
            result = Convert.ToInt32(SqlHelper.ExecuteScalar("select Redeploy_QualityModify(@Type, @Code, @ProductCode, @Quality, @LocationNo, @LocationNoNew, @Oper)",
                SqlHelper.Param("@Type", (int)mode), SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Quality", quality),
                SqlHelper.Param("@LocationNo", locationNo ?? ""), SqlHelper.Param("@LocationNoNew", locationNoNew ?? ""), SqlHelper.Param("@Oper", oper)));
            return result == 1;
        }

        /// <summary>
        /// 备货单位出库: 制单或审核过的都可出库
        /// </summary>
        public bool RedeployStorage(string redeployCode, string houseAdmin)
        {
            return Convert.ToBoolean(SqlHelper.ExecuteScalar("select Redeploy_Out(@Code, @HouseAdmin, array[0, 1])", SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@HouseAdmin", houseAdmin)));
        }

        public string GetSerialNumber(string prefix, string houseCode, int numberLength)
        {
            // A new VoucherSerialNumber is made on each call, and the arguments are passed through
            // unchanged.
            return new VoucherSerialNumber().Get(prefix, houseCode, numberLength);
        }

        /// <summary>
        /// 整零调拨单: 调入库为同城的零库(零->整时为整库)
        /// </summary>
        public bool Edit(RedeployEditMode mode, string redeployCode, int type, string districtCode, string fromWhere, string maker, string houseAdmin, string remark)
        {
            // ToWhere is the first two characters of fromWhere followed by '00' for type 5 and
            // '01' for any other type; for example, "AB12" becomes "AB00" for type 5 and "AB01"
            // otherwise. An insert whose code already exists is skipped by "on conflict do
            // nothing". An update only touches vouchers at status 0 or 1. Null district, maker,
            // admin and remark are stored as ''. RedeployTime is set only on insert.
            string sql = mode == RedeployEditMode.Add
                ? "insert into Redeploy(RedeployCode, RedeployType, DistrictCode, FromWhere, ToWhere, Maker, HouseAdmin, Remark, RedeployTime) " +
                  "values(@Code, @Type, coalesce(@District, ''), @From, left(@From, 2) || case when @Type = 5 then '00' else '01' end, coalesce(@Maker, ''), coalesce(@HouseAdmin, ''), coalesce(@Remark, ''), localtimestamp) on conflict do nothing"
                : "update Redeploy set RedeployType = @Type, DistrictCode = coalesce(@District, ''), FromWhere = @From, ToWhere = left(@From, 2) || case when @Type = 5 then '00' else '01' end, " +
                  "Maker = coalesce(@Maker, ''), HouseAdmin = coalesce(@HouseAdmin, ''), Remark = coalesce(@Remark, '') where RedeployCode = @Code and Status in (0, 1)";
            // true when a row was inserted or updated, false when the conflict or status guard
            // stopped it.
            return SqlHelper.ExecuteNonQuery(sql, SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@Type", type), SqlHelper.Param("@District", districtCode), SqlHelper.Param("@From", fromWhere),
                SqlHelper.Param("@Maker", maker), SqlHelper.Param("@HouseAdmin", houseAdmin), SqlHelper.Param("@Remark", remark)) > 0;
        }

        public bool InsertOneBigToSmall(int index, string redeployCode, string productCode, int quality, string staff, int ifDelete, out int iReturn)
        {
            // The big-to-small path sends an empty location.
            return InsertOneSmallToBig(index, redeployCode, productCode, quality, staff, "", ifDelete, out iReturn);
        }

        /// <summary>
        /// 逐个提交: index 为 0 且 ifDelete 为 1 时先清空原明细; iReturn 1 成功 -1 单据不存在或不可改 -2 库存不足
        /// </summary>
        public bool InsertOneSmallToBig(int index, string redeployCode, string productCode, int quality, string staff, string locationNo, int ifDelete, out int iReturn)
        {
            // A null locationNo is passed through as is, unlike RedeployQualityModify, which maps
            // null to ''.
            iReturn = Convert.ToInt32(SqlHelper.ExecuteScalar("select Redeploy_InsertOne(@Index, @Code, @ProductCode, @Quality, @Staff, @LocationNo, @IfDelete)",
                SqlHelper.Param("@Index", index), SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@Quality", quality),
                SqlHelper.Param("@Staff", staff), SqlHelper.Param("@LocationNo", locationNo), SqlHelper.Param("@IfDelete", ifDelete)));
            return iReturn == 1;
        }

        /// <summary>
        /// index 0 表头, 1 明细
        /// </summary>
        public DataSet QueryByCondition(int index, string condition)
        {
            // Any index other than 0 selects lines. condition goes in after "1 = 1 ", so it must
            // start with "and" and use the r alias, plus d for lines.
            return SqlHelper.ExecuteDataSet((index == 0 ? HEAD : DETAIL) + "where 1 = 1 " + condition + (index == 0 ? " order by r.RedeployCode" : " order by r.RedeployCode, d.ProductCode"));
        }

        /// <summary>
        /// index 0 取消整单, 1 只删除明细; 都须在出库前
        /// </summary>
        public bool RedeployDetailDelete(int index, string redeployCode, string deleteReason, string cancelBy)
        {
            // The first CTE updates the head only at status 0 or 1: index 0 sets status -1, and
            // any other index keeps the status but still writes DeleteReason and CancelBy. The
            // second CTE deletes that voucher's lines only when index is 1 and the head matched.
            // The result is the head count for index 0 and the deleted-line count otherwise, so a
            // voucher with no lines returns false even though its reason was written.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("with r as (update Redeploy set Status = case when @Index = 0 then -1 else Status end, DeleteReason = coalesce(@Reason, ''), CancelBy = @CancelBy " +
                "where RedeployCode = @Code and Status in (0, 1) returning RedeployCode), d as (delete from RedeployDetail d using r where @Index = 1 and d.RedeployCode = r.RedeployCode returning 1) " +
                "select case when @Index = 0 then (select count(*) from r) else (select count(*) from d) end",
                SqlHelper.Param("@Index", index), SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@Reason", deleteReason), SqlHelper.Param("@CancelBy", cancelBy))) > 0;
        }

        /// <summary>
        /// 未打开的连接
        /// </summary>
        public SqlConnection GetConnection()
        {
            // The connection is not opened; the caller opens and disposes it.
            return new SqlConnection(DBConn.ConnString);
        }

        /// <summary>
        /// 该商品是否在本城市未完成的调拨单中
        /// </summary>
        public bool QueryDepeloyByProductAndCity(string productCode, string houseCode)
        {
            // "Same city" compares the first two characters of house codes: house "AB03" matches
            // vouchers from "AB01" or to "AB00". Statuses 0 to 4 count, so cancelled vouchers and
            // those already taken in do not.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from Redeploy r join RedeployDetail d on d.RedeployCode = r.RedeployCode where d.ProductCode = @ProductCode " +
                "and r.Status between 0 and 4 and (left(r.FromWhere, 2) = left(@House, 2) or left(r.ToWhere, 2) = left(@House, 2))",
                SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@House", houseCode))) > 0;
        }

        public void RedeployDownConfirm(string redeployCode, string byMan)
        {
            // Only a voucher at Confirm (4) records who took the goods down.
            SqlHelper.ExecuteNonQuery("update Redeploy set DownMan = @ByMan, DownTime = localtimestamp where RedeployCode = @Code and Status = 4",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ByMan", byMan));
        }

        public void RedeployUpQuantityModify(string redeployCode, string productCode, int upQuantity, string locationNo)
        {
            // There is no status guard, and every line of that product in the voucher is updated.
            SqlHelper.ExecuteNonQuery("update RedeployDetail set UpQuantity = @UpQuantity, LocationNoNew = @LocationNo where RedeployCode = @Code and ProductCode = @ProductCode",
                SqlHelper.Param("@Code", redeployCode), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@UpQuantity", upQuantity), SqlHelper.Param("@LocationNo", locationNo));
        }

        /// <summary>
        /// 已收货或已入库的调拨单中上架数与调拨数不符的明细
        /// </summary>
        public DataSet RedeployDiffQuery(string condition)
        {
            // condition follows the fixed filter, so it must start with "and" and use the r and d
            // aliases. DiffQuantity is Quality minus UpQuantity, e.g. 10 transferred and 8 put up
            // gives 2.
            return SqlHelper.ExecuteDataSet("select r.RedeployCode, r.FromWhere, r.ToWhere, d.ProductCode, d.ProductName, d.Quality, d.UpQuantity, d.Quality - d.UpQuantity DiffQuantity, d.LocationNoNew " +
                "from Redeploy r join RedeployDetail d on d.RedeployCode = r.RedeployCode where r.Status in (4, 5) and d.UpQuantity <> d.Quality " + condition + " order by r.RedeployCode, d.ProductCode");
        }

        public string GetStatus(string redeployCode)
        {
            // The status comes back as text, e.g. "2", so callers compare strings.
            return Convert.ToString(SqlHelper.ExecuteScalar("select Status from Redeploy where RedeployCode = @Code", SqlHelper.Param("@Code", redeployCode)));
        }

        /// <summary>
        /// 单号列表以逗号分隔
        /// </summary>
        public DataSet ExportRedeployDetail(string redeployCodeList)
        {
            // Quotes and spaces are stripped before splitting on commas, so "'A1', 'A2'" and
            // "A1,A2" select the same two codes.
            return SqlHelper.ExecuteDataSet(DETAIL + "where r.RedeployCode = any(string_to_array(replace(replace(@List, '''', ''), ' ', ''), ',')) order by r.RedeployCode, d.ProductCode",
                SqlHelper.Param("@List", redeployCodeList));
        }

        /// <summary>
        /// Every mode filters on exact status and type; the code and district filters are off when
        /// they are null or ''. Head mode tests the product through EXISTS, so each voucher appears
        /// once. The detail modes return one row per line, with the position in the target house as
        /// QualityPosSmall. MoveStockDetailNoCLocation keeps only lines whose target position is
        /// missing or empty. Detail rows are ordered by source location.
        /// </summary>
        private static DataSet Query(RedeployQueryMode mode, string redeployNo, string productCode, string districtCode, Type type, int status)
        {
            string where = "where r.Status = @Status and r.RedeployType = @Type and (@Code = '' or r.RedeployCode = @Code) and (@District = '' or r.DistrictCode = @District) ";
            string sql = mode == RedeployQueryMode.Head
                ? HEAD + where + "and (@ProductCode = '' or exists (select 1 from RedeployDetail d where d.RedeployCode = r.RedeployCode and d.ProductCode = @ProductCode)) order by r.RedeployCode"
                : "select r.RedeployCode, d.ProductCode, d.ProductName, d.Size, d.Quality, d.Broken, d.LocationNo, coalesce(s.QualityPos, '') QualityPosSmall from Redeploy r " +
                  "join RedeployDetail d on d.RedeployCode = r.RedeployCode left join Storage s on s.HouseCode = r.ToWhere and s.ProductCode = d.ProductCode " + where +
                  "and (@ProductCode = '' or d.ProductCode = @ProductCode)" + (mode == RedeployQueryMode.MoveStockDetailNoCLocation ? " and coalesce(s.QualityPos, '') = ''" : "") +
                  " order by d.LocationNo, d.ProductCode";
            return SqlHelper.ExecuteDataSet(sql, SqlHelper.Param("@Status", status), SqlHelper.Param("@Type", (int)type), SqlHelper.Param("@Code", redeployNo ?? ""),
                SqlHelper.Param("@District", districtCode ?? ""), SqlHelper.Param("@ProductCode", productCode ?? ""));
        }

        private static string ConditionWhere()
        {
            // TimeFlag 1 uses MakeTime, 2 uses PassTime, and any other non-zero value uses
            // ConfirmTime. IO 1 keeps statuses 2 to 4 and IO 2 keeps status 5; any IO value other
            // than 0, 1 or 2 matches no row.
            return " (@ID = '' or r.RedeployCode = @ID) and (@Source = '' or r.FromWhere = @Source) and (@Target = '' or r.ToWhere = @Target) " +
                "and (@TimeFlag = 0 or (case @TimeFlag when 1 then r.MakeTime when 2 then r.PassTime else r.ConfirmTime end) between @Begin and @End) " +
                "and (@TypeID < 0 or r.RedeployType = @TypeID) and (@IO = 0 or (@IO = 1 and r.Status between 2 and 4) or (@IO = 2 and r.Status = 5)) " +
                "and (@ProductCode = '' or exists (select 1 from RedeployDetail d where d.RedeployCode = r.RedeployCode and d.ProductCode = @ProductCode))";
        }

        private static SqlParameter[] ConditionParams(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFlag)
        {
            // Null strings become '' so their filters switch off instead of comparing against
            // null.
            return new SqlParameter[] { SqlHelper.Param("@ID", id ?? ""), SqlHelper.Param("@Source", sourceHouse ?? ""), SqlHelper.Param("@Target", targetHouse ?? ""),
                SqlHelper.Param("@TimeFlag", timeFlag), SqlHelper.Param("@Begin", beginTime), SqlHelper.Param("@End", endTime), SqlHelper.Param("@ProductCode", productCode ?? ""),
                SqlHelper.Param("@TypeID", typeID), SqlHelper.Param("@IO", ioFlag) };
        }
    }
}
