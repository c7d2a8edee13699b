-- 退款单读取的退换货单、其明细和退货原因 (表属退换货与售后; 其文件未定义时在此补上, 退款所需的列补在后面)
create table if not exists ReturnsForm (
    ReturnsCode varchar(50) primary key
);
alter table ReturnsForm
    add column if not exists FormCode bigint,
    add column if not exists NoticeCode varchar(50),
    add column if not exists TransferPrice numeric(18, 2),
    add column if not exists ReturnMoney numeric(18, 2) default 0,
    add column if not exists NewFormCode bigint,
    add column if not exists RefundType integer default 3;

create table if not exists ReturnsDetail (
    ReturnsCode varchar(50) not null
);
alter table ReturnsDetail
    add column if not exists ProductCode varchar(30),
    add column if not exists ReasonID varchar(20);

create table if not exists ReturnReason (
    ReasonID varchar(20) primary key
);
alter table ReturnReason
    add column if not exists Reason varchar(100);
