-- 退款单读取的退换货单、其明细和退货原因 (表属退换货与售后, 其文件未定义时在此补上; 退款所需的列补在后面)
create table if not exists ReturnsForm (
    ReturnsCode varchar(50) primary key,
    FormCode bigint not null,
    NoticeCode varchar(50),
    TransferPrice numeric(18, 2),
    ReturnMoney numeric(18, 2) not null default 0,
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp
);
alter table ReturnsForm
    add column if not exists NewFormCode bigint,
    add column if not exists RefundType integer default 3;

create table if not exists ReturnsDetail (
    ReturnsCode varchar(50) not null,
    ProductCode varchar(30) not null,
    ReasonID varchar(20)
);

create table if not exists ReturnReason (
    ReasonID varchar(20) primary key,
    Reason varchar(100) not null
);
