/*
 * Builds a snapshot DTO from an order model by copying the order's totals, buyer, lines,
 * promotions and suits into a SnapshotContent. The time point, buyer level and status enums are
 * stored as their names, and each list is mapped element by element with List.ConvertAll through
 * the private converters below. Order-level and line-level promotions go through one converter
 * that keeps only Id and Name.
 */
using System;
using Selnotec.Services.Order.DTO;
using Selnotec.ERP.Model.Order;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Promotions.DTO;

namespace Selnotec.ERP.BLL.Order
{
    public class OrderSnapshotConverter
    {
        public static SnapshotDTO OrderInfoToSnapshotDTO(OrderInfo orderInfo, SnapshotTimePoint timePoint)
        {
            var snapshot = new SnapshotDTO();
            // Enum.GetName returns null for a value with no named member, so an undefined time
            // point leaves TimePoint null.
            snapshot.TimePoint = Enum.GetName(typeof(SnapshotTimePoint), timePoint);
            snapshot.OrderId = orderInfo.Id.ToString();

            SnapshotContent snapshotContent = new SnapshotContent();
            
            // True only for OrdinaryOrder; every other order type turns generic promotions off.
            snapshotContent.ApplyGenericPromotion = (orderInfo.OrderType == Selnotec.ERP.Model.Order.OrderType.OrdinaryOrder);

            snapshotContent.Buyer = new CustomerDTO() 
            { 
                Level = Enum.GetName(typeof(Selnotec.Services.Customers.DTO.Level), orderInfo.UserLevel),
                MediumId = orderInfo.WebSourceUserName
            };
            snapshotContent.Freight = orderInfo.SumInfo.Freight;
            // ConvertAll needs Details, Promotions and Suits to be non-null lists; a null list
            // throws NullReferenceException.
            snapshotContent.Items = orderInfo.Details.ConvertAll<OrderItem>(OrderDetailInfoToOrderItem);
            snapshotContent.OrderSum = orderInfo.TotalSum;
            snapshotContent.Promotions = orderInfo.Promotions.ConvertAll<PromotionItem>(OrderPromotionToPromotionItem);
            
            //Snapshot-CustomerId 留空
            snapshotContent.Suits = orderInfo.Suits.ConvertAll<CustomSuitDTO>(OrderSuitInfoToSuitItem);
            
            snapshot.Snapshot = snapshotContent;
            // Status is always the Confirmed name, whatever the time point.
            snapshot.Status = Enum.GetName(typeof(SnapshotStatus), SnapshotStatus.Confirmed);
            return snapshot;     
        }

        private static CustomSuitDTO OrderSuitInfoToSuitItem(OrderSuitInfo orderSuitInfo)
        {
            return new CustomSuitDTO()
            {
                Id = orderSuitInfo.Code,
                SerialNumber = orderSuitInfo.SuitSerial
            };
        }
        
        private static OrderItem OrderDetailInfoToOrderItem(OrderDetailInfo detail)
        {
            return new OrderItem()
            {
                Amount = detail.OrderAmount,
                CategoryIds = detail.SaleCategories,
                Discount = detail.Discount,
                Id = detail.LineId,
                IsPresent = detail.IsLargess,
                Name = detail.ProductName,
                PointsEarned = detail.PresentPoint,
                PointsSpent = detail.Points,
                Price = detail.SellPrice,
                ProductId = detail.ProductId,
                Promotions = detail.Promotions.ConvertAll<PromotionItem>(PromotionInfoToPromotionItem),
                Size = detail.Size,
                SkuId = detail.ProductCode,
                SpecialOfferType = detail.SpecialOfferType,
                SuitId = detail.SuitCode,
                SuitSerial = detail.SuitSerial
            };
        }

        private static PromotionItem OrderPromotionToPromotionItem(OrderPromotion orderPromotion)
        {
            // Unwraps the order promotion so it maps exactly like a line's promotion.
            return PromotionInfoToPromotionItem(orderPromotion.Promotion);
        }

        private static PromotionItem PromotionInfoToPromotionItem(PromotionInfo promotionInfo)
        {
            return new PromotionItem()
           {
               Id = promotionInfo.Id,
               Name = promotionInfo.Name
           };
        }
    }
}
