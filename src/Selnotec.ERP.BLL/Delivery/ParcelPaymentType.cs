/*
 * Parcel payment options, stored as 0 for CustomerPay and 1 for ReceivePay.
 */
namespace Selnotec.ERP.BLL.Delivery
{
    public enum ParcelPaymentType
    {
        CustomerPay=0,
        ReceivePay=1
    }
}
