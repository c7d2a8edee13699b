-- 发货用到的其他区域的表: 订单快照的确认时间 (33_orderform 的表), 发货单视图 (送货方式、支付方式与快递公司名称)
alter table OrderSnapshot add column if not exists ConfirmTime timestamp;

create view View_SendForm as
select s.*, t.TransferWay, p.PaymentType, e.CompanyName
from SendForm s
left join Transfer t on t.TransferID = s.TransferID
left join PaymentType p on p.PaymentTypeID = s.PaymentTypeID
left join ExpressCompany e on e.ExpressCompanyID = s.ExpressCompanyID;
