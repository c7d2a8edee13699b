-- 财务与报表

-- 退款单日志
create table RefundLog (
    LogID serial primary key,
    RefundID integer not null,
    Operater varchar(50),
    LogTxt varchar(500),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);

-- 快递公司账目
create table ExpressAccount (
    ID serial primary key,
    ExpressID integer not null,
    FormCode bigint not null,
    Amount numeric(18, 2) not null,
    Remark varchar(200),
    InputMan varchar(50),
    InputTime timestamp not null default localtimestamp
);

-- 预付款月报
create table PrepayMonthReport (
    Code varchar(20) primary key,
    MonthNo varchar(7) not null,
    BeginBalance numeric(18, 2) not null default 0,
    Income numeric(18, 2) not null default 0,
    Expense numeric(18, 2) not null default 0,
    EndBalance numeric(18, 2) not null default 0,
    CreateTime timestamp not null default localtimestamp
);

create table PrepayMonthReportDetail (
    ID serial primary key,
    Code varchar(20) not null references PrepayMonthReport(Code),
    UserID integer not null,
    UserName varchar(50),
    BeginBalance numeric(18, 2) not null default 0,
    Income numeric(18, 2) not null default 0,
    Expense numeric(18, 2) not null default 0,
    EndBalance numeric(18, 2) not null default 0
);

-- 电话银行支付 (BankIndex: 银行通道)
create table PhoneBankCredit (
    CreditID serial primary key,
    BankIndex integer not null,
    FormCode bigint not null,
    CreditCard varchar(30),
    IDCard varchar(20),
    ExpiryDate varchar(10),
    Type varchar(20),
    PaymentType varchar(2),
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp,
    NoPayPrice numeric(18, 2) not null default 0,
    FailureReason varchar(200),
    UpdateTime timestamp
);

-- 银行账批导入日志
create table PhoneBankIO (
    ID serial primary key,
    BankIndex integer not null,
    CreditID integer not null,
    FormCode bigint not null,
    Status integer not null,
    FailureReason varchar(200),
    Operator varchar(50),
    IP varchar(50),
    LogTime timestamp not null default localtimestamp
);


-- 财务查询日志
create table FinanceQueryLog (
    ID serial primary key,
    QueryName varchar(100) not null,
    UserCode varchar(50),
    UserName varchar(50),
    IP varchar(50),
    HostName varchar(100),
    QueryTime timestamp not null default localtimestamp
);

-- 期末结存实点数 (倒分成本、库龄用)
create table FinanceStockBalance (
    ID serial primary key,
    MonthNo varchar(7) not null,
    HouseCode varchar(20) not null,
    ProductCode varchar(50) not null,
    CountTime timestamp not null,
    Quantity numeric(18, 2) not null
);

-- 内部部门
create table Dept (
    DeptNo varchar(20) primary key,
    DeptName varchar(50) not null
);

insert into Dept(DeptNo, DeptName) values ('01', '财务部'), ('02', '采购部'), ('03', '客服部'), ('04', '仓储部');

-- 库存日报 (每日每仓每商品尺码的进出与结存)
create table StorageDaily (
    DateNo date not null,
    HouseCode varchar(20) not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Size varchar(20) not null default '',
    Purchase integer not null default 0,
    Orders integer not null default 0,
    Sent integer not null default 0,
    Reject integer not null default 0,
    Borrow integer not null default 0,
    ReturnBack integer not null default 0,
    RedeployOut integer not null default 0,
    RedeployIn integer not null default 0,
    Backtrack integer not null default 0,
    LastStorage integer not null default 0,
    Storage integer not null default 0,
    primary key (DateNo, HouseCode, ProductCode, Size)
);

-- KPI 销售日报 (每日每仓每商品)
create table SalesDaily (
    DateNo date not null,
    HouseCode varchar(20) not null,
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    SaleQuantity integer not null default 0,
    SaleSum numeric(18, 2) not null default 0,
    ForOrder integer not null default 0,
    PurchaseOnWay integer not null default 0,
    RedeployQuantity integer not null default 0,
    primary key (DateNo, HouseCode, ProductCode)
);

-- 快递公司事件 (EventType: AnQi 安全, JuShou 拒收, TouShu 投诉, ZhiLiu 滞留, ZiXun 咨询, Kuan 代收货款)
create table ExpressEvent (
    ID serial primary key,
    ExpressID integer not null,
    FormCode bigint,
    EventType varchar(10) not null,
    Amount numeric(18, 2) not null default 0,
    CreateTime timestamp not null default localtimestamp
);

-- 网站下单记录 (与订单表比对找出丢失的订单)
create table WebOrderLog (
    FormCode bigint primary key,
    UserID integer,
    Price numeric(18, 2) not null default 0,
    PostTime timestamp not null default localtimestamp
);

-- 货到付款配送结果 (PayType: COD 货到付款, DAP 先付款后配送; Result: 0 不支持, 1 失败, 2 签收, 3 确认回款, 4 退回)
create table CODDelivery (
    FormCode bigint primary key,
    City varchar(50) not null,
    PayType varchar(5) not null,
    Result integer not null default 0,
    SendTime timestamp not null default localtimestamp
);
