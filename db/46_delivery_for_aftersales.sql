-- 通知单读取的快递公司 (表属 45_delivery.sql; 尚未合入时在此建立)
create table if not exists ExpressCompany (
    ExpressCompanyID serial primary key
);
alter table ExpressCompany add column if not exists CompanyName varchar(100);
