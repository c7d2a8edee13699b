-- 售后入库单按发货时间查询 (订单表属 30_order.sql)
alter table OrderForm add column if not exists SendTime timestamp;
