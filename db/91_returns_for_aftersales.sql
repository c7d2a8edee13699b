-- 售后读取的退换货单及其明细 (表属退换货入库单; 其文件未定义时在此补上, 售后所需的列补在后面)
create table if not exists ReturnsForm (
    ReturnsCode varchar(50) primary key
);
alter table ReturnsForm
    add column if not exists FormCode bigint,
    add column if not exists HouseCode varchar(20),
    add column if not exists Status integer default 0,
    add column if not exists ReturnsType integer default 0,
    add column if not exists AuditTime timestamp,
    add column if not exists BatchNo varchar(50),
    add column if not exists DiffCount integer default 0;

create table if not exists ReturnsDetail (
    ReturnsCode varchar(50) not null
);
alter table ReturnsDetail
    add column if not exists ProductCode varchar(30),
    add column if not exists SuitCode varchar(30) default '0',
    add column if not exists SuitRowNo integer default 0,
    add column if not exists ProductName varchar(100),
    add column if not exists Amount integer default 0,
    add column if not exists SellPrice numeric(18, 2) default 0,
    add column if not exists Size varchar(20),
    add column if not exists ReasonID varchar(20);
