-- 进货、报残、退供、报废与退换货单据

-- 报废单 (Status: -3 取消 -2 财务驳回 -1 质检驳回 0 制单 1 质检确认 2 财务审核 3 出库)
create table Scrap (
    ScrapNo varchar(30) primary key,
    HouseCode varchar(20) not null,
    Status integer not null default 0,
    QualitySum integer not null default 0,
    MakeBy varchar(50),
    MakeTime timestamp not null default localtimestamp,
    ConfirmBy varchar(50),
    ConfirmTime timestamp,
    AuditBy varchar(50),
    AuditTime timestamp,
    OutStockBy varchar(50),
    OutStockTime timestamp,
    RemarkMake varchar(500),
    RemarkConfirm varchar(500),
    RemarkAudit varchar(500),
    UpdateBy varchar(50),
    UpdateTime timestamp,
    RemarkCancel varchar(500),
    CancelBy varchar(50),
    CancelTime timestamp
);

create table ScrapDetail (
    ScrapNo varchar(30) not null references Scrap(ScrapNo),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Quality integer not null default 0,
    Unit varchar(10),
    Size varchar(20),
    UpdateBy varchar(50),
    UpdateTime timestamp not null default localtimestamp,
    OutAmount integer not null default 0,
    OutIP varchar(50),
    primary key (ScrapNo, ProductCode)
);

-- 报废变更单明细
create table ScrapDetailModify (
    ScrapNo varchar(30) not null references Scrap(ScrapNo),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Quality integer not null default 0,
    Unit varchar(10),
    Size varchar(20),
    UpdateBy varchar(50),
    UpdateTime timestamp not null default localtimestamp,
    primary key (ScrapNo, ProductCode)
);

-- 报残单 (TypeID: 0 正品报残 1 残品转正 2 残品报修 3 报修转正)
create table Bad (
    BadID varchar(30) primary key,
    HouseCode varchar(20) not null,
    Maker varchar(50),
    ByPeople varchar(50),
    OrderTime timestamp not null default localtimestamp,
    Remarks varchar(500),
    Reason varchar(500),
    BurdeMan varchar(50),
    TypeID integer not null default 0
);

create table BadDetail (
    ID serial primary key,
    BadID varchar(30) not null references Bad(BadID),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Unit varchar(10),
    Amount integer not null,
    Size varchar(20),
    BadTypeName varchar(50)
);

-- 报残明细: 按报残类型移动库存, 库存不足返回 -1
create or replace function BadDetail_Add(p_bad varchar, p_product varchar, p_name varchar, p_unit varchar, p_amount integer, p_size varchar, p_type_name varchar) returns integer language plpgsql as $$
declare
    v_house varchar;
    v_type integer;
    v_rows integer;
begin
    select HouseCode, TypeID into v_house, v_type from Bad where BadID = p_bad;
    update Storage set
        Quality = Quality + case v_type when 0 then -p_amount when 1 then p_amount when 3 then p_amount else 0 end,
        ForOrder = ForOrder + case v_type when 0 then -p_amount when 1 then p_amount when 3 then p_amount else 0 end,
        Broken = Broken + case v_type when 0 then p_amount when 1 then -p_amount when 2 then -p_amount else 0 end,
        Unrepaired = Unrepaired + case v_type when 2 then p_amount when 3 then -p_amount else 0 end
    where HouseCode = v_house and ProductCode = p_product
        and case v_type when 0 then Quality when 3 then Unrepaired else Broken end >= p_amount;
    get diagnostics v_rows = row_count;
    if v_rows = 0 then
        return -1;
    end if;
    insert into BadDetail(BadID, ProductCode, ProductName, Unit, Amount, Size, BadTypeName)
    select p_bad, p_product, coalesce(p_name, s.ProductName), coalesce(p_unit, s.Unit), p_amount, coalesce(p_size, s.Size), p_type_name
    from Storage s where s.HouseCode = v_house and s.ProductCode = p_product;
    return 1;
end $$;

-- 退供单 (Status: -1 取消 0 制单 1 审核 2 出库)
create table Backtrack (
    BacktrackCode varchar(30) primary key,
    HouseCode varchar(20) not null,
    SupplierID integer not null,
    Remark varchar(500),
    Maker varchar(50),
    CreateTime timestamp not null default localtimestamp,
    PassTime timestamp,
    Manager varchar(50),
    HouseAdmin varchar(50),
    AuditTime timestamp,
    Status integer not null default 0,
    ContractCode varchar(30),
    FactoryID varchar(30),
    ContractCodeFanKu varchar(30),
    SupplierIDFanKu integer not null default 0,
    SupplierNameFanKu varchar(100),
    BacktrackType varchar(20) not null default '',
    PayState integer not null default 0
);

