/*
 * Lists the payment types in use, either all of them or the ones offered to customers. Type '20'
 * is included only when the caller passes 1, and the UnCOD lists also drop type '01'.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public class PaymentsData
    {
        /// <summary>
        /// The trailing space after IsUse lets callers append either "order by" or further "and"
        /// conditions.
        /// </summary>
        private const string Select = "select PaymentTypeID, PaymentType from PaymentType where IsUse ";

        public DataSet ListAll()
        {
            return SqlHelper.ExecuteDataSet(Select + "order by PaymentTypeID");
        }

        public DataTable ListForCustomer()
        {
            return ListForCustomerPlus(0);
        }

        /// <summary>
        /// 客户可选的支付方式; isPhoneCmbChina 为 1 时含招行电话支付
        /// </summary>
        public DataTable ListForCustomerPlus(int isPhoneCmbChina)
        {
            // Unless @Cmb is 1, the '20' condition is false and that type is filtered out;
            // ListForCustomer always passes 0.
            return SqlHelper.ExecuteDataTable(Select + "and ForCustomer and (PaymentTypeID <> '20' or @Cmb = 1) order by PaymentTypeID", SqlHelper.Param("@Cmb", isPhoneCmbChina));
        }

        public DataTable ListUnCODForCustomer()
        {
            return ListUnCODForCustomerPlus(0);
        }

        public DataTable ListUnCODForCustomerPlus(int isPhoneCmbChina)
        {
            return SqlHelper.ExecuteDataTable(Select + "and ForCustomer and PaymentTypeID <> '01' and (PaymentTypeID <> '20' or @Cmb = 1) order by PaymentTypeID", SqlHelper.Param("@Cmb", isPhoneCmbChina));
        }
    }
}
