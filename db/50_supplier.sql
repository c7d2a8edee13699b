-- 公司帐套
create table Company (
    CompanyID varchar(10) primary key,
    CompanyName varchar(100) not null,
    Address varchar(200),
    Postalcode varchar(10),
    Phone varchar(30),
    Fax varchar(30),
    Email varchar(100)
);

insert into Company(CompanyID, CompanyName, Address, Postalcode, Phone, Fax, Email) values
('01', '凡客诚品(北京)科技有限公司', '北京市东城区', '100010', '010-58000000', '010-58000001', 'service@selnotec.com'),
('02', '凡客物流有限公司', '北京市通州区', '101100', '010-58000002', '010-58000003', 'wl@selnotec.com');

-- 供应商
create table Supplier (
    SupplierID serial primary key,
    SupplierName varchar(100) not null unique,
    SupplierType smallint not null default 0,
    Linkman varchar(50),
    Phone varchar(30),
    Province varchar(30),
    City varchar(30),
    Address varchar(200),
    Postalcode varchar(10),
    Bank varchar(100),
    BankAccount varchar(100),
    BankCard varchar(50),
    TaxRate numeric(18, 2) not null default 0,
    SupplierCode varchar(30),
    Email varchar(100),
    Mobile varchar(30),
    ReturnAddress varchar(200),
    SettlementType integer,
    IsFanKu boolean not null default false
);

create table SupplierManager (
    SupplierID integer not null references Supplier(SupplierID),
    ManagerID varchar(30) not null,
    primary key (SupplierID, ManagerID)
);

create table SupplierProduct (
    SupplierID integer not null references Supplier(SupplierID),
    ProductCode varchar(30) not null,
    UnitPrice numeric(18, 2) not null default 0,
    TaxRate integer not null default 0,
    UpdateTime timestamp not null default localtimestamp,
    primary key (SupplierID, ProductCode)
);

-- 委托加工单
create table EntrustProcess (
    ID serial primary key,
    SupplierID integer not null references Supplier(SupplierID),
    OperationCode varchar(20) not null,
    ProductCode varchar(30) not null,
    Amount integer not null,
    UnitPrice numeric(18, 2) not null,
    ProcessTime timestamp not null default localtimestamp,
    IsClosed boolean not null default false
);

-- 厂商及其与供应商的关系 (Status: 0 有效, -1 已删除)
create table Factory (
    FactoryID varchar(30) primary key,
    FactoryName varchar(100) not null,
    BackAddress varchar(200),
    LinkMan varchar(50),
    Phone varchar(30)
);

create table SupplierFactory (
    SupplierID integer not null references Supplier(SupplierID),
    FactoryID varchar(30) not null references Factory(FactoryID) on delete cascade,
    Status integer not null default 0,
    primary key (SupplierID, FactoryID)
);

-- 采购计划
create table PurchasePlan (
    PlanId varchar(30) primary key,
    Status varchar(20) not null default '未执行',
    CreateTime timestamp not null default localtimestamp
);

create table PurchasePlanDetail (
    ID serial primary key,
    PlanId varchar(30) not null references PurchasePlan(PlanId),
    ProductCode varchar(30) not null,
    ClothesCode varchar(30) not null,
    Amount integer not null,
    UnitPrice numeric(18, 2) not null,
    ContractCode varchar(30)
);

-- 合同
create sequence ContractNo;

create table Contract (
    Code varchar(30) primary key,
    SupplierID integer not null references Supplier(SupplierID),
    TotalMoney numeric(18, 2) not null default 0,
    PrePayMoney numeric(18, 2) not null default 0,
    BalanceMode integer not null default 1,
    InTaxRate numeric(18, 4) not null default 0,
    Freight numeric(18, 2) not null default 0,
    PurchasePlanId varchar(30),
    RatifyStatus integer not null default 0,
    Ratifier varchar(50),
    RatifyTime timestamp,
    ExecuteStatus integer not null default 0,
    IsClosed boolean not null default false,
    Recorder varchar(50),
    CreateTime timestamp not null default localtimestamp,
    Remarks varchar(500)
);

create table ContractPurchaseProject (
    ID serial primary key,
    ContractCode varchar(30) not null references Contract(Code),
    ProductCode varchar(30) not null,
    ClothesCode varchar(30),
    CategoryCode integer not null default 0,
    UnitPrice numeric(18, 2) not null,
    Amount integer not null,
    PlanDate timestamp,
    PlanStatus integer not null default 0
);

create table ContractPayProject (
    ID serial primary key,
    ContractCode varchar(30) not null references Contract(Code),
    PayTypeId integer not null,
    ShouldPayMoney numeric(18, 2) not null,
    PayDate timestamp,
    Remarks varchar(200)
);

