-- 订单及其明细、套装、付款、日志、作废记录
create table OrderForm (
    FormCode bigint primary key,
    UserID integer not null default 0,
    UserName varchar(50),
    Addressee varchar(50),
    Province varchar(50),
    City varchar(50),
    Area varchar(50),
    AreaID varchar(20),
    Address varchar(200),
    Postalcode varchar(20),
    Phone varchar(50),
    MobilePhone varchar(50),
    Email varchar(100),
    Price numeric(18, 2) not null default 0,
    TransferPrice numeric(18, 2) not null default 0,
    AdditionalPrice numeric(18, 2) not null default 0,
    PaidPrice numeric(18, 2) not null default 0,
    Status integer not null default 0,
    OrderType integer not null default 0,
    HouseCode varchar(20),
    WebSourceUserName varchar(50),
    PostTime timestamp not null default localtimestamp,
    PayTime timestamp,
    UpdateTime timestamp,
    FinishTime timestamp,
    -- 订单类型 (默认 2), 发货时间, 订单总额, 客服工单状态
    FormType integer not null default 2,
    SendTime timestamp,
    TotalPrice numeric(18, 2),
    TaskStatus integer
);

create table OrderDetail (
    AutoID serial primary key,
    FormCode bigint not null references OrderForm(FormCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Unit varchar(10),
    OrderAmount integer not null default 0,
    SellPrice numeric(18, 2) not null default 0,
    Discount numeric(18, 3) not null default 0,
    Size varchar(20),
    SuitCode varchar(30) not null default '0',
    SuitRowNo integer not null default 1,
    Points integer not null default 0,
    PresentPoint integer not null default 0,
    DistributeAmount integer not null default 0,
    ProductType varchar(20)
);
create index IX_OrderDetail_FormCode on OrderDetail(FormCode);

create view vOrderDetail as
select d.*, o.UserID, o.Status, o.OrderType, o.Province, o.City, o.Area, o.HouseCode, o.PostTime
from OrderDetail d inner join OrderForm o on o.FormCode = d.FormCode;

-- 成本价 (报表用): 在视图 vOrderDetail 之后加上, 视图不含此列
alter table OrderDetail add column CostPrice numeric(18, 2) default 0;

create table OrderSuit (
    FormCode bigint not null references OrderForm(FormCode),
    SuitRowNo integer not null,
    SuitCode varchar(30) not null,
    SuitName varchar(100),
    VPrice numeric(18, 2) not null default 0,
    Price numeric(18, 2) not null default 0,
    primary key (FormCode, SuitRowNo, SuitCode)
);

create table OrderLog (
    LogID serial primary key,
    FormCode bigint not null,
    Operater varchar(50),
    IP varchar(50),
    LogTxt varchar(2000),
    LogType integer,
    LogTime timestamp not null default localtimestamp
);
create index IX_OrderLog_FormCode on OrderLog(FormCode);

-- 作废订单
create table DisuseOrder (
    FormCode bigint primary key references OrderForm(FormCode),
    Status integer not null,
    DisuseFlow integer not null default 0,
    UserName varchar(50),
    DisuseTime timestamp not null default localtimestamp
);

-- 支付方式: CardType 为卡支付的卡类型, CanReturn 为可退款
create table PaymentType (
    PaymentTypeID varchar(10) primary key,
    PaymentType varchar(50) not null,
    CardType varchar(5),
    CanReturn boolean not null default true
);

create table OrderPayment (
    AutoID serial primary key,
    FormCode bigint not null references OrderForm(FormCode),
    PaymentTypeID varchar(10) not null references PaymentType(PaymentTypeID),
    PaymentBank varchar(50),
    PaymentComment varchar(500),
    PaymentSum numeric(18, 2) not null,
    PaymentTime timestamp not null default localtimestamp,
    CardNum varchar(50),
    MoneyType varchar(10) not null default 'CNY',
    InputMan varchar(50),
    ByPeople varchar(50),
    IsCancel boolean not null default false
);
create index IX_OrderPayment_FormCode on OrderPayment(FormCode);

insert into PaymentType(PaymentTypeID, PaymentType, CardType, CanReturn) values
('1', '货到付款', null, true),
('2', '邮局汇款', null, true),
('3', '银行转账', null, true),
('11', '账户余额', null, true),
('21', '礼品卡', 'A', false),
('22', '储值卡', 'B', false),
('23', '储值卡(二期)', 'B2', false),
('24', '代金卡', 'C', false),
('31', '招行电话支付', null, true),
('41', '财付通', null, true),
('42', '财付通快捷', null, true);

-- 订单使用的礼品卡及其日志
create table GiftCard (
    CardID varchar(50) primary key,
    CardPass varchar(50),
    UserID integer not null default 0,
    CardSum numeric(18, 2) not null default 0,
    Balance numeric(18, 2) not null default 0,
    NeedSum numeric(18, 2) not null default 0,
    BeginTime timestamp not null default localtimestamp,
    EndTime timestamp not null,
    Status integer not null default 0,
    BatchID varchar(50)
);

create table GiftCardLog (
    LogID serial primary key,
    CardID varchar(50) not null references GiftCard(CardID),
    UserID integer not null default 0,
    FormCode bigint,
    Amount numeric(18, 2) not null,
    Operater varchar(50),
    IP varchar(50),
    Remark varchar(500),
    LogTime timestamp not null default localtimestamp
);

-- 用客户账户余额 (Bank, 客户区) 支付订单未付金额: Result 1 已支付, 0 余额为零, -1 订单无需支付或不存在
create or replace function PayByUserAccount(p_FormCode bigint, p_ByPeople varchar)
returns table(Result integer, Balance numeric, PaidSum numeric) language plpgsql as $$
declare
    o record;
    v_Money numeric;
    v_Pay numeric;
begin
    select * into o from OrderForm where FormCode = p_FormCode for update;
    if not found then
        return query select -1, 0::numeric, 0::numeric;
        return;
    end if;
    select coalesce(max(b.UserMoney), 0) into v_Money from Bank b where b.UserID = o.UserID;
    v_Pay := least(v_Money, o.Price + o.TransferPrice + o.AdditionalPrice - o.PaidPrice);
    if o.Price + o.TransferPrice + o.AdditionalPrice - o.PaidPrice <= 0 then
        return query select -1, v_Money, o.PaidPrice;
        return;
    end if;
    if v_Pay <= 0 then
        return query select 0, v_Money, o.PaidPrice;
        return;
    end if;
    update Bank set UserMoney = UserMoney - v_Pay where UserID = o.UserID;
    insert into BankIO(UserID, FormCode, MoneySum, Direction, PaymentTypeID, InputMan, ByPeople, Remark)
    values(o.UserID, p_FormCode, v_Pay, false, '11', '系统', p_ByPeople, '账户余额支付订单');
    insert into OrderPayment(FormCode, PaymentTypeID, PaymentSum, InputMan, ByPeople, PaymentComment)
    values(p_FormCode, '11', v_Pay, '系统', p_ByPeople, '账户余额支付');
    update OrderForm set PaidPrice = PaidPrice + v_Pay, PayTime = localtimestamp where FormCode = p_FormCode;
    return query select 1, v_Money - v_Pay, o.PaidPrice + v_Pay;
end $$;

-- 退款方式
create table RefundType (
    RefundTypeID integer primary key,
    Codedesc varchar(50) not null
);

insert into RefundType(RefundTypeID, Codedesc) values
(1, '邮局退款'),
(2, '银行退款'),
(3, '现金退款'),
(4, '网银退款'),
(5, '余额账户');

-- 退款单: Status -1 已取消, 0 录入, 1 已处理
create table Refund (
    RefundID serial primary key,
    FormCode bigint not null,
    NoticeCode varchar(50),
    ReturnsCode varchar(50),
    RefundType integer not null references RefundType(RefundTypeID),
    RefundTime timestamp,
    Refunder varchar(50),
    RefundAddr varchar(200),
    PostalCode varchar(20),
    CreateTime timestamp not null default localtimestamp,
    FinishTime timestamp,
    InputMan varchar(50),
    InputManName varchar(50),
    GatherSum numeric(18, 2) not null default 0,
    Remark varchar(500),
    Status integer not null default 0,
    Phone varchar(50),
    Mobile varchar(50),
    Poundage numeric(18, 2) not null default 0,
    UserID integer,
    UserName varchar(50),
    AbnormityDesc varchar(500),
    AbnormityAnswer varchar(500),
    RemarkFinance varchar(500),
    Type integer not null default 0,
    BankName varchar(50),
    OpenAccountBank varchar(100),
    AccountNumber varchar(50),
    HandlingCharge numeric(18, 2),
    RefundBank varchar(50),
    CheckMoney numeric(18, 2),
    FinanceUserID integer
);
create index IX_Refund_FormCode on Refund(FormCode);
create index IX_Refund_ReturnsCode on Refund(ReturnsCode);

-- 下传退款单: 与退款单同结构
create table PreRefund (like Refund including defaults including constraints);
create sequence PreRefund_RefundID_seq owned by PreRefund.RefundID;
alter table PreRefund alter column RefundID set default nextval('PreRefund_RefundID_seq'), add primary key (RefundID);

create view vRefund as
select r.*, t.Codedesc, case r.Status when -1 then '已取消' when 0 then '录入' when 1 then '已处理' end as StatusName
from Refund r left join RefundType t on t.RefundTypeID = r.RefundType;

create view vPreRefund as
select r.*, t.Codedesc, case r.Status when -1 then '已取消' when 0 then '录入' when 1 then '已处理' end as StatusName
from PreRefund r left join RefundType t on t.RefundTypeID = r.RefundType;

-- 电话日志类型
create table PhoneLogType (
    TypeID serial primary key,
    TypeName varchar(50) not null,
    Desp varchar(500),
    ParentID integer not null default 0,
    IsExpire boolean not null default false
);

-- 客户账户 (中转账户等, 类型即领域类名) 及其流水
create table Account (
    AccountID serial primary key,
    UserID varchar(20) not null,
    AccountType varchar(50) not null,
    Balance numeric(18, 2) not null default 0,
    unique (UserID, AccountType)
);

create table AccountLog (
    LogID serial primary key,
    AccountID integer not null references Account(AccountID),
    Amount numeric(18, 2) not null,
    FormCode varchar(50),
    Remark varchar(500),
    DepositDirection boolean not null,
    InputMan varchar(50),
    ByPeople varchar(50),
    Ip varchar(50),
    Balance numeric(18, 2) not null,
    LogTime timestamp not null default localtimestamp
);
