/*
 * Manages supplier bills and the print snapshots of payments. Create stores a bill at the default
 * status and writes its new Id back into the passed object. Confirm moves status-0 bills to 1 and
 * attaches them to a payment. Approve moves that payment's status-1 bills to 2, and Default
 * returns them to 0 and detaches them. Cancel voids only status-0 bills. Query methods map rows
 * through ReadList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.Supplier;

namespace Selnotec.ERP.DAL.Supplier
{
    /// <summary>
    /// 供应商账单 (Status: 0 未结算, 1 结算确认, 2 已结算, -1 作废)
    /// </summary>
    public class SupplierBill
    {
        /// <summary>
        /// Ends with a space so callers append "where ..." directly. The column set matches what
        /// ReadList reads.
        /// </summary>
        private const string Fields = "select Id, SupplierId, ContractCode, BillSum, Remarks, Recorder, RecordTime, Status, PayInfoId from SupplierBill ";

        public void Create(SupplierBillInfo info)
        {
            // Status, RecordTime and PayInfoId are not supplied, so they take the table's
            // defaults. The Id from returning is written into the caller's object.
            info.Id = Convert.ToInt32(SqlHelper.ExecuteScalar("insert into SupplierBill(SupplierId, ContractCode, BillSum, Remarks, Recorder) values(@SupplierId, @ContractCode, @BillSum, @Remarks, @Recorder) returning Id",
                SqlHelper.Param("@SupplierId", info.SupplierId), SqlHelper.Param("@ContractCode", info.ContractCode), SqlHelper.Param("@BillSum", info.BillSum),
                SqlHelper.Param("@Remarks", info.Remarks), SqlHelper.Param("@Recorder", info.Recorder)));
        }

        /// <summary>
        /// 只有未结算的账单可以作废
        /// </summary>
        public bool Cancel(int id)
        {
            // Returns false when the bill does not exist or has already left status 0.
            return SqlHelper.ExecuteNonQuery("update SupplierBill set Status = -1 where Id = @Id and Status = 0", SqlHelper.Param("@Id", id)) > 0;
        }

        public void SettleBalanceConfirm(List<string> billIds, int payInfoId)
        {
            // The ID strings are cast to an integer array in SQL, so a non-numeric ID fails the
            // whole statement. IDs not at status 0 are skipped silently, and the count is
            // discarded.
            SqlHelper.ExecuteNonQuery("update SupplierBill set Status = 1, PayInfoId = @PayInfoId where Id = any(cast(@Ids as integer[])) and Status = 0",
                SqlHelper.Param("@PayInfoId", payInfoId), SqlHelper.Param("@Ids", billIds.ToArray()));
        }

        public void SettleBalanceApprove(int payInfoId)
        {
            // Only bills this payment has confirmed move to 2.
            SqlHelper.ExecuteNonQuery("update SupplierBill set Status = 2 where PayInfoId = @PayInfoId and Status = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void SettleBalanceDefault(int payInfoId)
        {
            // Undoes the confirmation for bills still at 1. Bills already at 2 keep their payment
            // link.
            SqlHelper.ExecuteNonQuery("update SupplierBill set Status = 0, PayInfoId = null where PayInfoId = @PayInfoId and Status = 1", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public IList<SupplierBillInfo> Query(int supplierId, DateTime begin, DateTime end, int state)
        {
            // Exact status match over a half-open [begin, end) window on RecordTime.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where SupplierId = @SupplierId and RecordTime >= @Begin and RecordTime < @End and Status = @Status order by Id",
                SqlHelper.Param("@SupplierId", supplierId), SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@Status", state)));
        }

        /// <summary>
        /// state 为空时不限状态
        /// </summary>
        public IList<SupplierBillInfo> QueryByContract(string contractCode, DateTime begin, DateTime end, string state)
        {
            // A null or "" state takes the '' branch and returns every status. A value such as "1"
            // is cast to integer and matched exactly.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where ContractCode = @ContractCode and RecordTime >= @Begin and RecordTime < @End and (@Status = '' or Status = cast(nullif(@Status, '') as integer)) order by Id",
                SqlHelper.Param("@ContractCode", contractCode), SqlHelper.Param("@Begin", begin), SqlHelper.Param("@End", end), SqlHelper.Param("@Status", state ?? "")));
        }

        public IList<SupplierBillInfo> QueryUnBalancedByPayInfoId(int payInfoId)
        {
            // Returns every status except 2. Through this class's methods, only confirmed status-1
            // bills carry a PayInfoId without being settled.
            return ReadList(SqlHelper.ExecuteDataTable(Fields + "where PayInfoId = @PayInfoId and Status <> 2 order by Id", SqlHelper.Param("@PayInfoId", payInfoId)));
        }

        public void InsertPayInfoPrintSnap(string payInfoId, decimal yingfuzhangkuan, decimal daoqiyingfu, decimal gongyingshangqianfei, decimal leijikouzhibaojin, decimal yibaoweipi)
        {
            // Adds a new row on each call without checking for an existing snapshot of the same
            // payment.
            SqlHelper.ExecuteNonQuery("insert into PayInfoPrintSnap(PayInfoId, Yingfuzhangkuan, Daoqiyingfu, Gongyingshangqianfei, Leijikouzhibaojin, Yibaoweipi) values(@PayInfoId, @Y1, @Y2, @Y3, @Y4, @Y5)",
                SqlHelper.Param("@PayInfoId", payInfoId), SqlHelper.Param("@Y1", yingfuzhangkuan), SqlHelper.Param("@Y2", daoqiyingfu), SqlHelper.Param("@Y3", gongyingshangqianfei),
                SqlHelper.Param("@Y4", leijikouzhibaojin), SqlHelper.Param("@Y5", yibaoweipi));
        }

        public DataSet ExistPayInfoInSnap(string payInfoId)
        {
            // Returns the snapshot rows themselves, so callers test the row count to learn whether
            // one exists.
            return SqlHelper.ExecuteDataSet("select PayInfoId, Yingfuzhangkuan, Daoqiyingfu, Gongyingshangqianfei, Leijikouzhibaojin, Yibaoweipi, SnapTime from PayInfoPrintSnap where PayInfoId = @PayInfoId",
                SqlHelper.Param("@PayInfoId", payInfoId));
        }

        public void InsertPayInfoPrintSnapBySerialize(string payInfoId, byte[] data)
        {
            // Stores the bytes as given. Their format is whatever the caller serialized.
            SqlHelper.ExecuteNonQuery("insert into PayInfoPrintSnapData(PayInfoId, Data) values(@PayInfoId, @Data)", SqlHelper.Param("@PayInfoId", payInfoId), SqlHelper.Param("@Data", data));
        }

        public DataSet ExistPayInfoInSnapBySerialize(string payInfoId)
        {
            return SqlHelper.ExecuteDataSet("select PayInfoId, Data, SnapTime from PayInfoPrintSnapData where PayInfoId = @PayInfoId", SqlHelper.Param("@PayInfoId", payInfoId));
        }

        private static IList<SupplierBillInfo> ReadList(DataTable t)
        {
            List<SupplierBillInfo> list = new List<SupplierBillInfo>();
            foreach (DataRow row in t.Rows)
            {
                // ContractCode and Remarks go through ToString, so DBNull becomes "". Recorder and
                // the other direct casts throw on DBNull. A null PayInfoId maps to 0.
                list.Add(new SupplierBillInfo { Id = (int)row["Id"], SupplierId = (int)row["SupplierId"], ContractCode = row["ContractCode"].ToString(), BillSum = (decimal)row["BillSum"],
                    Remarks = row["Remarks"].ToString(), Recorder = (string)row["Recorder"], RecordTime = (DateTime)row["RecordTime"], Status = (int)row["Status"],
                    PayInfoId = row["PayInfoId"] == DBNull.Value ? 0 : (int)row["PayInfoId"] });
            }
            return list;
        }
    }
}