-- 付款条款字典 / 付款方式 / 发票类型
create table TermDict (
    ID integer primary key,
    Name varchar(50) not null,
    IsValid boolean not null default true,
    IsDeduction boolean not null default false
);

create table PayModeDict (
    ID integer primary key,
    Name varchar(50) not null,
    IsValid boolean not null default true
);

create table InvoiceDict (
    ID integer primary key,
    Name varchar(50) not null
);

insert into TermDict(ID, Name, IsValid, IsDeduction) values
(1, '到货付款', true, false), (2, '月结', true, false), (3, '质量扣款', true, true), (4, '旧条款', false, false);
insert into PayModeDict(ID, Name, IsValid) values (1, '电汇', true), (2, '支票', true), (3, '现金', false);
insert into InvoiceDict(ID, Name) values (1, '增值税专用发票'), (2, '普通发票');

create table ContractTermDetail (
    ID serial primary key,
    ContractCode varchar(30) not null references Contract(Code),
    TermId integer not null references TermDict(ID),
    ShouldMoney numeric(18, 2) not null,
    AlreadyMoney numeric(18, 2) not null default 0,
    PayDate timestamp,
    RatifyFlag integer not null default 0,
    Ratifier varchar(50),
    RatifyTime timestamp
);

create table ContractTermGathering (
    ID serial primary key,
    TermDetailId integer not null references ContractTermDetail(ID),
    ThisMoney numeric(18, 2) not null,
    AlreadyMoney numeric(18, 2) not null,
    PayModeId integer,
    InvoiceTypeId integer,
    InvoiceNo varchar(50),
    Comments varchar(200),
    Recorder varchar(50),
    RecordTime timestamp not null default localtimestamp
);

create table ContractLog (
    ID serial primary key,
    ContractCode varchar(30) not null,
    Oper varchar(50),
    Description varchar(500),
    LogTime timestamp not null default localtimestamp
);

create table ContractPromotion (
    ID serial primary key,
    ContractCode varchar(30) not null references Contract(Code),
    Title varchar(100) not null,
    BeginTime timestamp,
    EndTime timestamp
);

-- 付款记录
create table Cheque (
    ID serial primary key,
    SerialNo varchar(30),
    ContractCode varchar(30) not null references Contract(Code),
    RealMoney numeric(18, 2) not null,
    PrepayMoney numeric(18, 2) not null default 0,
    Recorder varchar(50),
    PayTime timestamp not null default localtimestamp
);

-- 预付明细 (Status: 0 未审核, 1 已审核, -1 反审核; SettleStatus: 0 未核销, 1 核销确认, 2 已核销)
create table PrePayDetail (
    ID serial primary key,
    ContractCode varchar(30) not null references Contract(Code),
    Type integer not null,
    Money numeric(18, 2) not null,
    Oper varchar(50),
    SerialNo varchar(30),
    Remarks varchar(200),
    Status integer not null default 0,
    Approver varchar(50),
    ApproveTime timestamp,
    PayInfoId integer,
    SettleStatus integer not null default 0,
    RecordTime timestamp not null default localtimestamp
);

-- 实摆金额
create table AssureMoney (
    AssureMoneyId integer primary key,
    SupplierID integer not null,
    ContractCode varchar(30),
    Money numeric(18, 2) not null,
    AssureTime timestamp not null,
    Oper varchar(50),
    Remark varchar(200),
    PayType varchar(20),
    Status integer not null default 0,
    Auditor varchar(50),
    PayInfoId integer,
    SettleStatus integer not null default 0
);

-- 付款申请/通知单 (Status: 0 待审批, 1 已审批, 2 已确认付款, -1 处理失败)
create sequence PayInfoNo;

create table PayInfo (
    PayInfoId serial primary key,
    SerialNo varchar(30) not null default 'FK' || lpad(nextval('PayInfoNo')::text, 8, '0'),
    SupplierID integer not null references Supplier(SupplierID),
    ContractCode varchar(30),
    PayType varchar(20) not null,
    ShouldMoney numeric(18, 2) not null,
    Status integer not null default 0,
    Recorder varchar(50),
    RecordTime timestamp not null default localtimestamp,
    Confirmer varchar(50),
    ConfirmTime timestamp,
    Remarks varchar(200)
);

create table PayInfoPrintLog (
    ID serial primary key,
    PayInfoSerialNo varchar(30) not null,
    Oper varchar(50),
    PrintTime timestamp not null default localtimestamp
);

create table PayInfoPrintSnap (
    PayInfoId varchar(30) primary key,
    Yingfuzhangkuan numeric(18, 2) not null,
    Daoqiyingfu numeric(18, 2) not null,
    Gongyingshangqianfei numeric(18, 2) not null,
    Leijikouzhibaojin numeric(18, 2) not null,
    Yibaoweipi numeric(18, 2) not null,
    SnapTime timestamp not null default localtimestamp
);

