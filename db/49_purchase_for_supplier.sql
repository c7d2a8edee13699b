-- 进货单 (入库通知单): 供应商、合同、冲红和报表读取的列; 属主的文件先加载时只补缺
create table if not exists Purchase (
    PurchaseCode varchar(30) primary key
);
alter table Purchase add column if not exists SupplierID integer;
alter table Purchase add column if not exists ContractCode varchar(30);
alter table Purchase add column if not exists HouseCode varchar(20);
alter table Purchase add column if not exists CreateTime timestamp not null default localtimestamp;
alter table Purchase add column if not exists PurchaseTime timestamp;

create table if not exists PurchaseDetail (
    PurchaseCode varchar(30) not null,
    ProductCode varchar(30) not null
);
alter table PurchaseDetail add column if not exists ClothesCode varchar(30);
alter table PurchaseDetail add column if not exists ProductName varchar(100);
alter table PurchaseDetail add column if not exists UnitPrice numeric(18, 2) not null default 0;
alter table PurchaseDetail add column if not exists Amount integer not null default 0;
alter table PurchaseDetail add column if not exists BrokenAmount integer not null default 0;