create table BacktrackDetail (
    BacktrackCode varchar(30) not null references Backtrack(BacktrackCode),
    ProductCode varchar(30) not null,
    ProductName varchar(100),
    Unit varchar(10),
    Size varchar(20),
    Quality integer not null default 0,
    Broken integer not null default 0,
    Unrepaired integer not null default 0,
    UnitPrice numeric(18, 2) not null default 0,
    TaxRate numeric(18, 4) not null default 0,
    primary key (BacktrackCode, ProductCode)
);

-- 退供出库: 0 状态不对 -1 正品不足 -2 待修品不足 -3 残品不足 1 成功
create or replace function Backtrack_Audit(p_code varchar, p_admin varchar) returns integer language plpgsql as $$
declare
    v_house varchar;
begin
    select HouseCode into v_house from Backtrack where BacktrackCode = p_code and Status = 1 for update;
    if v_house is null then
        return 0;
    end if;
    if exists (select 1 from BacktrackDetail d left join Storage s on s.HouseCode = v_house and s.ProductCode = d.ProductCode
               where d.BacktrackCode = p_code and d.Quality > coalesce(s.Quality, 0)) then
        return -1;
    end if;
    if exists (select 1 from BacktrackDetail d left join Storage s on s.HouseCode = v_house and s.ProductCode = d.ProductCode
               where d.BacktrackCode = p_code and d.Unrepaired > coalesce(s.Unrepaired, 0)) then
        return -2;
    end if;
    if exists (select 1 from BacktrackDetail d left join Storage s on s.HouseCode = v_house and s.ProductCode = d.ProductCode
               where d.BacktrackCode = p_code and d.Broken > coalesce(s.Broken, 0)) then
        return -3;
    end if;
    update Storage s set Quality = s.Quality - d.Quality, ForOrder = s.ForOrder - d.Quality, Broken = s.Broken - d.Broken, Unrepaired = s.Unrepaired - d.Unrepaired
    from BacktrackDetail d where d.BacktrackCode = p_code and s.HouseCode = v_house and s.ProductCode = d.ProductCode;
    update Backtrack set Status = 2, HouseAdmin = p_admin, AuditTime = localtimestamp where BacktrackCode = p_code;
    return 1;
end $$;

-- 改合同号: -1 已结算 -2 合同不存在或不属该供应商 -3 合同已结束 1 成功
create or replace function Voucher_ContractCheck(p_pay_state integer, p_supplier integer, p_contract varchar) returns integer language plpgsql as $$
declare
    v_supplier integer;
    v_closed boolean;
begin
    if p_pay_state = 1 then
        return -1;
    end if;
    select SupplierID, IsClosed or ExecuteStatus = 2 into v_supplier, v_closed from Contract where Code = p_contract;
    if v_supplier is null or v_supplier <> p_supplier then
        return -2;
    end if;
    if v_closed then
        return -3;
    end if;
    return 1;
end $$;

-- 进货单 (Status: -3 单价红冲 -2 红冲 -1 取消 0 待审批 1 审批通过 2 已入库 11 到货确认 12..17 质检/接收/转仓/整批返厂)
create table Purchase (
    PurchaseCode varchar(30) primary key,
    HouseCode varchar(20),
    SupplierID integer,
    SupplierName varchar(100),
    Remark varchar(500),
    Maker varchar(50),
    Recorder varchar(50),
    CreateTime timestamp not null default localtimestamp,
    ArriveTime timestamp,
    Manager varchar(50),
    PassTime timestamp,
    HouseAdmin varchar(50),
    StoreTime timestamp,
    PurchaseTime timestamp,
    Status integer not null default 0,
    ContractCode varchar(30),
    ContractDate timestamp,
    OriginalPurchaseCode varchar(30),
    PayState integer not null default 0,
    RequestPayTime timestamp,
    PayTime timestamp,
    PayStaff varchar(50),
    TargetSupplierID integer,
    IsLast boolean not null default false,
    FactoryID varchar(30),
    IsBackRepair boolean not null default false,
    ReceivingHouse varchar(20),
    Boxs integer,
    OrderState integer not null default 0,
    ArriveOper varchar(50),
    ArriveComment varchar(500),
    ArrivedTime timestamp,
    Canceler varchar(50),
    CancelTime timestamp
);