create table PayInfoPrintSnapData (
    PayInfoId varchar(30) primary key,
    Data bytea not null,
    SnapTime timestamp not null default localtimestamp
);

-- 采购结算明细
create table PurchaseBalanceDetail (
    ID serial primary key,
    SupplierID integer not null references Supplier(SupplierID),
    ContractCode varchar(30),
    PurchaseCode varchar(30) not null,
    Money numeric(18, 2) not null,
    PayInfoId integer,
    RecordTime timestamp not null default localtimestamp
);

-- 供应商发票 (Status: 0 正常, 2 已付款, -1 作废)
create table Invoice (
    ID serial primary key,
    ParentID integer references Invoice(ID),
    SupplierID integer not null references Supplier(SupplierID),
    InvoiceNo varchar(50),
    ShouldMoney numeric(18, 2) not null default 0,
    Money numeric(18, 2) not null default 0,
    PayInfoId integer,
    Status integer not null default 0,
    VerifyStatus varchar(20),
    Verifier varchar(50),
    Recorder varchar(50),
    RecordTime timestamp not null default localtimestamp
);

create table InvoiceNotice (
    InvoiceID integer not null references Invoice(ID),
    PurchaseCode varchar(30) not null,
    primary key (InvoiceID, PurchaseCode)
);

-- 供应商账单 (Status: 0 未结算, 1 结算确认, 2 已结算, -1 作废)
create table SupplierBill (
    Id serial primary key,
    SupplierId integer not null references Supplier(SupplierID),
    ContractCode varchar(30),
    BillSum numeric(18, 2) not null,
    Remarks varchar(200),
    Recorder varchar(50) not null,
    RecordTime timestamp not null default localtimestamp,
    Status integer not null default 0,
    PayInfoId integer
);

-- 冲红单 (ExamingStatus: 0 未审核, 1 已审核, 2 已审批)
create sequence RedCrashNo;

create table RedCrash (
    RedCrashCode varchar(30) primary key,
    InvoiceCode varchar(30) not null,
    ModifyType varchar(20),
    Oper varchar(50),
    CreateTime timestamp not null default localtimestamp,
    ExamingStatus integer not null default 0,
    Examiner varchar(50),
    ExamingTime timestamp
);

create table RedCrashDetail (
    ID serial primary key,
    RedCrashCode varchar(30) not null references RedCrash(RedCrashCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    BeforeModifyPrice numeric(18, 2) not null,
    BeforeModifyAmount integer not null,
    BeforeModifyBrokenAmount integer not null,
    AfterModifyPrice numeric(18, 2) not null,
    AfterModifyAmount integer not null,
    AfterModifyBrokenAmount integer not null,
    ModifyType varchar(20),
    UserName varchar(50)
);

create table PurchaseSyn (
    ID serial primary key,
    RedCrashCode varchar(30) not null,
    PurchaseCode varchar(30) not null,
    Status integer not null default 0,
    CreateTime timestamp not null default localtimestamp
);

-- 合同欠款清单
create view ContractPaymentStat as
select c.Code as 合同编号, c.SupplierID as 供应商代码, s.SupplierName as 供应商名称,
    coalesce((select sum(d.UnitPrice * d.Amount) from Purchase p join PurchaseDetail d on d.PurchaseCode = p.PurchaseCode where p.ContractCode = c.Code), 0)
        - coalesce((select sum(q.RealMoney + q.PrepayMoney) from Cheque q where q.ContractCode = c.Code), 0) as 应付账款,
    coalesce((select sum(t.ShouldMoney - t.AlreadyMoney) from ContractTermDetail t join TermDict k on k.ID = t.TermId
        where t.ContractCode = c.Code and not k.IsDeduction and t.PayDate <= localtimestamp), 0) as 已到账期金额,
    coalesce((select sum(t.ShouldMoney) from ContractTermDetail t join TermDict k on k.ID = t.TermId where t.ContractCode = c.Code and k.IsDeduction), 0) as 合同扣款,
    coalesce((select sum(t.AlreadyMoney) from ContractTermDetail t join TermDict k on k.ID = t.TermId where t.ContractCode = c.Code and k.IsDeduction), 0) as 已核销扣款,
    coalesce((select sum(p.ShouldPayMoney) from ContractPayProject p where p.ContractCode = c.Code and p.PayTypeId = 2), 0) as 质保金,
    c.Freight as 运费
from Contract c join Supplier s on s.SupplierID = c.SupplierID
where not c.IsClosed and c.ExecuteStatus <> 2;
