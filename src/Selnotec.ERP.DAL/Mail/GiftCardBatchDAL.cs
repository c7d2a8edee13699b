/*
 * Stores gift card batches in GiftCardBatch and their card numbers in BatchGiftCard. Import and
 * add share one statement (Insert) and one parameter builder (Params); they differ in which fields
 * are null and in IsImport. The insert creates the batch and all its cards in one round trip and
 * returns the BatchID. Update touches only the batch row, so existing card numbers are not
 * regenerated when CardNumber or CardBatchID changes. Delete removes the cards before the batch.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Mail;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 礼品卡批次: 建批次时按卡数量生成卡号(批次名 + 6 位序号)
    /// </summary>
    public class GiftCardBatchDAL
    {
        /// <summary>
        /// BatchID 0 takes the next sequence value; any other value is used as given. CTE c
        /// generates cards 1..CardNumber, each named CardBatchID plus a zero-padded six-digit
        /// index. Example: "GB" with 3 cards gives GB000001, GB000002 and GB000003. CardNumber 0
        /// creates no cards. Both data-modifying CTEs run even though the final select reads only
        /// b.
        /// </summary>
        private const string Insert = "with b as (insert into GiftCardBatch(BatchID, CardBatchID, CardSum, CardType, CardNumber, BeginTime, EndTime, NeedSum, UserType, IsMulti, AllowExp, AllowSpe, AllowTrans, " +
            "Accounting, DeptNO, NeedCommission, Applicant, Remarks, CreatePerson, Memo, IsImport) values(coalesce(nullif(@BatchID, 0), nextval('giftcardbatch_batchid_seq')), @CardBatchID, @CardSum, @CardType, " +
            "@CardNumber, cast(@BeginTime as timestamp), cast(@EndTime as timestamp), @NeedSum, @UserType, @IsMulti, @AllowExp, @AllowSpe, @AllowTrans, @Accounting, @DeptNO, @NeedCommission, " +
            "@Applicant, @Remarks, @CreatePerson, @Memo, @IsImport) returning BatchID, CardBatchID, CardNumber), " +
            "c as (insert into BatchGiftCard(CardID, BatchID) select b.CardBatchID || lpad(n::text, 6, '0'), b.BatchID from b, generate_series(1, b.CardNumber) n) select BatchID from b";

        public int ImportGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, int UserType, string IsMulti, string AllowExp, string AllowSpe, string AllowTrans, string DeptNO, string Applicant, string Remarks, string CreatePerson)
        {
            // Import passes null for CardType, Accounting, NeedCommission and Memo, and sets
            // IsImport true. UserType arrives as an int and is sent as text.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(Insert, Params(BatchID, CardBatchID, CardSum, null, CardNumber, BeginTime, EndTime, NeedSum, UserType.ToString(), IsMulti, AllowExp, AllowSpe, AllowTrans,
                null, DeptNO, null, Applicant, Remarks, CreatePerson, null, true)));
        }

        public int AddGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, string CardType, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, string UserType, string IsMulti, string AllowExp,
            string AllowSpe, string AllowTrans, int Accounting, string DeptNO, string NeedCommission, string Applicant, string Remarks, string CreatePerson, string Memo)
        {
            // The same statement as import, with every field set and IsImport false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(Insert, Params(BatchID, CardBatchID, CardSum, CardType, CardNumber, BeginTime, EndTime, NeedSum, UserType, IsMulti, AllowExp, AllowSpe, AllowTrans,
                Accounting, DeptNO, NeedCommission, Applicant, Remarks, CreatePerson, Memo, false)));
        }

        public void UpdateGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, string CardType, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, string UserType, string IsMulti, string AllowExp,
            string AllowSpe, string AllowTrans, int Accounting, string DeptNO, string NeedCommission, string Applicant, string Remarks, string Memo)
        {
            // CreatePerson and IsImport are not referenced by this statement, so the creator and
            // the import flag keep their stored values.
            SqlHelper.ExecuteNonQuery("update GiftCardBatch set CardBatchID = @CardBatchID, CardSum = @CardSum, CardType = @CardType, CardNumber = @CardNumber, BeginTime = cast(@BeginTime as timestamp), " +
                "EndTime = cast(@EndTime as timestamp), NeedSum = @NeedSum, UserType = @UserType, IsMulti = @IsMulti, AllowExp = @AllowExp, AllowSpe = @AllowSpe, AllowTrans = @AllowTrans, Accounting = @Accounting, " +
                "DeptNO = @DeptNO, NeedCommission = @NeedCommission, Applicant = @Applicant, Remarks = @Remarks, Memo = @Memo where BatchID = @BatchID",
                Params(BatchID, CardBatchID, CardSum, CardType, CardNumber, BeginTime, EndTime, NeedSum, UserType, IsMulti, AllowExp, AllowSpe, AllowTrans, Accounting, DeptNO, NeedCommission, Applicant, Remarks, null, Memo, false));
        }

        public void DeleteGiftCardBatch(int BatchID)
        {
            // Both deletes run in one command, cards first, so no card outlives its batch.
            SqlHelper.ExecuteNonQuery("delete from BatchGiftCard where BatchID = @BatchID; delete from GiftCardBatch where BatchID = @BatchID", SqlHelper.Param("@BatchID", BatchID));
        }

        public GiftCardBatch GetGiftCardBatchModel(int BatchID)
        {
            DataTable dt = SqlHelper.ExecuteDataTable("select * from GiftCardBatch where BatchID = @BatchID", SqlHelper.Param("@BatchID", BatchID));
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = dt.Rows[0];
            // A null BeginTime or EndTime becomes DateTime.MinValue and a null NeedSum becomes 0.
            // BatchID, CardSum, CardNumber and IsImport are cast directly and need non-null
            // values. Other string columns go through ToString, so nulls there become empty
            // strings. IsMulti, the Allow flags, Accounting and NeedCommission are not copied into
            // the model.
            return new GiftCardBatch
            {
                BatchID = (int)row["BatchID"], CardBatchID = row["CardBatchID"].ToString(), CardSum = (decimal)row["CardSum"], CardType = row["CardType"].ToString(),
                CardNumber = (int)row["CardNumber"], BeginTime = row["BeginTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["BeginTime"],
                EndTime = row["EndTime"] == DBNull.Value ? DateTime.MinValue : (DateTime)row["EndTime"], NeedSum = row["NeedSum"] == DBNull.Value ? 0 : (decimal)row["NeedSum"],
                UserType = row["UserType"].ToString(), DeptNO = row["DeptNO"].ToString(), Applicant = row["Applicant"].ToString(), Remarks = row["Remarks"].ToString(),
                Memo = row["Memo"].ToString(), IsImport = (bool)row["IsImport"]
            };
        }

        /// <summary>
        /// 条件为空时不作限制
        /// </summary>
        public DataTable SearchGiftCardBatch(string CardBatchID, string DeptNo)
        {
            // Null or empty arguments become '' and switch their condition off. CardBatchID is
            // matched as a substring, DeptNO exactly.
            return SqlHelper.ExecuteDataTable("select BatchID, CardBatchID, CardSum, CardType, CardNumber, BeginTime, EndTime, DeptNO, Applicant, CreateTime from GiftCardBatch " +
                "where (@CardBatchID = '' or CardBatchID like '%' || @CardBatchID || '%') and (@DeptNO = '' or DeptNO = @DeptNO) order by BatchID",
                SqlHelper.Param("@CardBatchID", CardBatchID ?? ""), SqlHelper.Param("@DeptNO", DeptNo ?? ""));
        }

        public bool CheckCardBatchIDExist(string CardBatchID)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select count(*) from GiftCardBatch where CardBatchID = @CardBatchID", SqlHelper.Param("@CardBatchID", CardBatchID))) > 0;
        }

        public string GetGiftCardMemo(string CardID)
        {
            // An unknown card, or a batch with a null Memo, gives an empty string through
            // Convert.ToString.
            return Convert.ToString(SqlHelper.ExecuteScalar("select b.Memo from BatchGiftCard c join GiftCardBatch b on b.BatchID = c.BatchID where c.CardID = @CardID", SqlHelper.Param("@CardID", CardID)));
        }

        /// <summary>
        /// 批次的全部卡号, 逗号分隔
        /// </summary>
        public string GetGiftCardIdByBatchId(string batchId)
        {
            // batchId is cast to integer by the database. For a batch with no cards, string_agg
            // yields null, which is returned as an empty string.
            return Convert.ToString(SqlHelper.ExecuteScalar("select string_agg(CardID, ',' order by CardID) from BatchGiftCard where BatchID = cast(@BatchID as integer)", SqlHelper.Param("@BatchID", batchId)));
        }

        private static SqlParameter[] Params(int BatchID, string CardBatchID, decimal CardSum, string CardType, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, string UserType, string IsMulti,
            string AllowExp, string AllowSpe, string AllowTrans, object Accounting, string DeptNO, string NeedCommission, string Applicant, string Remarks, string CreatePerson, string Memo, bool IsImport)
        {
            // The parameter names are fixed, so the update statement can reuse this builder and
            // leave some names unreferenced. Accounting is typed object so that import can send
            // null.
            return new SqlParameter[] { SqlHelper.Param("@BatchID", BatchID), SqlHelper.Param("@CardBatchID", CardBatchID), SqlHelper.Param("@CardSum", CardSum), SqlHelper.Param("@CardType", CardType),
                SqlHelper.Param("@CardNumber", CardNumber), SqlHelper.Param("@BeginTime", BeginTime), SqlHelper.Param("@EndTime", EndTime), SqlHelper.Param("@NeedSum", NeedSum),
                SqlHelper.Param("@UserType", UserType), SqlHelper.Param("@IsMulti", IsMulti), SqlHelper.Param("@AllowExp", AllowExp), SqlHelper.Param("@AllowSpe", AllowSpe),
                SqlHelper.Param("@AllowTrans", AllowTrans), SqlHelper.Param("@Accounting", Accounting), SqlHelper.Param("@DeptNO", DeptNO), SqlHelper.Param("@NeedCommission", NeedCommission),
                SqlHelper.Param("@Applicant", Applicant), SqlHelper.Param("@Remarks", Remarks), SqlHelper.Param("@CreatePerson", CreatePerson), SqlHelper.Param("@Memo", Memo), SqlHelper.Param("@IsImport", IsImport) };
        }
    }
}