create table PurchaseDetail (
    PurchaseCode varchar(30) not null references Purchase(PurchaseCode),
    ProductCode varchar(30) not null,
    ClothesCode varchar(30),
    ProductName varchar(100),
    Unit varchar(10),
    Size varchar(20),
    Amount integer not null default 0,
    Quality integer not null default 0,
    BrokenAmount integer not null default 0,
    Unrepaired integer not null default 0,
    UnitPrice numeric(18, 2) not null default 0,
    TaxRate numeric(18, 4) not null default 0,
    Weight numeric(18, 3) not null default 0,
    CreateTime timestamp not null default localtimestamp,
    primary key (PurchaseCode, ProductCode)
);

-- 进货单业务日志
create table PurchaseLog (
    ID serial primary key,
    PurchaseCode varchar(30) not null,
    OperationType varchar(50) not null,
    EmployeeName varchar(50),
    Remark varchar(500),
    LogTime timestamp not null default localtimestamp
);

-- 进货单上架储位 (多品上架)
create table PurchasePlus (
    ID serial primary key,
    PurchaseCode varchar(30) not null references Purchase(PurchaseCode),
    ProductCode varchar(30) not null,
    HouseCode varchar(20) not null,
    LocationNo varchar(30) not null default '',
    Amount integer not null,
    IsQuality boolean not null default true,
    Oper varchar(50),
    CreateTime timestamp not null default localtimestamp
);

-- 进货单明细调整记录 (AdjustType: 1 进货数量 2 入库数量 3 进价 4 重量)
create table PurchaseAdjust (
    ID serial primary key,
    PurchaseCode varchar(30) not null,
    ProductCode varchar(30) not null,
    AdjustType integer not null,
    OldVal numeric(18, 3) not null,
    NewVal numeric(18, 3) not null,
    IfFirst integer not null default 0,
    Oper varchar(50),
    AdjustTime timestamp not null default localtimestamp
);

-- 入库: 明细的正品/残品/待修数计入 p_house 的库存; 样品入库以进货数为正品数. 明细的 CreateTime 为入库时间 (质检报表按它查)
create or replace function Purchase_InStore(p_code varchar, p_admin varchar, p_house varchar, p_sample boolean) returns boolean language plpgsql as $$
begin
    if not exists (select 1 from Purchase where PurchaseCode = p_code and case when p_sample then Status = 1 else Status in (1, 11, 12, 13, 14, 16) end) then
        return false;
    end if;
    if p_sample then
        update PurchaseDetail set Quality = Amount where PurchaseCode = p_code;
    end if;
    insert into Storage(HouseCode, ProductCode, ProductName, Unit, Size, Quality, ForOrder, Broken, Unrepaired)
    select p_house, ProductCode, coalesce(ProductName, ''), coalesce(Unit, '件'), coalesce(Size, ''), Quality, Quality, BrokenAmount, Unrepaired from PurchaseDetail where PurchaseCode = p_code
    on conflict (HouseCode, ProductCode) do update set Quality = Storage.Quality + excluded.Quality, ForOrder = Storage.ForOrder + excluded.ForOrder, Broken = Storage.Broken + excluded.Broken, Unrepaired = Storage.Unrepaired + excluded.Unrepaired;
    update Purchase set Status = 2, HouseAdmin = p_admin, StoreTime = localtimestamp, PurchaseTime = localtimestamp where PurchaseCode = p_code;
    update PurchaseDetail set CreateTime = localtimestamp where PurchaseCode = p_code;
    return true;
end $$;

-- 多品上架完成: 按上架记录计入库存
create or replace function Purchase_MultiInStoreSure(p_code varchar, p_admin varchar) returns void language plpgsql as $$
begin
    if not exists (select 1 from Purchase where PurchaseCode = p_code and Status in (1, 11, 12, 13, 14, 16)) then
        return;
    end if;
    update PurchaseDetail d set Quality = coalesce((select sum(Amount) from PurchasePlus x where x.PurchaseCode = d.PurchaseCode and x.ProductCode = d.ProductCode and x.IsQuality), 0),
        BrokenAmount = coalesce((select sum(Amount) from PurchasePlus x where x.PurchaseCode = d.PurchaseCode and x.ProductCode = d.ProductCode and not x.IsQuality), 0)
    where PurchaseCode = p_code;
    insert into Storage(HouseCode, ProductCode, ProductName, Quality, ForOrder, Broken)
    select x.HouseCode, x.ProductCode, coalesce(max(d.ProductName), ''), coalesce(sum(x.Amount) filter (where x.IsQuality), 0), coalesce(sum(x.Amount) filter (where x.IsQuality), 0), coalesce(sum(x.Amount) filter (where not x.IsQuality), 0)
    from PurchasePlus x join PurchaseDetail d on d.PurchaseCode = x.PurchaseCode and d.ProductCode = x.ProductCode where x.PurchaseCode = p_code group by x.HouseCode, x.ProductCode
    on conflict (HouseCode, ProductCode) do update set Quality = Storage.Quality + excluded.Quality, ForOrder = Storage.ForOrder + excluded.ForOrder, Broken = Storage.Broken + excluded.Broken;
    update Purchase set Status = 2, HouseAdmin = p_admin, StoreTime = localtimestamp, PurchaseTime = localtimestamp where PurchaseCode = p_code;
    update PurchaseDetail set CreateTime = localtimestamp where PurchaseCode = p_code;
