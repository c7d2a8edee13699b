-- 报表读取的供应商表: 供应商区 (50_supplier.sql) 未建的表和列在此补上
create table if not exists Supplier (SupplierID serial primary key);
alter table Supplier
    add column if not exists SupplierName varchar(100);
