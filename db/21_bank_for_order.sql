-- 账户余额支付读写的客户预存款及流水 (表属客户 20_customer.sql, 其未定义时在此补上)
create table if not exists Bank (
    UserID integer primary key,
    UserMoney numeric(18, 2) not null default 0,
    Points integer not null default 0
);

create table if not exists BankIO (
    AutoID serial primary key,
    UserID integer not null,
    FormCode bigint not null default 0,
    MoneySum numeric(18, 2) not null,
    Direction boolean not null,
    OperTime timestamp not null default localtimestamp,
    PaymentTypeID varchar(20),
    GiftSum numeric(18, 2) not null default 0,
    InputMan varchar(50),
    ByPeople varchar(50),
    Remark varchar(500),
    IP varchar(50)
);