end $$;

-- 红冲入库: 生成负数进货单并扣减库存; 0 未入库或已红冲 -1 库存不足 1 成功
create or replace function Purchase_HongChong(p_code varchar, p_house varchar, p_maker varchar, p_reason varchar) returns integer language plpgsql as $$
declare
    v_new varchar;
begin
    if not exists (select 1 from Purchase where PurchaseCode = p_code and Status = 2)
        or exists (select 1 from Purchase where OriginalPurchaseCode = p_code and Status = -2) then
        return 0;
    end if;
    if exists (select 1 from PurchaseDetail d left join Storage s on s.HouseCode = p_house and s.ProductCode = d.ProductCode
               where d.PurchaseCode = p_code and (d.Quality > coalesce(s.Quality, 0) or d.BrokenAmount > coalesce(s.Broken, 0) or d.Unrepaired > coalesce(s.Unrepaired, 0))) then
        return -1;
    end if;
    v_new := VoucherSerialNumber_Get('HC', p_house, 4);
    insert into Purchase(PurchaseCode, HouseCode, SupplierID, SupplierName, Remark, Maker, Status, ContractCode, OriginalPurchaseCode, StoreTime, PurchaseTime, FactoryID)
    select v_new, p_house, SupplierID, SupplierName, p_reason, p_maker, -2, ContractCode, p_code, localtimestamp, localtimestamp, FactoryID from Purchase where PurchaseCode = p_code;
    insert into PurchaseDetail(PurchaseCode, ProductCode, ClothesCode, ProductName, Unit, Size, Amount, Quality, BrokenAmount, Unrepaired, UnitPrice, TaxRate)
    select v_new, ProductCode, ClothesCode, ProductName, Unit, Size, -Amount, -Quality, -BrokenAmount, -Unrepaired, UnitPrice, TaxRate from PurchaseDetail where PurchaseCode = p_code;
    update Storage s set Quality = s.Quality - d.Quality, ForOrder = s.ForOrder - d.Quality, Broken = s.Broken - d.BrokenAmount, Unrepaired = s.Unrepaired - d.Unrepaired from PurchaseDetail d
    where d.PurchaseCode = p_code and s.HouseCode = p_house and s.ProductCode = d.ProductCode;
    return 1;
end $$;

-- 明细调整: 原值须相符; 已入库单调整入库数量时同步库存
create or replace function Purchase_AdjustDetail(p_first integer, p_code varchar, p_type integer, p_old numeric, p_new numeric, p_product varchar, p_oper varchar) returns boolean language plpgsql as $$
declare
    v_current numeric;
    v_house varchar;
    v_status integer;
begin
    select case p_type when 1 then d.Amount when 2 then d.Quality when 3 then d.UnitPrice else d.Weight end, p.HouseCode, p.Status into v_current, v_house, v_status
    from PurchaseDetail d join Purchase p on p.PurchaseCode = d.PurchaseCode where d.PurchaseCode = p_code and d.ProductCode = p_product;
    if v_current is null or v_current <> p_old or p_type not in (1, 2, 3, 4) then
        return false;
    end if;
    update PurchaseDetail set Amount = case when p_type = 1 then p_new::integer else Amount end, Quality = case when p_type = 2 then p_new::integer else Quality end,
        UnitPrice = case when p_type = 3 then p_new else UnitPrice end, Weight = case when p_type = 4 then p_new else Weight end
    where PurchaseCode = p_code and ProductCode = p_product;
    if p_type = 2 and v_status = 2 then
        update Storage set Quality = Quality + (p_new - p_old)::integer, ForOrder = ForOrder + (p_new - p_old)::integer where HouseCode = v_house and ProductCode = p_product;
    end if;
    insert into PurchaseAdjust(PurchaseCode, ProductCode, AdjustType, OldVal, NewVal, IfFirst, Oper) values (p_code, p_product, p_type, p_old, p_new, p_first, p_oper);
    return true;
end $$;

