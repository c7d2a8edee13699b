-- 报表读取的商品表: 商品区 (10_product.sql) 未建的表和列在此补上
create table if not exists Product (ProductCode varchar(20) primary key);
alter table Product
    add column if not exists ProductName varchar(100),
    add column if not exists RootCode varchar(10),
    add column if not exists DirCode varchar(10),
    add column if not exists BrandID integer;
