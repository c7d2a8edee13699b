/*
 * Stores return/exchange batches: a header in ReturnBatch, one ReturnBatchDetail row per parcel,
 * and log rows for handling inside the warehouse. Each header and parcel query filters on
 * batchType as well as the batch number, so the same number under another type is neither seen nor
 * changed; AddLog filters on neither. Header and parcel upserts take effect only while the batch
 * status is 0. EditHead has to create the header before EditDetail can add parcels, because parcel
 * rows are inserted by selecting from that header.
 */
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退换批次: 抬头, 包裹明细, 库内处理日志. batchType 为批次类型
    /// </summary>
    public class ReturnBatch
    {
        /// <summary>
        /// The left join keeps a header with no parcels as a single row whose parcel columns are
        /// null. ReturnsCode shows which parcels are already matched to a return form.
        /// </summary>
        private const string BatchLines = "select b.BatchNo, b.BatchType, b.HouseCode, b.ParcelCount, b.Status, b.Operator, b.CreateTime, d.ParcelNo, d.FormCode, d.ExpressCompanyID, d.ReturnsCode, d.ProductAmount, d.Remark " +
            "from ReturnBatch b left join ReturnBatchDetail d on d.BatchNo = b.BatchNo where b.BatchType = @Type and b.BatchNo = @BatchNo order by d.ParcelNo";

        /// <summary>
        /// 建立或修改收货中的批次抬头
        /// </summary>
        public bool EditHead(int batchType, ReturnBatchHead head)
        {
            // A new BatchNo is inserted. For an existing one, only ParcelCount, Status and Remark
            // are overwritten, and only if the stored row has the same type and status 0;
            // HouseCode and BatchType stay as they are. Example: an existing batch at status 1
            // updates no row, so the method returns false.
            return SqlHelper.ExecuteNonQuery("insert into ReturnBatch(BatchNo, BatchType, HouseCode, ParcelCount, Status, Remark) values (@BatchNo, @Type, @HouseCode, @ParcelCount, @Status, @Remark) " +
                "on conflict (BatchNo) do update set ParcelCount = excluded.ParcelCount, Status = excluded.Status, Remark = excluded.Remark where ReturnBatch.BatchType = @Type and ReturnBatch.Status = 0",
                SqlHelper.Param("@BatchNo", head.BatchNo), SqlHelper.Param("@Type", batchType), SqlHelper.Param("@HouseCode", head.HouseCode), SqlHelper.Param("@ParcelCount", head.ParcelCount),
                SqlHelper.Param("@Status", head.Status), SqlHelper.Param("@Remark", head.Remark)) > 0;
        }

        /// <summary>
        /// 向收货中的批次加入或修改包裹
        /// </summary>
        public bool EditDetail(int batchType, ReturnBatchDetail detail)
        {
            // The insert selects from ReturnBatch, so a missing header, another type or a status
            // other than 0 yields no row. Nothing is inserted or updated then, and false is
            // returned. An existing parcel number gets its fields replaced, but ReturnsCode is not
            // touched, so a parcel's match to a return form survives edits.
            return SqlHelper.ExecuteNonQuery("insert into ReturnBatchDetail(BatchNo, ParcelNo, FormCode, ExpressCompanyID, ProductAmount, Remark) select b.BatchNo, @ParcelNo, @FormCode, @ExpressCompanyID, @ProductAmount, @Remark " +
                "from ReturnBatch b where b.BatchNo = @BatchNo and b.BatchType = @Type and b.Status = 0 on conflict (BatchNo, ParcelNo) do update set FormCode = excluded.FormCode, " +
                "ExpressCompanyID = excluded.ExpressCompanyID, ProductAmount = excluded.ProductAmount, Remark = excluded.Remark", SqlHelper.Param("@BatchNo", detail.BatchNo), SqlHelper.Param("@Type", batchType),
                SqlHelper.Param("@ParcelNo", detail.ParcelNo), SqlHelper.Param("@FormCode", detail.FormCode), SqlHelper.Param("@ExpressCompanyID", detail.ExpressCompanyID),
                SqlHelper.Param("@ProductAmount", detail.ProductAmount), SqlHelper.Param("@Remark", detail.Remark)) > 0;
        }

        public DataSet QueryBatch(int batchType, string batchNo)
        {
            // Runs BatchLines, one row per parcel, in parcel order.
            return SqlHelper.ExecuteDataSet(BatchLines, SqlHelper.Param("@Type", batchType), SqlHelper.Param("@BatchNo", batchNo));
        }

        /// <summary>
        /// 在调用方的工作单元内查询 (可读到其未提交的修改)
        /// </summary>
        public DataSet QueryBatchWithUnitWork(int batchType, string batchNo)
        {
            // Runs the same query as QueryBatch with the same arguments.
            return QueryBatch(batchType, batchNo);
        }

        public SqlDataReader GetReaderByBatchNo(int batchType, string batchNo)
        {
            // The returned reader holds an open result set, so the caller must read and dispose
            // it.
            return SqlHelper.ExecuteReader("select * from ReturnBatch where BatchType = @Type and BatchNo = @BatchNo", SqlHelper.Param("@Type", batchType), SqlHelper.Param("@BatchNo", batchNo));
        }

        public SqlDataReader ExportByBatchNo(int batchType, string batchNo)
        {
            // The Chinese aliases become the export column headings. The inner join means a batch
            // with no parcels returns no rows, unlike QueryBatch. The express company name comes
            // from a left join, so an unknown company id gives a null name.
            return SqlHelper.ExecuteReader("select b.BatchNo as 批次号, b.HouseCode as 库房, d.ParcelNo as 包裹号, d.FormCode as 订单号, e.CompanyName as 快递公司, d.ReturnsCode as 退换单号, d.ProductAmount as 商品数量, d.Remark as 备注 " +
                "from ReturnBatch b join ReturnBatchDetail d on d.BatchNo = b.BatchNo left join ExpressCompany e on e.ExpressCompanyID = d.ExpressCompanyID where b.BatchType = @Type and b.BatchNo = @BatchNo order by d.ParcelNo",
                SqlHelper.Param("@Type", batchType), SqlHelper.Param("@BatchNo", batchNo));
        }

        public void AddLog(ReturnBatchInHouseLog log, string oper)
        {
            // The operator is passed separately and not read from the log object; each call adds a
            // new row.
            SqlHelper.ExecuteNonQuery("insert into ReturnBatchInHouseLog(BatchNo, ProductCode, Amount, HandleType, Remark, Oper) values (@BatchNo, @ProductCode, @Amount, @HandleType, @Remark, @Oper)",
                SqlHelper.Param("@BatchNo", log.BatchNo), SqlHelper.Param("@ProductCode", log.ProductCode), SqlHelper.Param("@Amount", log.Amount), SqlHelper.Param("@HandleType", log.HandleType),
                SqlHelper.Param("@Remark", log.Remark), SqlHelper.Param("@Oper", oper));
        }
    }
}