-- 退换货单 (ReturnsType: 0 退货 1 换货 2 拒收 3 退换货 4 退换批次; Status: -1 取消 0 待入库 1 已入库; AnalyzeStatus: 0 未分析 1 异常 2 已受理 3 已处理)
-- RefundType 为退款方式 (默认 3 现金退款), AuditTime 为审核时间, DiffCount 为退货差异数
create table ReturnsForm (
    ReturnsCode varchar(30) primary key,
    ReturnsType smallint,
    NoticeCode varchar(50),
    FormCode bigint,
    NewFormCode bigint,
    HouseCode varchar(20),
    CreateTime timestamp default localtimestamp,
    InTime timestamp,
    Remark varchar(500),
    Maker varchar(50),
    MakerName varchar(50),
    Operator varchar(50),
    TransferPrice numeric(18, 2),
    ProductSum numeric(18, 2) not null default 0,
    TotalSum numeric(18, 2) not null default 0,
    ReturnMoney numeric(18, 2) default 0,
    CiXiu numeric(18, 2) not null default 0,
    ZhiBan numeric(18, 2) not null default 0,
    PackageSum numeric(18, 2) not null default 0,
    Status integer not null default 0,
    ExpressCompanyID integer not null default 0,
    ReasonID varchar(20),
    BatchNo varchar(30),
    ParcelNo varchar(50),
    IsUnClear boolean not null default false,
    Ip varchar(50),
    CancelReason varchar(500),
    CancelOper varchar(50),
    CancelTime timestamp,
    AnalyzeStatus integer not null default 0,
    AcceptID varchar(30),
    RefundType integer default 3,
    AuditTime timestamp,
    DiffCount integer default 0
);

create table ReturnsDetail (
    ID serial primary key,
    ReturnsCode varchar(30),
    ProductCode varchar(30),
    SuitCode varchar(30),
    SuitRowNo integer not null default 0,
    ProductName varchar(100),
    Amount integer default 0,
    SellPrice numeric(18, 2) not null default 0,
    Discount numeric(18, 4) not null default 1,
    Size varchar(20),
    ReasonID varchar(20),
    Remark varchar(500)
);

-- 退换批次 (收货批次): 抬头、包裹明细、库内处理日志
create table ReturnBatch (
    BatchNo varchar(30) primary key,
    BatchType integer not null,
    HouseCode varchar(20),
    ParcelCount integer not null default 0,
    Status integer not null default 0,
    Remark varchar(500),
    Operator varchar(50),
    CreateTime timestamp not null default localtimestamp,
    InTime timestamp
);

create table ReturnBatchDetail (
    BatchNo varchar(30) not null references ReturnBatch(BatchNo),
    ParcelNo varchar(50) not null,
    FormCode bigint,
    ExpressCompanyID integer not null default 0,
    ReturnsCode varchar(30),
    ProductAmount integer not null default 0,
    Remark varchar(500),
    primary key (BatchNo, ParcelNo)
);

create table ReturnBatchInHouseLog (
    ID serial primary key,
    BatchNo varchar(30) not null,
    ProductCode varchar(30) not null,
    Amount integer not null,
    HandleType varchar(50),
    Remark varchar(500),
    Oper varchar(50),
    LogTime timestamp not null default localtimestamp
);

-- 退换总单入库: 批次中待入库的退换货单明细计入批次库房的正品库存
create or replace function ReturnBatch_BookIn(p_batch varchar, p_status integer, p_oper varchar) returns boolean language plpgsql as $$
declare
    v_house varchar;
begin
    select HouseCode into v_house from ReturnBatch where BatchNo = p_batch and Status = 0 for update;
    if v_house is null then
        return false;
    end if;
    insert into Storage(HouseCode, ProductCode, ProductName, Size, Quality, ForOrder)
    select v_house, d.ProductCode, coalesce(max(d.ProductName), ''), coalesce(max(d.Size), ''), sum(d.Amount), sum(d.Amount) from ReturnsForm r join ReturnsDetail d on d.ReturnsCode = r.ReturnsCode
    where r.BatchNo = p_batch and r.Status = 0 group by d.ProductCode
    on conflict (HouseCode, ProductCode) do update set Quality = Storage.Quality + excluded.Quality, ForOrder = Storage.ForOrder + excluded.ForOrder;
    update ReturnsForm set Status = 1, InTime = localtimestamp, AuditTime = localtimestamp, Operator = p_oper where BatchNo = p_batch and Status = 0;
    update ReturnBatch set Status = p_status, InTime = localtimestamp, Operator = p_oper where BatchNo = p_batch;
    return true;
end $$;
