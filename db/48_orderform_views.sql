-- 订单主体所读的配送公司的列与邮局、站点 (表属配送 45_delivery.sql) 与订单视图

alter table ExpressCompany add column if not exists NodePath varchar(200);
alter table ExpressCompany add column if not exists IsPostOffice boolean not null default false;
insert into ExpressCompany(ExpressCompanyID, CompanyName, ParentID, NodePath, IsPostOffice) values
(901, '中国邮政', 0, ',901,', true), (902, '宅急送', 0, ',902,', false), (903, '宅急送朝阳站', 902, ',902,903,', false)
on conflict (ExpressCompanyID) do nothing;

-- 订单视图: 订单表全部列 (订单类型按 tinyint 读) 与状态名、会员、媒体、配送公司和配送员
do $$
begin
    execute 'create view vOrderForm as select '
        || (select string_agg('o.' || column_name, ', ' order by ordinal_position) from information_schema.columns
            where table_schema = current_schema() and table_name = 'orderform' and column_name not in ('ordertype', 'totalprice'))
        || ', o.OrderType::smallint as OrderType, s.StatusName, coalesce(u.IsBlacklist, false) as IsBlacklist, ut.TypeName as UserTypeName,'
        || ' coalesce(ut.UserTypeLevel, 0) as UserTypeLevel, m.MediaSourceName, e.CompanyName, dm.DeliverManName, dm.DeliverMobile,'
        || ' o.Price + o.TransferPrice + o.AdditionalPrice as TotalPrice'
        || ' from OrderForm o left join OrderStatus s on s.Status = o.Status left join Users u on u.UserID = o.UserID'
        || ' left join UserType ut on ut.UserType = o.UserType left join MediaSource m on m.SourceID = o.MediaCode'
        || ' left join ExpressCompany e on e.ExpressCompanyID = o.ExpressCompanyID left join DeliverMan dm on dm.DeliverManID = o.DeliverMan';
end $$;
create view View_OrderForm as select * from vOrderForm;
