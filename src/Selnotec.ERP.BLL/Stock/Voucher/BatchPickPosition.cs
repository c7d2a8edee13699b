/*
 * Ties one position code to the OrderForm and SendForm picked there, and serves as an entry of
 * BatchPickInfo.Positions. The constructor sets all three values, and each property can be
 * reassigned afterwards without checks.
 */
namespace Selnotec.ERP.BLL.Stock.Voucher
{
    using Selnotec.ERP.BLL.Order;

    public class BatchPickPosition
    {
        private OrderForm orderForm;
        private string positionCode;
        private SendForm sendForm;

        public BatchPickPosition(string position, OrderForm order, SendForm send)
        {
            this.positionCode = position;
            this.orderForm = order;
            this.sendForm = send;
        }

        public OrderForm OrderForm
        {
            get
            {
                return this.orderForm;
            }
            set
            {
                this.orderForm = value;
            }
        }

        public string PositionCode
        {
            get
            {
                return this.positionCode;
            }
            set
            {
                this.positionCode = value;
            }
        }

        public SendForm SendForm
        {
            get
            {
                return this.sendForm;
            }
            set
            {
                this.sendForm = value;
            }
        }
    }
}
