-- 发货单视图 (送货方式、支付方式与快递公司名称), 在配送区 (45_delivery.sql) 之后加载
create view View_SendForm as
select s.*, t.TransferWay, p.PaymentType, e.CompanyName
from SendForm s
left join Transfer t on t.TransferID = s.TransferID
left join PaymentType p on p.PaymentTypeID = s.PaymentTypeID
left join ExpressCompany e on e.ExpressCompanyID = s.ExpressCompanyID;
