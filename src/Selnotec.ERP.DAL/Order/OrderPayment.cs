/*
 * Records payments against orders and answers questions about them: totals paid, card usage,
 * refundable amounts and per-card sums. A new payment is inserted and added to the order's
 * PaidPrice in one SQL statement that also reports any overpayment. The totals come from one
 * shared Sum helper and the per-card listings from CardPay; each appends an extra SQL condition to
 * a fixed query. Account-balance payment is done by a database function whose single result row is
 * unpacked here.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单付款
    /// </summary>
    public class OrderPayment
    {
        /// <summary>
        /// The left join keeps payments whose PaymentTypeID has no PaymentType row; for those,
        /// PaymentType and CanReturn come back null.
        /// </summary>
        private const string Select = "select p.AutoID, p.FormCode, p.PaymentTypeID, t.PaymentType, p.PaymentBank, p.PaymentComment, p.PaymentSum, p.PaymentTime, p.CardNum, p.MoneyType, p.InputMan, p.ByPeople, p.IsCancel, t.CanReturn from OrderPayment p left join PaymentType t on t.PaymentTypeID = p.PaymentTypeID";

        /// <summary>
        /// 记录一笔付款并累加订单已付金额 (至多到应付); diff 为付款后已付超出应付的金额, 由调用方退回
        /// </summary>
        public bool Add(long formCode, string paymentTypeID, string paymentBank, string paymentComment, decimal paymentSum, DateTime paymentTime, string cardNum, string moneyType, string inputMan, string byPeople, out decimal diff)
        {
            // The insert in p runs only when the order exists. t adds the new sum to PaidPrice and
            // takes Price + TransferPrice + AdditionalPrice as the total. PaidPrice becomes
            // least(Paid, greatest(Total, old PaidPrice)), so it is capped at the total unless it
            // was already above it. Example: total 100, paid 80, pay 50 gives Paid 130, PaidPrice
            // 100 and a returned difference of 30. Paying 10 instead returns -10, the amount still
            // owed.
            object result = SqlHelper.ExecuteScalar("with p as (insert into OrderPayment(FormCode, PaymentTypeID, PaymentBank, PaymentComment, PaymentSum, PaymentTime, CardNum, MoneyType, InputMan, ByPeople) "
                + "select @FormCode, @PaymentTypeID, @PaymentBank, @PaymentComment, @PaymentSum, @PaymentTime, @CardNum, @MoneyType, @InputMan, @ByPeople where exists(select 1 from OrderForm where FormCode = @FormCode) returning FormCode, PaymentSum) "
                + ", t as (select FormCode, PaidPrice + (select PaymentSum from p) as Paid, Price + TransferPrice + AdditionalPrice as Total from OrderForm where FormCode = @FormCode) "
                + "update OrderForm o set PaidPrice = least(t.Paid, greatest(t.Total, o.PaidPrice)), PayTime = localtimestamp from p join t on t.FormCode = p.FormCode where o.FormCode = p.FormCode returning t.Paid - t.Total",
                SqlHelper.Param("@FormCode", formCode), SqlHelper.Param("@PaymentTypeID", paymentTypeID), SqlHelper.Param("@PaymentBank", paymentBank), SqlHelper.Param("@PaymentComment", paymentComment),
                SqlHelper.Param("@PaymentSum", paymentSum), SqlHelper.Param("@PaymentTime", paymentTime), SqlHelper.Param("@CardNum", cardNum), SqlHelper.Param("@MoneyType", moneyType),
                SqlHelper.Param("@InputMan", inputMan), SqlHelper.Param("@ByPeople", byPeople));
            // When the order is missing, p is empty, the update matches no row and nothing comes
            // back, so diff is 0 and the method returns false.
            diff = result == null ? 0 : Convert.ToDecimal(result);
            return result != null;
        }

        /// <summary>
        /// 多个订单的付款, codeString 为逗号分隔的订单号
        /// </summary>
        public DataSet GetPaymentByFormCodeString(string codeString)
        {
            return SqlHelper.ExecuteDataSet(Select + " where p.FormCode in (" + codeString + ") order by p.FormCode, p.AutoID");
        }

        /// <summary>
        /// 已支付金额 (不含取消)
        /// </summary>
        public decimal StatPaid(long formCode)
        {
            // An empty filter counts every non-cancelled payment, including those whose type is
            // not found in PaymentType.
            return Sum("", formCode);
        }

        /// <summary>
        /// 卡支付金额
        /// </summary>
        public decimal IsUsedCard(long formCode)
        {
            // A condition on t.CardType drops payments whose type has no PaymentType row, because
            // the left-joined columns are null for them.
            return Sum(" and t.CardType is not null", formCode);
        }

        public decimal IsUsedCardA(long formCode)
        {
            return Sum(" and t.CardType = 'A'", formCode);
        }

        public decimal IsUsedCardB(long formCode)
        {
            return Sum(" and t.CardType = 'B'", formCode);
        }

        public decimal IsUsedCardB2(long formCode)
        {
            return Sum(" and t.CardType = 'B2'", formCode);
        }

        public decimal IsUsedCardC(long formCode)
        {
            return Sum(" and t.CardType = 'C'", formCode);
        }

        /// <summary>
        /// 可退款金额: 可退的支付方式的有效付款
        /// </summary>
        public decimal GetCanReturnPaid(long formCode)
        {
            // CanReturn is used directly as a boolean condition; payments with a null CanReturn
            // are not counted.
            return Sum(" and t.CanReturn", formCode);
        }

        public DataSet ListValidByFormCode(long formCode)
        {
            // Cancelled payments are left out here, while ListByFormCode below returns them as
            // well.
            return SqlHelper.ExecuteDataSet(Select + " where p.FormCode = @FormCode and not p.IsCancel order by p.AutoID", SqlHelper.Param("@FormCode", formCode));
        }

        public SqlDataReader ListByFormCode(long formCode)
        {
            // Returns an open reader instead of a filled DataSet, so the caller has to read it and
            // dispose of it.
            return SqlHelper.ExecuteReader(Select + " where p.FormCode = @FormCode order by p.AutoID", SqlHelper.Param("@FormCode", formCode));
        }

        /// <summary>
        /// 用客户账户余额支付订单未付金额, 返回: 1 已支付, 0 余额为零, -1 订单无需支付或不存在
        /// </summary>
        public int PayByUserAccount(long orderID, string byPeople, out decimal accountBalance, out decimal orderPaidSum)
        {
            // Only the first row is read, so the database function must return at least one row
            // with Balance, PaidSum and Result columns. The order id is passed in as @FormCode.
            DataRow row = SqlHelper.ExecuteDataTable("select * from PayByUserAccount(@FormCode, @ByPeople)",
                SqlHelper.Param("@FormCode", orderID), SqlHelper.Param("@ByPeople", byPeople)).Rows[0];
            accountBalance = Convert.ToDecimal(row["Balance"]);
            orderPaidSum = Convert.ToDecimal(row["PaidSum"]);
            return Convert.ToInt32(row["Result"]);
        }

        /// <summary>
        /// 各卡的有效支付总额
        /// </summary>
        public DataSet GetCardValidPay(long formCode)
        {
            return CardPay(" and not p.IsCancel", formCode);
        }

        /// <summary>
        /// 各卡的支付总额 (含取消)
        /// </summary>
        public DataSet GetCardAllPay(long formCode)
        {
            return CardPay("", formCode);
        }

        private static DataSet CardPay(string filter, long formCode)
        {
            // The inner join together with "CardType is not null" keeps only card payment types.
            // The filter is appended before "group by", so it has to be a condition that starts
            // with " and".
            return SqlHelper.ExecuteDataSet("select p.CardNum, p.PaymentTypeID, sum(p.PaymentSum) as PaymentSum from OrderPayment p inner join PaymentType t on t.PaymentTypeID = p.PaymentTypeID where p.FormCode = @FormCode and t.CardType is not null"
                + filter + " group by p.CardNum, p.PaymentTypeID order by p.CardNum", SqlHelper.Param("@FormCode", formCode));
        }

        private static decimal Sum(string filter, long formCode)
        {
            // coalesce turns the sum over no matching rows into 0 rather than null. Cancelled
            // payments are always excluded, and each caller's filter narrows the set further.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar("select coalesce(sum(p.PaymentSum), 0) from OrderPayment p left join PaymentType t on t.PaymentTypeID = p.PaymentTypeID where p.FormCode = @FormCode and not p.IsCancel" + filter,
                SqlHelper.Param("@FormCode", formCode)));
        }

        /// <summary>
        /// 记录付款对象 (卡支付记卡号)
        /// </summary>
        public bool Add(Selnotec.ERP.Model.Order.OrderPaymentInfo pay, out decimal diff)
        {
            // A PayTime of DateTime.MinValue is taken to mean unset and is replaced with the
            // current time. A null Card gives a null card number, the currency is fixed to "CNY",
            // and ByPeople fills both the InputMan and ByPeople columns.
            return Add(pay.Order.Id, pay.TypeId, pay.Paybank, pay.Comment, pay.PaySum, pay.PayTime == DateTime.MinValue ? DateTime.Now : pay.PayTime,
                pay.Card == null ? null : pay.Card.CardID, "CNY", pay.ByPeople, pay.ByPeople, out diff);
        }
    }
}
