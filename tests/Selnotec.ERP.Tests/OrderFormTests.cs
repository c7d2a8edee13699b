using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Selnotec.Card;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using Xunit;
using OrderForm = Selnotec.ERP.BLL.Order.OrderForm;
using StatusEnum = Selnotec.ERP.BLL.Order.OrderForm.StatusEnum;

namespace Selnotec.ERP.Tests
{
    [Collection("db")]
    public class OrderFormTests
    {
        private static int mSeq;

        private static string Unique(string prefix)
        {
            return prefix + DateTime.Now.Ticks % 100000000 + Interlocked.Increment(ref mSeq);
        }

        /// <summary>
        /// 会员及其账户 (余额、积分)
        /// </summary>
        private static int NewUser(decimal money = 0, int points = 0)
        {
            int userId = Convert.ToInt32(DatabaseFixture.Scalar("insert into Users(UserName, UserPwd, TrueName) values('" + Unique("of") + "', 'x', '张三') returning UserID"));
            DatabaseFixture.Scalar(string.Format("insert into Bank(UserID, UserMoney, Points) values({0}, {1}, {2})", userId, money, points));
            return userId;
        }

        /// <summary>
        /// 电话下单: 一行明细
        /// </summary>
        private static OrderForm PlaceOrder(int userId, decimal price = 200m, StatusEnum status = StatusEnum.Unsure, string payment = OrderForm.CODCode)
        {
            OrderForm of = new OrderForm { UserID = userId, UserName = "u" + userId, UserTrueName = "张三", Addressee = "李四", Province = "北京", City = "北京", Area = "朝阳区",
                AreaID = "110105", Address = "建国路1号", Postalcode = "100020", Phone = "010-1", MobilePhone = "13800000000", TransferID = "1", TransferWay = "普通快递",
                TransferPrice = 10m, Status = status, PaymentTypeID = payment, PaymentType = "货到付款", HouseCode = "BJ", CSNo = "cs1", CSName = "客服甲", Price = price, Email = "a@b.c" };
            of.AllDetailTable.Rows.Add("P0001001", "衬衫", "件", 2, price / 2, "L", "0", 1, price, false, 0, 0, 0, "0", price / 2, "", "", 0m);
            of.PromotionList.Add(new OrderPromotionInfo { PromotionId = "PM1", PromotionName = "满减", Discount = 5m });
            of.Log.Operater = "客服甲";
            of.Create();
            return of;
        }

        private static OrderInfo NewOrderInfo(int userId, decimal goods = 300m, decimal discount = 10m)
        {
            OrderInfo order = new OrderInfo { UserID = userId, UserName = "u" + userId, Status = (int)StatusEnum.Unsure, PaymentTypeId = OrderForm.BalanceCode, PaymentType = "账户余额", HouseCode = "BJ" };
            order.ShipInfo = new OrderShipInfo { Addressee = "王五", Province = "上海", City = "上海", Area = "浦东", Address = "世纪大道1号", TransferId = "1", TransferWay = "普通快递", Phone = "021-1" };
            order.SumInfo.GoodsSum = goods;
            order.SumInfo.DiscountSum = discount;
            order.SumInfo.Freight = 10m;
            order.Details.Add(new OrderDetailInfo(0, "P0002001", "外套", "件", 1, goods / 3, 0, "M", "0", 1, 0, 0));
            order.Details.Add(new OrderDetailInfo(0, "P0002002", "裤子", "件", 2, goods / 3, 0, "M", "0", 1, 0, 0));
            return order;
        }

        [Fact]
        public void CreateSavesTheOrderItsLinesPromotionsAndLog()
        {
            int userId = NewUser();
            OrderForm of = PlaceOrder(userId);
            Assert.True(of.FormCode >= 100000000000);

            OrderForm read = new OrderForm(of.FormCode);
            Assert.Equal(userId, read.UserID);
            Assert.Equal("李四", read.Addressee);
            Assert.Equal(StatusEnum.Unsure, read.Status);
            Assert.Equal("等待客服处理", read.StatusName);
            Assert.Equal(210m, read.TotalPrice);
            Assert.Equal("个人用户", read.UserTypeName);
            read.GetDetail();
            Assert.Equal(1, read.AllDetailTable.Rows.Count);
            Assert.Equal(200m, read.AllDetailTable.Rows[0]["TotalPrice"]);
            read.GetLogTable();
            Assert.Contains("创建订单", read.LogTable.Rows[0]["LogTxt"].ToString());
            Assert.True(read.IsAppliedPromotion(of.FormCode, "PM1"));
            Assert.Equal("满减", read.GetPromotionByFormCode(of.FormCode).Rows[0]["PromotionName"]);
            Assert.True(OrderForm.TryParseOrderNumber(of.FormCode.ToString(), out long parsed));
            Assert.Equal(of.FormCode, parsed);
            Assert.Throws<Exception>(() => new OrderForm().Create());
        }
    }
}
