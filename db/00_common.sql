-- 系统配置与状态码
create table Config (
    ConfigID varchar(50) primary key,
    ConfigValue varchar(500)
);

create table StatusCode (
    CodeType varchar(50) not null,
    Code integer not null,
    CodeName varchar(50) not null,
    primary key (CodeType, Code)
);

-- T-SQL 的 getdate()
create function getdate() returns timestamp language sql as $$ select localtimestamp $$;

insert into Config(ConfigID, ConfigValue) values
('TaxRate', '0.03,0.06,0.17'),
('GiftPackPrice', '10'),
('FreeTransfer', '99'),
('SplitPrice', '1000'),
('BelowSplitOwe', '50'),
('AboveSplitOwePercent', '0.1'),
('OrderMaxOwe', '5000'),
('UserMaxOwe', '20000'),
('PromotBegin', '2026-01-01 00:00:00'),
('PromotEnd', '2026-01-31 23:59:59'),
('Dec60Begin', '2026-12-06 18:00:00'),
('Dec60End', '2026-12-06 23:59:59'),
('PrintPageSize', '20'),
('OrderPageSize', '50'),
('SearchPageSize', '20'),
('ProductPageSize', '40'),
('XunleiCode', 'XL2026'),
('XunleiPrice', '68'),
('XunleiDec', '10'),
('AugustPrice', '58'),
('AugustDec', '8'),
('DeliverInfoMsg', '可使用支付宝为账户充值后付款'),
('PhoneCmbChinaPrice', '199'),
('PhoneCmbChinaDec', '20'),
('CmbChinaSuits', '3818,3814'),
('CmbChinaPhoneAutoID', '101,102'),
('CmbChinaPhonePayID', '31'),
('TenPaySourceId', '2001'),
('InDustrailSouceID', '2002'),
('InDPromotionID', '3001'),
('TenPayDiscount', '0.95'),
('TenPayPayments', '41,42'),
('SpecialProduct', '9'),
('CustomerSuit', '8'),
('PointequalFreight', '1'),
('PointequalFreightVal', '200');

insert into StatusCode(CodeType, Code, CodeName) values
('OrderThirdParty', 0, '未处理'),
('OrderThirdParty', 1, '已接收'),
('OrderThirdParty', 2, '已配送'),
('OrderThirdParty', 3, '已拒收');
