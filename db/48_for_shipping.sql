-- 发货读取的其他区域的列和表 (属 33_orderform; 尚未合入时在此补上) 及发货单视图
alter table OrderForm add column if not exists MoneyType varchar(10) not null default 'CNY';
alter table OrderForm add column if not exists TransferID varchar(20);
alter table OrderForm add column if not exists CallBefore boolean not null default false;
alter table OrderForm add column if not exists ReceiveTime varchar(200);
alter table OrderForm add column if not exists NeedInvoice boolean not null default false;
alter table OrderForm add column if not exists PaymentTypeID varchar(10);
alter table OrderForm add column if not exists BatchNo varchar(50);

-- 订单快照的确认 (批次发货后)
alter table OrderSnapshot add column if not exists ConfirmTime timestamp;

create view View_SendForm as
select s.*, t.TransferWay, p.PaymentType, e.CompanyName
from SendForm s
left join Transfer t on t.TransferID = s.TransferID
left join PaymentType p on p.PaymentTypeID = s.PaymentTypeID
left join ExpressCompany e on e.ExpressCompanyID = s.ExpressCompanyID;
