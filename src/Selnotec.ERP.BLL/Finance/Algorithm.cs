/*
 * Allocates cost to the rows of one DataTable by drawing their quantities from inbound purchase
 * lots in another DataTable. Each row takes one lot, in the chosen inbound-date order, and gets
 * back that lot's date and price, in some overloads its bill, supplier and house codes, and a cost
 * amount rounded to two places. Both tables are read through column names held in settable
 * properties with built-in defaults, so callers set those before calling any mInvertedMethod
 * overload or mRelationMatch. When a row needs more than its lot holds, AutoSplit mode clones the
 * row and inserts the clone right after it with the remaining quantity, so the outer loop
 * allocates that clone next. The mNullRecord overloads collect rows with no product code, rows
 * with no matching lot and negative-quantity lots into two instance tables; each mInvertedMethod
 * returns them as a DataSet and then clears them. Failures come back as a returned Exception
 * object or a message string, except in mRelationMatch, which throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// Each instance keeps its column-name settings and two tracking tables between calls. The
    /// tracking tables fill up during an allocation pass and are set to null once an
    /// mInvertedMethod overload has packed them into its result, so the next pass on the same
    /// instance starts with empty tracking.
    /// </summary>
    public class Algorithm : System.IDisposable
    { 
        /// <summary>
        /// 特殊字符
        /// </summary>
        private const string _pattern = "[~!@#$%&*':?/.\\|}{)(=]";
        /// <summary>
        /// Kinds of allocation: opening balance, mixed, outbound, inbound and closing balance.
        /// </summary>
        public enum xApportionType
        {
            期初, 混合, 出库, 入库, 期末
        }
        public Algorithm() { }
        /// <summary>
        /// The instance holds nothing unmanaged of its own. Disposing only tells the garbage
        /// collector to skip the finalizer, and the tracking tables are left to normal collection.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only when Dispose was not called, and simply calls Dispose.
        /// </summary>
        ~Algorithm()
        {
            this.Dispose();
        }

        /// <summary>
        /// Raised at the start of every dtObjectData row in each mInvertedMethod overload, but not
        /// by mRelationMatch. One Algorithm_Rate instance is reused for the whole pass, so a
        /// handler that stores the argument sees its values change from row to row.
        /// </summary>
        public virtual event BeginProcessingEventHandler onBeginProcessingEventHandler;
        /// <summary>
        /// The handler receives the zero-based row index and the row count read at that moment.
        /// Because AutoSplit inserts rows while the pass runs, the count can grow between calls.
        /// </summary>
        public delegate void BeginProcessingEventHandler(Algorithm_Rate rate);
        public virtual event EndProcessedEventHandler onEndProcessedEventHandler;
        public delegate void EndProcessedEventHandler();

        #region 列名
        /// <summary>
        /// 需要分摊的单据类型
        /// </summary>
        private string _BillType = string.Empty;
        /// <summary>
        /// 产品列名
        /// </summary>
        private string _xProductcode = "产品编码";
        /// <summary>
        /// 入库时间列名
        /// </summary>
        private string _xInStorageDateTime = "入库时间";
        /// <summary>
        /// 入库数量列名
        /// </summary>
        private string _xInStorageQuantity = "入库数量";
        /// <summary>
        /// 入库单价列名
        /// </summary>
        private string _xInStoragePrice = "入库单价";
        /// <summary>
        /// 时间列名
        /// </summary>
        private string _xDatetime = "时间";
        /// <summary>
        /// 相关日期列名
        /// </summary>
        private string _xRelatedDate = "相关日期";
        /// <summary>
        /// 相关单价列名
        /// </summary>
        private string _xRelatedPrice = "成本单价";
        /// <summary>
        /// 相关单据编码 列名
        /// </summary>
        private string _xRelatedBillCode = "-";
        /// <summary>
        /// Column that the house-aware overloads fill with the matched lot's house code. It starts
        /// as the placeholder "-" and is changed only through vRelatedHouseCodeF, which falls back
        /// to "-" on a value it rejects.
        /// </summary>
        private string _xRelatedHouseCode = "-";
        /// <summary>
        /// 单据编码
        /// </summary>
        private string _xBillCode = "-";
        /// <summary>
        /// 供应商编码
        /// </summary>
        private string _xSupplierCode = "-";
        /// <summary>
        /// 分摊后的金额
        /// </summary>
        private string _xTotal = "成本金额";
        /// <summary>
        /// 分摊总数量
        /// </summary>
        private string _xQuantity = "待分数量";
        /// <summary>
        /// 未匹配到记录产品明细表的列名
        /// </summary>
        private string _xNullRecordTabName = "未分摊商品";
        /// <summary>
        /// 负采入商品表名
        /// </summary>
        private string _xNegativeRecordTabName = "负采入商品";
        /// <summary>
        /// 出库时间
        /// </summary>
        private string _xOutDatetimeF = "出库时间";
        /// <summary>
        /// 出库时间
        /// </summary>
        public string vOutDatetimeF
        {
            // Names the outbound-time column of dtObjectData. Only the overload that limits lots
            // by house and time reads it, keeping lots whose inbound time is not later than this
            // row value.
            get { return _xOutDatetimeF; }
            // Stored exactly as given: unlike the validated setters, this one does no empty check,
            // no trimming and no pattern check.
            set { _xOutDatetimeF = value; }
        }
        private string _HouseCodeF =string.Empty;
        /// <summary>
        /// 统一仓库编码配置列名 出库仓库
        /// </summary>
        public string vHouseCodeF
        {
            get { return _HouseCodeF; }
            set { _HouseCodeF = value; }
        }
        
        /// <summary>
        /// Column in dtPurchase that holds each lot's inbound house. The house-aware overloads keep
        /// only lots whose value here equals the row's outbound house, so this must be set before
        /// calling them, because it starts empty.
        /// </summary>
        private string _iHouseCodeF = string.Empty;
        /// <summary>
        /// 入库仓库编码
        /// </summary>
        public string vInHouseCodeF
        {
            get { return _iHouseCodeF; }
            set { _iHouseCodeF = value; }
        }
        /// <summary>
        /// Names the outbound-house column. The house-aware overloads read it from the dtObjectData
        /// row for the lot filter and the unallocated-record key. The overloads that also fill
        /// supplier and bill codes read the same name from the matched lot row, so dtPurchase must
        /// carry that column too.
        /// </summary>
        private string _oHouseCodeF = string.Empty;
        /// <summary>
        /// 出库仓库编码
        /// </summary>
        public string vOutHouseCodeF
        {
            get { return _oHouseCodeF; }
            set { _oHouseCodeF = value; }
        }
        /// <summary>
        /// 需要分摊的单据类型
        /// </summary>
        public string vBillTypeF
        {
            // Fourth primary-key column of dtPurchase in the two overloads that key lots by
            // product, price, inbound time and bill type. It starts empty, so give it a column
            // name of dtPurchase before using those overloads.
            get { return this._BillType; }
            set { this._BillType = value; }
        }

        /// <summary>
        /// 相关单据编码 
        /// </summary>
        public string vRelatedBillCodeF
        {
            get { return _xRelatedBillCode; }
            set
            {
                // Null or empty input leaves the current name unchanged.
                if (string.IsNullOrEmpty(value)) { return; }
                // Unlike the plain column-name setters, a value that contains a pattern character
                // resets the name to the placeholder "-" instead of keeping the previous one.
                // Setting "A.B" therefore leaves "-".
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern))
                {
                    _xRelatedBillCode = "-";
                    return;
                }
                // The value is stored trimmed, so " RelBill " becomes "RelBill".
                _xRelatedBillCode = value.Trim();
            }
        }
        /// <summary>
        /// 相关供应商编码 
        /// </summary>
        public string vRelatedSupplierCode
        {
            get { return _xSupplierCode; }
            set
            {
                // Same rules as the related bill code setter: empty input is ignored, a pattern
                // match resets the name to "-", and anything else is stored trimmed. The overloads
                // that fill supplier codes read the lot's cell under this same name and write it
                // into the row's cell of that name, so both tables use it.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern))
                {
                    _xSupplierCode = "-";
                    return;
                }
                _xSupplierCode = value.Trim();
            }
        }
        /// <summary>
        /// 相关仓库编码 
        /// </summary>
        public string vRelatedHouseCodeF
        {
            get { return _xRelatedHouseCode; }
            set
            {
                // Same rules as the other related-code setters. The name chosen here is the row
                // column that receives the lot's outbound-house value in the house-aware
                // overloads.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern))
                {
                    _xRelatedHouseCode = "-";
                    return;
                }
                _xRelatedHouseCode = value.Trim();
            }
        }
        /// <summary>
        /// 单据编码 
        /// </summary>
        public string vBillCodeF
        {
            get { return _xBillCode; }
            set
            {
                // Empty input is ignored, and the default stays "-".
                if (string.IsNullOrEmpty(value)) { return; }
                // A value that contains a pattern character is dropped, and the previous name
                // stays. The related-code setters, by contrast, reset to "-".
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                // This name is read from matched lots to fill the related bill code. In
                // mRelationMatch it is also the first key column of dtOutput.
                _xBillCode = value.Trim();
            }
        }
        /// <summary>
        /// 相关单价列名 
        /// </summary>
        public string vRelatedPriceF
        {
            get { return _xRelatedPrice; }
            set
            {
                // Names the row column that receives the matched lot's price. mRelationMatch reads
                // the same column from dtOutput as the price it copies into the input's inbound
                // price.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xRelatedPrice = value.Trim();
            }
        }
        /// <summary>
        /// 相关日期列名 
        /// </summary>
        public string vRelatedDateF
        {
            get { return _xRelatedDate; }
            set
            {
                // Names the row column that receives the lot's inbound time. Split copies hold
                // "1900-01-01" there until the outer loop allocates them.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xRelatedDate = value.Trim();
            }
        }
        /// <summary>
        /// 分摊后结果
        /// </summary>
        public string vCostTotalNameF
        {
            get { return _xTotal; }
            set
            {
                // Names the row column that receives each row's rounded cost sum. Empty or
                // pattern-matching input keeps the current name.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xTotal = value.Trim();
            }
        }
        /// <summary>
        /// 待分数量
        /// </summary>
        public string vWaitAssignedAmountF
        {
            get { return _xQuantity; }
            set
            {
                // Names the quantity-to-allocate column. Its cell is turned to text and parsed
                // with decimal.Parse, so an empty or DBNull cell raises a format error, which the
                // mInvertedMethod overloads return as a message string.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xQuantity = value.Trim();
            }
        }
        /// <summary>
        /// 未分摊商品表名
        /// </summary>
        public string vUnsharingProductTabName
        {
            get { return _xNullRecordTabName; }
            set
            {
                // Becomes the TableName of the unallocated-rows table in the returned DataSet, so
                // callers look that table up under this name.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xNullRecordTabName = value.Trim();
            }
        }
        /// <summary>
        /// 负采入商品表名
        /// </summary>
        public string vNegativePurchaseProductTabName
        {
            get { return _xNegativeRecordTabName; }
            set
            {
                // Becomes the TableName of the negative-lot table in the returned DataSet.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xNegativeRecordTabName = value.Trim();
            }
        }
        /// <summary>
        /// 产品列名 
        /// </summary>
        public string vProductCodeF
        {
            get { return _xProductcode; }
            set
            {
                // Names the product column in both tables. It is the first primary-key column of
                // dtPurchase, and it is written without brackets into each RowFilter expression.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xProductcode = value.Trim();
            }
        }
        /// <summary>
        /// 入库时间列名 
        /// </summary>
        public string vInStockDatetimeF
        {
            get { return _xInStorageDateTime; }
            set
            {
                // Names the inbound-time column of dtPurchase. It sets the lot order through the
                // view's Sort, and it is part of the lot primary key. mRelationMatch also sorts
                // dtOutput by it.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xInStorageDateTime = value.Trim();
            }
        }
        /// <summary>
        /// 入库数量列名 
        /// </summary>
        public string vInStockQuantityF
        {
            get { return _xInStorageQuantity; }
            set
            {
                // Names the lot quantity column. Allocation cuts or removes lots through it, so
                // dtPurchase is changed in place and reflects the stock left after the pass.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xInStorageQuantity = value.Trim();
            }
        }
        /// <summary>
        /// 入库单价列名 
        /// </summary>
        public string vInStockPriceF
        {
            get { return _xInStoragePrice; }
            set
            {
                // Names the lot price column. As part of the lot key, it means two lots of one
                // product can share an inbound time only if their prices, or their bill types in
                // the four-column key, differ.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xInStoragePrice = value.Trim();
            }
        }
        /// <summary>
        /// 时间列名 
        /// </summary>
        public string vDateTime
        {
            get { return _xDatetime; }
            set
            {
                // Names the row's own time column. mInvertedMethod passes its trimmed text as the
                // date of an unallocated record, and mRelationMatch uses it as the third key
                // column of dtOutput.
                if (string.IsNullOrEmpty(value)) { return; }
                if (System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), _pattern)) { return; }
                _xDatetime = value.Trim();
            }
        }
        #endregion

        #region 分摊方法
        /// <summary>
        /// 产品数据
        /// </summary>
        private System.Data.DataTable _dtNullRecord = new System.Data.DataTable();
        /// <summary>
        /// 负入库品产品数据
        /// </summary>
        private System.Data.DataTable _dtNegativeQty = new System.Data.DataTable();
        /// <summary>
        /// 空记录记录方法
        /// </summary>
        /// <param name="productcode"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        private System.Data.DataTable mNullRecord(string productcode, decimal quantity, string dateNo)
        {
            // Adds a quantity to the unallocated record for one product and date, and creates the
            // table with product, quantity, date and price columns when the field is null or has
            // no columns. Repeats for one key add up: 4 and then 6 for P1 on one date leave a
            // single row holding 10.
            try
            {
                #region 记录空记录
                // A null field or a table without columns means nothing has been recorded since
                // the last reset, so the schema is built here.
                if (this._dtNullRecord == null || this._dtNullRecord.Columns.Count <= 0)
                {
                    this._dtNullRecord = new System.Data.DataTable();
                    DataColumn col1 = new DataColumn("产品编码", typeof(string));
                    DataColumn col2 = new DataColumn("未分摊数量", typeof(decimal));
                    DataColumn col3 = new DataColumn("相关时间", typeof(DateTime));
                    DataColumn col4 = new DataColumn("成本单价", typeof(decimal));
                    col4.DefaultValue = new decimal(0);
                    col2.DefaultValue = new decimal(0);
                    this._dtNullRecord.Columns.Add(col1);
                    this._dtNullRecord.Columns.Add(col2);
                    this._dtNullRecord.Columns.Add(col3);
                    this._dtNullRecord.Columns.Add(col4);
                    // Product and date form the key, so Rows.Contains and Rows.Find can merge
                    // repeated entries.
                    this._dtNullRecord.PrimaryKey = new DataColumn[2] { col1, col3 };
                }
                // dateNo must parse as a date. Text such as "1900-01-01" works, and an unparsable
                // value throws, so the calling pass returns the message.
                if (this._dtNullRecord.Rows.Contains(new object[2] { productcode, Convert.ToDateTime(dateNo) }))
                {
                    // An existing record accumulates: its stored quantity is parsed from text and
                    // the new quantity is added to it.
                    this._dtNullRecord.Rows.Find(new object[2] { productcode, dateNo })["未分摊数量"] = decimal.Parse(this._dtNullRecord.Rows.Find(new object[2] { productcode, dateNo })["未分摊数量"].ToString()) + quantity;
                    return this._dtNullRecord;
                }
                // A new key is added with its price column at 0.
                this._dtNullRecord.Rows.Add(new object[4] { productcode, quantity, Convert.ToDateTime(dateNo), 0 });
                #endregion
            }
            catch (Exception e)
            {
                throw e;
            }
            // The shared table itself is returned, not a copy. The callers in this class do not
            // use the return value.
            return this._dtNullRecord;
        }
        /// <summary>
        /// 空记录记录方法
        /// </summary>
        /// <param name="productcode"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        private System.Data.DataTable mNullRecord(string productcode, decimal quantity, string dateNo,string houseCode)
        {
            // House-aware variant keyed by house, product and date. It writes into the same field
            // as the two-key variant, so whichever variant runs first after a reset decides the
            // schema. The house overloads call only this variant.
            try
            {
                #region 记录空记录
                // The schema is built only when no table exists or it has no columns yet.
                if (this._dtNullRecord == null || this._dtNullRecord.Columns.Count <= 0)
                {
                    this._dtNullRecord = new System.Data.DataTable();
                    DataColumn col0 = new DataColumn("仓库编码", typeof(string));
                    DataColumn col1 = new DataColumn("产品编码", typeof(string));
                    DataColumn col2 = new DataColumn("未分摊数量", typeof(decimal));
                    DataColumn col3 = new DataColumn("相关时间", typeof(DateTime));
                    DataColumn col4 = new DataColumn("成本单价", typeof(decimal));
                    col4.DefaultValue = new decimal(0);
                    col2.DefaultValue = new decimal(0);
                    this._dtNullRecord.Columns.Add(col0);
                    this._dtNullRecord.Columns.Add(col1);
                    this._dtNullRecord.Columns.Add(col2);
                    this._dtNullRecord.Columns.Add(col3);
                    this._dtNullRecord.Columns.Add(col4);
                    // House comes first in the key, so one product on one date is tracked
                    // separately for each house.
                    this._dtNullRecord.PrimaryKey = new DataColumn[3] { col0, col1, col3 };
                }
                // A repeat for the same house, product and date adds its quantity to the existing
                // row.
                if (this._dtNullRecord.Rows.Contains(new object[3] { houseCode,productcode, Convert.ToDateTime(dateNo) }))
                {
                    this._dtNullRecord.Rows.Find(new object[3] { houseCode,productcode, dateNo })["未分摊数量"] = decimal.Parse(this._dtNullRecord.Rows.Find(new object[3] { houseCode, productcode, dateNo })["未分摊数量"].ToString()) + quantity;
                    return this._dtNullRecord;
                }
                // New entries hold house, product, quantity, the parsed date and a zero price.
                this._dtNullRecord.Rows.Add(new object[5] { houseCode,productcode, quantity, Convert.ToDateTime(dateNo), 0 });
                #endregion
            }
            catch (Exception e)
            {
                throw e;
            }
            return this._dtNullRecord;
        }

        /// <summary>
        /// 负入库品登记空记录
        /// </summary>
        /// <param name="productcode">产品编码</param>
        /// <param name="quantity">数量</param>
        /// <param name="price">入库单价</param>
        /// <returns></returns>
        private System.Data.DataTable mNullRecord(string productcode, decimal quantity, decimal price)
        {
            // Records negative-quantity lots in their own table, keyed by product and price. The
            // quantity stored is the row's remaining need at the moment the negative lot was met,
            // not the lot's own quantity. Repeats for one product and price add up.
            try
            {
                #region 记录空记录
                if (this._dtNegativeQty == null || this._dtNegativeQty.Columns.Count <= 0)
                {
                    this._dtNegativeQty = new System.Data.DataTable();
                    DataColumn col1 = new DataColumn("产品编码", typeof(string));
                    DataColumn col2 = new DataColumn("未分摊数量", typeof(decimal));
                    DataColumn col3 = new DataColumn("采入单价", typeof(decimal));
                    col2.DefaultValue = new decimal(0);
                    col3.DefaultValue = new decimal(0);
                    this._dtNegativeQty.Columns.Add(col1);
                    this._dtNegativeQty.Columns.Add(col2);
                    this._dtNegativeQty.Columns.Add(col3);
                    // Product and price make the key, so negative lots of one product at different
                    // prices stay on separate rows.
                    this._dtNegativeQty.PrimaryKey = new DataColumn[2] { col1,col3 };
                }
                // Contains and Find take the decimal price directly, which matches the column's
                // type.
                if (this._dtNegativeQty.Rows.Contains(new object[2] { productcode,price }))
                {
                    this._dtNegativeQty.Rows.Find(new object[2] { productcode,price })["未分摊数量"] = decimal.Parse(this._dtNegativeQty.Rows.Find(new object[2] { productcode, price })["未分摊数量"].ToString()) + quantity;
                    return this._dtNegativeQty;
                }
                // Values go in column order: product, quantity, price.
                this._dtNegativeQty.Rows.Add(new object[3] { productcode, quantity,price });
                #endregion
            }
            catch (Exception e)
            {
                throw e;
            }
            return this._dtNegativeQty;
        }
        /// <summary>
        /// 倒序反分摊方法
        /// </summary>
        /// <param name="none">检查是否同期</param>
        /// <param name="dtPurchase">提取待分摊的数据</param>
        /// <param name="dtObjectData">进行分摊的数据</param>
        /// <param name="sType">截至时间的排序类型</param>
        /// <param name="iType">是否进行记忆</param>
        /// <param name="AutoMemory">分摊条目以上没有数量的商品是否进行填充</param>
        /// <returns></returns>
        public object mInvertedMethod(int none,ref System.Data.DataTable dtPurchase, ref System.Data.DataTable dtObjectData,  XSortType sType,XIntelligenceType iType,bool AutoMemory)
        {
            // Allocation by product only, with no house or time limit; lots with negative quantity
            // are logged and skipped. The result starts as a bare object and becomes a DataSet on
            // success, so callers must check whether they received a DataSet, an Exception or a
            // string.
            object result = new object();
            try
            {
                #region 反分摊方法
                // Holds the sign of the current row's quantity. It is reset at the end of each
                // row, so one negative row does not affect the next.
                bool IsnegativeQty = false;
                // A primary key on product, price and inbound time lets Rows.Find locate a lot to
                // cut down. Setting the key fails if two lots share all three values, and that
                // error comes back as the message string.
                dtPurchase.PrimaryKey = new DataColumn[3] { dtPurchase.Columns[this.vProductCodeF], dtPurchase.Columns[this.vInStockPriceF], dtPurchase.Columns[this.vInStockDatetimeF] };
                // One progress object is reused for the whole pass.
                Algorithm_Rate rate = new Algorithm_Rate();
                // Rows.Count is read again on every pass because AutoSplit inserts rows after i,
                // and the loop then reaches and allocates them in turn.
                for (int i = 0; i < dtObjectData.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    if (this.onBeginProcessingEventHandler != null)
                    {
                        rate.currRow = i;
                        rate.currRowCount = dtObjectData.Rows.Count;
                        this.onBeginProcessingEventHandler(rate);
                    }
                    // Rows with a null, empty or "-" product code are skipped. For each one, a
                    // zero-quantity record is added for product "Null" on 1900-01-01, so the
                    // returned table shows that such rows occurred.
                    if (dtObjectData.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vProductCodeF].ToString()) || dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        mNullRecord("Null", 0, "1900-01-01");
                        continue;
                    }
                    // A zero quantity needs no allocation, and the row is left untouched,
                    // including its cost column.
                    if (decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;

                    // DefaultView belongs to dtPurchase, so its filter is cleared after each row.
                    // Otherwise the caller's view of the table would stay filtered to the last
                    // product.
                    DataView dr = dtPurchase.DefaultView;
                    // The trimmed code is quoted in single quotes. For product P1 the filter reads
                    // <product column> = 'P1'.
                    dr.RowFilter = vProductCodeF + " = '" + dtObjectData.Rows[i][vProductCodeF].ToString().Trim() + "' ";
                    // The text of the sType value is appended after the inbound-time column as the
                    // sort direction, so it decides whether the oldest or newest lot comes first.
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    // No lot exists for the product. The whole quantity goes to the unallocated
                    // table under the row's own time, and the row gets no cost.
                    if (dr == null || dr.Count <= 0)
                    {
                        this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()), dtObjectData.Rows[i][this.vDateTime].ToString().Trim());
                        dr.RowFilter = null;
                        continue;
                    }

                    // Running cost for this row. Each row draws from at most one lot, so it ends
                    // up holding a single rounded amount.
                    decimal SumTotal = 0;
                    //待分数量
                    decimal wanValue = decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    // secValue is the quantity still to allocate after each lot; thirdValue keeps
                    // its value from before the current lot was applied. Negative quantities are
                    // allocated by their absolute value and the sign is restored at the end: for
                    // -10 the loop works with 10.
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    // Walks lots in sorted order. Every branch that applies a lot ends the walk by
                    // setting f to dr.Count, so each row draws from one lot, and any remainder is
                    // left to its split copy.
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        // Quantity and price are parsed from the cells' text, so empty cells raise
                        // a format error that ends the pass with a message.
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        decimal thirdValue = secValue;
                        // A lot whose quantity text starts with a minus sign and a digit is
                        // negative. It is logged with the quantity still needed and its price,
                        // then skipped so the next lot is tried.
                        if (System.Text.RegularExpressions.Regex.IsMatch(qtyValue.ToString(), "^-[0-9]"))
                        {
                            //存在负数数量
                            this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), secValue, priceValue);
                            continue;
                        }
                        secValue = secValue - qtyValue;
                        // The first lot covers everything still needed. Example: need 4 from a lot
                        // of 8 at 3.00 gives secValue -4, a cost of 12.00, and the lot is cut to
                        // 4.
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            // Cost is the needed quantity times the price, rounded to two places
                            // with decimal.Round's default to-even rule, so 2.345 becomes 2.34.
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            //待分数量=入库数量 刚好分摊
                            if (secValue == 0)
                            {
                                // A lot that is used up exactly is removed. The walk ends right
                                // afterwards, so the view is not read again after the removal.
                                dtPurchase.Rows.Remove(dr[f].Row);
                            }
                            else dtPurchase.Rows.Find(new object[3] { dr[f][this.vProductCodeF], dr[f][this.vInStockPriceF], dr[f][this.vInStockDatetimeF] })[this.vInStockQuantityF] = secValue*(-1);
                            // Negating secValue gives the lot's leftover, which is written back to
                            // the lot found by its three key values. Ending the loop here stops
                            // any further lot from being taken.
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            // The lot is too small. Example: need 10 from a lot of 6 at 2.00 gives
                            // secValue 4, and the row takes this lot's date and price.
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            // Without AutoSplit the row keeps its full quantity and the lot stays
                            // in dtPurchase, but only the lot's quantity times its price is added
                            // to the cost.
                            switch (iType)
                            {
                                case XIntelligenceType.AutoSplit:
                                    #region 拆分数据项
                                    // The copy starts as an exact clone of the row, including
                                    // every column not overwritten below.
                                    DataRow dtrow = dtObjectData.NewRow();
                                    dtrow.ItemArray = dtObjectData.Rows[i].ItemArray;
                                    // Negative rows keep their sign: with -10 and a lot of 6, the
                                    // row becomes -6 and the copy -4.
                                    if (IsnegativeQty)
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue*(-1);
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                                        // The placeholder date and zero price mark the copy as not
                                        // yet matched. The outer loop overwrites them when it
                                        // reaches the copy.
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                    }
                                    else
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue;
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                                    }
                                    // Inserting at i + 1 makes the copy the very next row the
                                    // outer loop handles.
                                    dtObjectData.Rows.InsertAt(dtrow, i + 1);
                                    // The lot that was used is removed, so the copy draws from the
                                    // next lot in sort order.
                                    dtPurchase.Rows.Remove(dr[f].Row);
                                    #endregion
                                    break;
                                default:
                                    break;
                            }
                            // This row is costed at the lot's quantity times its price: in the
                            // example, 6 × 2.00 = 12.00.
                            SumTotal += decimal.Round(qtyValue * priceValue, 2);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            // Reached after earlier lots were skipped as negative, when the
                            // current lot covers what is left. The lot is then removed if used up,
                            // or cut through the view's row.
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            if (secValue == 0) dtPurchase.Rows.Remove(dr[f].Row);
                            else dr[f].Row[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // Something is left over that no lot covers. The filter is cleared and
                            // an Exception is returned, not thrown, which ends the pass. Rows
                            // already processed keep their changes, and the tracking tables are
                            // not packed.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            return new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue.ToString() + "");
                            #endregion
                        }
                        #endregion
                    }
                    // Restores the sign for negative rows: a row of -6 costed 12.00 stores -12.00.
                    if (IsnegativeQty) SumTotal = -SumTotal;
                    // The cost is written for every row that reached a lot, replacing any earlier
                    // value in that column.
                    dtObjectData.Rows[i][this.vCostTotalNameF] = SumTotal;
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }
                // Packs copies of the tracking tables that hold rows into a DataSet, each named by
                // its table-name property. Tables without rows are left out, so an empty DataSet
                // means nothing was logged.
                System.Data.DataSet ds = new DataSet();
                try
                {
                    if (this._dtNullRecord != null && this._dtNullRecord.Rows.Count > 0)
                    {
                        this._dtNullRecord.TableName = this.vUnsharingProductTabName.Trim();
                        ds.Tables.Add(this._dtNullRecord.Copy());
                        // Setting the field to null makes mNullRecord rebuild the table on its
                        // next call, so the next pass starts with no records.
                        this._dtNullRecord = null;
                    }
                    if (this._dtNegativeQty != null && this._dtNegativeQty.Rows.Count > 0)
                    {
                        this._dtNegativeQty.TableName = this.vNegativePurchaseProductTabName.Trim();
                        ds.Tables.Add(this._dtNegativeQty.Copy());
                        this._dtNegativeQty = null;
                    }
                    // ds.Copy() gives the caller a DataSet separate from the one disposed in
                    // finally.
                    result = ds.Copy();
                }
                finally
                {
                    if (ds != null) ds.Dispose();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any thrown error, such as a missing column or an unparsable number, comes back
                // as its message string. Rows changed before the error stay changed.
                return ex.Message;
            }
           
            return result; 
        }
        /// <summary>
        /// 倒序反分摊方法
        /// </summary>
        /// <param name="dtPurchase">提取待分摊的数据</param>
        /// <param name="dtObjectData">进行分摊的数据</param>
        /// <param name="sType">排序类型</param>
        /// <param name="iType">是否进行记忆</param>
        /// <param name="AutoMemory">分摊条目以上没有数量的商品是否进行填充</param>
        /// <returns></returns>
        public object mInvertedMethod( ref System.Data.DataTable dtPurchase, ref System.Data.DataTable dtObjectData, XSortType sType, XIntelligenceType iType, bool AutoMemory)
        {
            // Allocation limited to lots in the row's house whose inbound time is not later than
            // the row's outbound time. It also copies the matched lot's bill code onto the row,
            // and it has no check for negative lots.
            object result = new object();
            try
            {
                #region 反分摊方法
                bool IsnegativeQty = false;
                // The lot key is the same three columns as in the product-only pass.
                dtPurchase.PrimaryKey = new DataColumn[3] { dtPurchase.Columns[this.vProductCodeF], dtPurchase.Columns[this.vInStockPriceF],  dtPurchase.Columns[this.vInStockDatetimeF] };
                Algorithm_Rate rate = new Algorithm_Rate();
                for (int i = 0; i < dtObjectData.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    // Progress is reported before any check, so skipped rows also raise the event.
                    if (this.onBeginProcessingEventHandler != null)
                    {
                        rate.currRow = i;
                        rate.currRowCount = dtObjectData.Rows.Count;
                        this.onBeginProcessingEventHandler(rate);
                    }
                    // Blank product codes are logged through the two-key record, with no house.
                    if (dtObjectData.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vProductCodeF].ToString()) || dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        mNullRecord("Null", 0, "1900-01-01");
                        continue;
                    }
                    if (decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;
                    DataView dr = dtPurchase.DefaultView;
                    // Example: product P1, outbound time T and house H keep the lots of P1
                    // received into H at or before T. The time text of the row is quoted as a
                    // literal in the filter.
                    dr.RowFilter = vProductCodeF + " = '" + dtObjectData.Rows[i][vProductCodeF].ToString().Trim() + "' " + "and  " + vInStockDatetimeF + " <= '" + dtObjectData.Rows[i][vOutDatetimeF].ToString().Trim() + "' and "
                    + vInHouseCodeF + "='" + dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim() + "'";
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    if (dr == null || dr.Count <= 0)
                    {
                        // An unmatched row is logged by product and row time only, so quantities
                        // from different houses on one date add together.
                        this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()), dtObjectData.Rows[i][this.vDateTime].ToString().Trim());
                        dr.RowFilter = null;
                        continue;
                    }

                    decimal SumTotal = 0;
                    //待分数量
                    decimal wanValue = decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        decimal thirdValue = secValue;
                        // secValue drops by the lot quantity. Zero or below means this lot covers
                        // the need; above zero means a split is needed.
                        secValue = secValue - qtyValue;
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            // The lot's bill code goes into the row's related bill code column, in
                            // addition to date and price.
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            //待分数量=入库数量 刚好分摊
                            if (secValue == 0)
                            {
                                dtPurchase.Rows.Remove(dr[f].Row);
                            }
                            else dtPurchase.Rows.Find(new object[3] { dr[f][this.vProductCodeF], dr[f][this.vInStockPriceF], dr[f][this.vInStockDatetimeF] })[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            // In the split case the row is also tied to this lot's bill, because
                            // the row's quantity is cut down to what this lot holds.
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            switch (iType)
                            {
                                case XIntelligenceType.AutoSplit:
                                    #region 拆分数据项
                                    DataRow dtrow = dtObjectData.NewRow();
                                    dtrow.ItemArray = dtObjectData.Rows[i].ItemArray;
                                    if (IsnegativeQty)
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue * (-1);
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        // The copy gets '-' as its related bill code, so it shows
                                        // no match until the outer loop processes it.
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                    }
                                    else
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue;
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                    }
                                    // The copy becomes the next row processed, and it sees
                                    // dtPurchase without the lot removed below.
                                    dtObjectData.Rows.InsertAt(dtrow, i + 1);
                                    dtPurchase.Rows.Remove(dr[f].Row);
                                    #endregion
                                    break;
                                default:
                                    break;
                            }
                            // Example: a lot of 6 at 2.50 costs this row 15.00.
                            SumTotal += decimal.Round(qtyValue * priceValue, 2);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            f = dr.Count;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // The filter is cleared before the Exception is returned, so
                            // dtPurchase's default view is left unfiltered for the caller.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            return new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue + "");
                            #endregion
                        }
                        #endregion
                    }

                    if (IsnegativeQty) SumTotal = -SumTotal;
                    dtObjectData.Rows[i][this.vCostTotalNameF] = SumTotal;
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }
                // Both tracking tables are packed the same way as in the product-only pass, and
                // then cleared.
                System.Data.DataSet ds = new DataSet();
                try
                {
                    if (this._dtNullRecord != null && this._dtNullRecord.Rows.Count > 0)
                    {
                        this._dtNullRecord.TableName = this.vUnsharingProductTabName.Trim();
                        ds.Tables.Add(this._dtNullRecord.Copy());
                        this._dtNullRecord = null;
                    }
                    if (this._dtNegativeQty != null && this._dtNegativeQty.Rows.Count > 0)
                    {
                        this._dtNegativeQty.TableName = this.vNegativePurchaseProductTabName.Trim();
                        ds.Tables.Add(this._dtNegativeQty.Copy());
                        this._dtNegativeQty = null;
                    }
                    result = ds.Copy();
                }
                finally { if (ds != null) ds.Dispose(); }

                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 倒序反分摊方法
        /// </summary>
        /// <param name="dtPurchase">提取待分摊的数据</param>
        /// <param name="dtObjectData">进行分摊的数据</param>
        /// <param name="sType">排序类型</param>
        /// <param name="AutoMemory">分摊条目以上没有数量的商品是否进行填充</param>
        /// <returns></returns>
        public object mInvertedMethod(ref System.Data.DataTable dtPurchase, ref System.Data.DataTable dtObjectData, XSortType sType, bool AutoMemory)
        {
            // iType is fixed to AutoSplit, so this overload always splits a row its lot cannot
            // cover.
            XIntelligenceType iType = XIntelligenceType.AutoSplit;
            object result = new object();
            try
            {
                #region 反分摊方法
                bool IsnegativeQty = false;
                // Lots are keyed by product, price, inbound time and bill type, so the column
                // named by vBillTypeF must exist in dtPurchase, and lots may repeat the other
                // three values if their bill types differ.
                dtPurchase.PrimaryKey = new DataColumn[4] { dtPurchase.Columns[this.vProductCodeF], dtPurchase.Columns[this.vInStockPriceF], dtPurchase.Columns[this.vInStockDatetimeF], dtPurchase.Columns[this.vBillTypeF] };
                Algorithm_Rate rate = new Algorithm_Rate();
                for (int i = 0; i < dtObjectData.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    if (this.onBeginProcessingEventHandler != null)
                    {
                        rate.currRow = i;
                        rate.currRowCount = dtObjectData.Rows.Count;
                        this.onBeginProcessingEventHandler(rate);
                    }
                    if (dtObjectData.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vProductCodeF].ToString()) || dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        // Skipped rows are logged under their own outbound house through the
                        // house-keyed record variant.
                        mNullRecord("Null", 0, "1900-01-01", dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim());
                        continue;
                    }
                    if (decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;
                    DataView dr = dtPurchase.DefaultView;
                    // Keeps lots of the product whose inbound house equals the row's outbound
                    // house, with no time limit.
                    dr.RowFilter = vProductCodeF + " = '" + dtObjectData.Rows[i][vProductCodeF].ToString().Trim() + "' and "
                    + vInHouseCodeF + "='" + dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim() + "'";
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    if (dr == null || dr.Count <= 0)
                    {
                        // Unmatched quantities are recorded per house, product and row time.
                        this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()), dtObjectData.Rows[i][this.vDateTime].ToString().Trim(), dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim());
                        dr.RowFilter = null;
                        continue;
                    }

                    decimal SumTotal = 0;
                    //待分数量
                    decimal wanValue = decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        decimal thirdValue = secValue;
                        secValue = secValue - qtyValue;
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            // Copies the lot's outbound-house, supplier and bill codes into the
                            // row's related columns. Supplier is read from the lot under the same
                            // column name the row uses.
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            //待分数量=入库数量 刚好分摊
                            if (secValue == 0)
                            {
                                dtPurchase.Rows.Remove(dr[f].Row);
                            }
                            else dtPurchase.Rows.Find(new object[4] { dr[f][this.vProductCodeF], dr[f][this.vInStockPriceF], dr[f][this.vInStockDatetimeF], dr[f][this.vBillTypeF] })[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            // In the split case the row also takes this lot's house, supplier and
                            // bill, because its quantity is cut to this lot's amount.
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            switch (iType)
                            {
                                case XIntelligenceType.AutoSplit:
                                    #region 拆分数据项
                                    DataRow dtrow = dtObjectData.NewRow();
                                    dtrow.ItemArray = dtObjectData.Rows[i].ItemArray;
                                    if (IsnegativeQty)
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue * (-1);
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        // All three related code columns of the copy get '-' until
                                        // it is allocated.
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                        dtrow[this.vRelatedHouseCodeF] = '-';
                                        dtrow[this.vRelatedSupplierCode] = '-';
                                    }
                                    else
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue;
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                        dtrow[this.vRelatedHouseCodeF] = '-';
                                        dtrow[this.vRelatedSupplierCode] = '-';
                                    }
                                    // The copy is handled next and draws from the lots left after
                                    // this one is removed.
                                    dtObjectData.Rows.InsertAt(dtrow, i + 1);
                                    dtPurchase.Rows.Remove(dr[f].Row);
                                    #endregion
                                    break;
                                default:
                                    break;
                            }
                            // The row's cost is the lot quantity times its price, rounded to two
                            // places.
                            SumTotal += decimal.Round(qtyValue * priceValue, 2);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            f = dr.Count;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // The filter is cleared, and an Exception describing the product and
                            // remaining quantity is returned as the result.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            return new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue + "");
                            #endregion
                        }
                        #endregion
                    }

                    if (IsnegativeQty) SumTotal = -SumTotal;
                    dtObjectData.Rows[i][this.vCostTotalNameF] = SumTotal;
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }
                System.Data.DataSet ds = new DataSet();
                try
                {
                    if (this._dtNullRecord != null && this._dtNullRecord.Rows.Count > 0)
                    {
                        this._dtNullRecord.TableName = this.vUnsharingProductTabName.Trim();
                        ds.Tables.Add(this._dtNullRecord.Copy());
                        this._dtNullRecord = null;
                    }
                    if (this._dtNegativeQty != null && this._dtNegativeQty.Rows.Count > 0)
                    {
                        this._dtNegativeQty.TableName = this.vNegativePurchaseProductTabName.Trim();
                        ds.Tables.Add(this._dtNegativeQty.Copy());
                        this._dtNegativeQty = null;
                    }
                    // On success the caller receives a DataSet that holds only the tracking tables
                    // that have rows.
                    result = ds.Copy();
                }
                finally { if (ds != null) ds.Dispose(); }
                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 存放产品数据进行采购数据分摊
        /// </summary>
        /// <param name="dateNo">要结转的月份</param>
        /// <param name="dtPurchase">提取待分摊的数据</param>
        /// <param name="dtObjectData">进行分摊的数据</param>
        /// <param name="sType">截至时间的排序类型</param>
        /// <param name="iType">是否进行记忆</param>
        /// <param name="AutoMemory">分摊条目以上没有数量的商品是否进行填充</param>
        /// <returns></returns>
        public object mInvertedMethod(DateTime dateNo, ref System.Data.DataTable dtPurchase, ref System.Data.DataTable dtObjectData, XSortType sType, XIntelligenceType iType, bool AutoMemory)
        {
            // Same house-matched pass with the four-column lot key as the always-splitting
            // overload, except that iType decides whether a row its lot cannot cover is split.
            object result = new object();
            try
            {
                #region 反分摊方法
                bool IsnegativeQty = false;
                // Four-column key on product, price, inbound time and bill type, which the
                // leftover lookup below relies on.
                dtPurchase.PrimaryKey = new DataColumn[4] { dtPurchase.Columns[this.vProductCodeF], dtPurchase.Columns[this.vInStockPriceF], dtPurchase.Columns[this.vInStockDatetimeF], dtPurchase.Columns[this.vBillTypeF] };
                Algorithm_Rate rate = new Algorithm_Rate();
                for (int i = 0; i < dtObjectData.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    if (this.onBeginProcessingEventHandler != null)
                    {
                        rate.currRow = i;
                        rate.currRowCount = dtObjectData.Rows.Count;
                        this.onBeginProcessingEventHandler(rate);
                    }
                    if (dtObjectData.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vProductCodeF].ToString()) || dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        // Blank product rows are logged with their outbound house and a zero
                        // quantity.
                        mNullRecord("Null", 0, "1900-01-01", dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim());
                        continue;
                    }
                    if (decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;
                    DataView dr = dtPurchase.DefaultView;
                    // Lots are limited to the product and to the row's outbound house.
                    dr.RowFilter = vProductCodeF + " = '" + dtObjectData.Rows[i][vProductCodeF].ToString().Trim() + "' and "
                    + vInHouseCodeF + "='" + dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim() + "'";
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    if (dr == null || dr.Count <= 0)
                    {
                        // Unmatched quantities are recorded under house, product and row time.
                        this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()), dtObjectData.Rows[i][this.vDateTime].ToString().Trim(), dtObjectData.Rows[i][vOutHouseCodeF].ToString().Trim());
                        dr.RowFilter = null;
                        continue;
                    }

                    decimal SumTotal = 0;
                    //待分数量
                    decimal wanValue = decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        decimal thirdValue = secValue;
                        secValue = secValue - qtyValue;
                        // The first lot covers what is left. Example: need 3 from a lot of 5 at
                        // 4.00 costs 12.00 and leaves 2 in the lot.
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            //待分数量=入库数量 刚好分摊
                            if (secValue == 0)
                            {
                                dtPurchase.Rows.Remove(dr[f].Row);
                            }
                            else dtPurchase.Rows.Find(new object[4] { dr[f][this.vProductCodeF], dr[f][this.vInStockPriceF], dr[f][this.vInStockDatetimeF], dr[f][this.vBillTypeF] })[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            // Without AutoSplit the row is tied to this lot and costed at the
                            // lot's full quantity, and no lot is removed.
                            switch (iType)
                            {
                                case XIntelligenceType.AutoSplit:
                                    #region 拆分数据项
                                    DataRow dtrow = dtObjectData.NewRow();
                                    dtrow.ItemArray = dtObjectData.Rows[i].ItemArray;
                                    if (IsnegativeQty)
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue * (-1);
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        // The copy's related bill, house and supplier codes are
                                        // cleared to '-' until the copy is allocated.
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                        dtrow[this.vRelatedHouseCodeF] = '-';
                                        dtrow[this.vRelatedSupplierCode] = '-';
                                    }
                                    else
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue;
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                                        dtrow[this.vRelatedBillCodeF] = '-';
                                        dtrow[this.vRelatedHouseCodeF] = '-';
                                        dtrow[this.vRelatedSupplierCode] = '-';
                                    }
                                    // The copy is processed next.
                                    dtObjectData.Rows.InsertAt(dtrow, i + 1);
                                    // The used lot is removed, so the next lot in sort order
                                    // serves the copy.
                                    dtPurchase.Rows.Remove(dr[f].Row);
                                    #endregion
                                    break;
                                default:
                                    break;
                            }
                            // Example: a lot of 6 at 2.00 costs this row 12.00; the copy carries
                            // the rest.
                            SumTotal += decimal.Round(qtyValue * priceValue, 2);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtObjectData.Rows[i][this.vRelatedHouseCodeF] = dr[f][this.vOutHouseCodeF];
                            dtObjectData.Rows[i][this.vRelatedSupplierCode] = dr[f][this.vRelatedSupplierCode];
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            f = dr.Count;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // A quantity left over with no lot to cover it ends the pass with a
                            // returned Exception.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            return new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue + "");
                            #endregion
                        }
                        #endregion
                    }

                    // The sign of negative rows is restored on the cost.
                    if (IsnegativeQty) SumTotal = -SumTotal;
                    dtObjectData.Rows[i][this.vCostTotalNameF] = SumTotal;
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }
                System.Data.DataSet ds = new DataSet();
                try
                {
                    if (this._dtNullRecord != null && this._dtNullRecord.Rows.Count > 0)
                    {
                        this._dtNullRecord.TableName = this.vUnsharingProductTabName.Trim();
                        ds.Tables.Add(this._dtNullRecord.Copy());
                        this._dtNullRecord = null;
                    }
                    if (this._dtNegativeQty != null && this._dtNegativeQty.Rows.Count > 0)
                    {
                        this._dtNegativeQty.TableName = this.vNegativePurchaseProductTabName.Trim();
                        ds.Tables.Add(this._dtNegativeQty.Copy());
                        this._dtNegativeQty = null;
                    }
                    // The result is a copy of the packed DataSet, or the Exception or message
                    // string from the paths above.
                    result = ds.Copy();
                }
                finally { if (ds != null) ds.Dispose(); }
                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return result;
        }
        /// <summary>
        /// 倒序反分摊方法
        /// </summary>
        /// <param name="dtPurchase">提取待分摊的数据</param>
        /// <param name="dtObjectData">进行分摊的数据</param>
        /// <returns></returns>
        public object mInvertedMethod(ref System.Data.DataTable dtPurchase, ref System.Data.DataTable dtObjectData, XSortType sType, XIntelligenceType iType)
        {
            // Product-only pass, like the first overload, with logging of negative lots. It also
            // copies the lot's bill code and checks a related price already on the row, and iType
            // decides whether to split.
            object result = new object();
            try
            {
                #region 反分摊方法
                bool IsnegativeQty = false;
                // Three-column lot key on product, price and inbound time.
                dtPurchase.PrimaryKey = new DataColumn[3] { dtPurchase.Columns[this.vProductCodeF], dtPurchase.Columns[this.vInStockPriceF], dtPurchase.Columns[this.vInStockDatetimeF] };
                Algorithm_Rate rate = new Algorithm_Rate();
                for (int i = 0; i < dtObjectData.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    if (this.onBeginProcessingEventHandler != null)
                    {
                        rate.currRow = i;
                        rate.currRowCount = dtObjectData.Rows.Count;
                        this.onBeginProcessingEventHandler(rate);
                    }
                    if (dtObjectData.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vProductCodeF].ToString()) || dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        mNullRecord("Null", 0, "1900-01-01");
                        continue;
                    }
                    if (decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;
                    // The filter is by product alone; house and time are not checked in this
                    // overload.
                    DataView dr = dtPurchase.DefaultView; dr.RowFilter = vProductCodeF + " = '" + dtObjectData.Rows[i][vProductCodeF].ToString().Trim() + "' ";
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    if (dr == null || dr.Count <= 0)
                    {
                        // Unmatched rows go to the two-key unallocated record under their own
                        // time.
                        this.mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString()), dtObjectData.Rows[i][this.vDateTime].ToString().Trim());
                        dr.RowFilter = null;
                        continue;
                    }

                    decimal SumTotal = 0;
                    //待分数量
                    decimal wanValue = decimal.Parse(dtObjectData.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        decimal thirdValue = secValue;
                        //存在负入库
                        if (System.Text.RegularExpressions.Regex.IsMatch(qtyValue.ToString(), "^-[0-9]"))
                        {
                            // A negative lot is logged with the need still open and its price,
                            // then skipped.
                            mNullRecord(dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim(), secValue, priceValue);
                            continue;
                        }
                        secValue = secValue - qtyValue;
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            // A related price already on the row must equal the lot price. A row
                            // priced earlier at 2.00 that now meets a 3.00 lot returns an
                            // Exception naming the bill, product and both prices. An empty cell or
                            // an equal price is accepted and written.
                            if (dtObjectData.Rows[i][vRelatedPriceF] == null || string.IsNullOrEmpty(dtObjectData.Rows[i][this.vRelatedPriceF].ToString().Trim()) || decimal.Parse(dtObjectData.Rows[i][this.vRelatedPriceF].ToString().Trim()) == priceValue)
                            {
                                dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            }
                            else if (decimal.Parse(dtObjectData.Rows[i][vRelatedPriceF].ToString()) != priceValue)
                            {
                                return new Exception("再次分摊单价与前一次分摊单价不符，终止分摊。\r\n 单据编码（" + dtObjectData.Rows[i][vBillCodeF]
                                    + "）\r\n 产品编码（" + dtObjectData.Rows[i][vProductCodeF] + "）\r\n 原始单价（" + dtObjectData.Rows[i][vRelatedPriceF] + "）\r\n 现有单价（" + priceValue + "）");
                            }
                            // Cost is the need times the price, rounded to two places.
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            //待分数量=入库数量 刚好分摊
                            if (secValue == 0)
                            {
                                dtPurchase.Rows.Remove(dr[f].Row);
                            }
                            else dtPurchase.Rows.Find(new object[3] { dr[f][this.vProductCodeF], dr[f][this.vInStockPriceF], dr[f][this.vInStockDatetimeF] })[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            // The split branch writes the price without the consistency check used
                            // in the cover case.
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            switch (iType)
                            {
                                case XIntelligenceType.AutoSplit:
                                    #region 拆分数据项
                                    DataRow dtrow = dtObjectData.NewRow();
                                    dtrow.ItemArray = dtObjectData.Rows[i].ItemArray;
                                    if (IsnegativeQty)
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue * (-1);
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                    }
                                    else
                                    {
                                        dtrow[this.vWaitAssignedAmountF] = secValue;
                                        dtrow[this.vRelatedDateF] = "1900-01-01";
                                        dtrow[this.vRelatedPriceF] = 0;
                                        dtObjectData.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                                    }
                                    // The copy, with placeholder date and zero price, becomes the
                                    // next row processed.
                                    dtObjectData.Rows.InsertAt(dtrow, i + 1);
                                    dtPurchase.Rows.Remove(dr[f].Row);
                                    #endregion
                                    break;
                                default:
                                    break;
                            }
                            // This row is costed at the lot's full quantity.
                            SumTotal += decimal.Round(qtyValue * priceValue, 2);
                            f = dr.Count;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtObjectData.Rows[i][this.vRelatedBillCodeF] = dr[f][this.vBillCodeF];
                            dtObjectData.Rows[i][this.vRelatedDateF] = dr[f][this.vInStockDatetimeF];
                            dtObjectData.Rows[i][this.vRelatedPriceF] = priceValue;
                            SumTotal += decimal.Round(thirdValue * priceValue, 2);
                            // A lot reached after skipped negatives is removed when used up, or
                            // otherwise cut to the leftover directly through the view's row.
                            if (secValue == 0) dtPurchase.Rows.Remove(dr[f].Row);
                            else dr[f].Row[this.vInStockQuantityF] = secValue * (-1);
                            f = dr.Count;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // The filter is cleared, and an Exception with the product and
                            // remaining quantity is returned, ending the pass.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            return new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtObjectData.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue.ToString() + "");
                            #endregion
                        }
                        #endregion
                    }
                    if (IsnegativeQty) SumTotal = -SumTotal;
                    dtObjectData.Rows[i][this.vCostTotalNameF] = SumTotal;
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }

                // Tracking tables with rows are packed into the result and then reset.
                System.Data.DataSet ds = new DataSet();
                try
                {
                    if (this._dtNullRecord != null && this._dtNullRecord.Rows.Count > 0)
                    {
                        this._dtNullRecord.TableName = this.vUnsharingProductTabName.Trim();
                        ds.Tables.Add(this._dtNullRecord.Copy());
                        this._dtNullRecord = null;
                    }
                    if (this._dtNegativeQty != null && this._dtNegativeQty.Rows.Count > 0)
                    {
                        this._dtNegativeQty.TableName = this.vNegativePurchaseProductTabName.Trim();
                        ds.Tables.Add(this._dtNegativeQty.Copy());
                        this._dtNegativeQty = null;
                    }
                    result = ds.Copy();
                }
                finally { if (ds != null) ds.Dispose(); }
                #endregion
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 关联匹配记录模式
        /// </summary>
        /// <param name="dtInput">待分摊数据集</param>
        /// <param name="dtOutput">需要匹配的数据集</param>
        /// <param name="sType">排序类型</param>
        /// <returns></returns>
        internal System.Data.DataTable mRelationMatch(ref System.Data.DataTable dtInput, DataTable dtOutput, XSortType sType)
        {
            // Prices input rows from rows in dtOutput. For each input row, the first output row of
            // the same product in sort order supplies its related price, which becomes the input's
            // inbound price. The cost is that price times the input's own inbound quantity,
            // rounded to two places. Matched rows are updated in place through dtInput; the
            // returned table has dtInput's columns and holds only rows with no output row for
            // their product.
            System.Data.DataTable result = new DataTable();//返回结果
            try
            {
                result = dtInput.Clone();
                // dtOutput is keyed on bill code, product and row time. Setting the key throws if
                // dtOutput repeats a combination, and that error is rethrown.
                dtOutput.PrimaryKey = new DataColumn[3] { dtOutput.Columns[this.vBillCodeF], dtOutput.Columns[this.vProductCodeF], dtOutput.Columns[this.vDateTime] };
                bool IsnegativeQty = false;
                for (int i = 0; i < dtInput.Rows.Count; i++)
                {
                    #region 待分摊的数据进行分摊
                    // Blank product rows are logged through the two-key record and left out of the
                    // result.
                    if (dtInput.Rows[i][this.vProductCodeF] == null || string.IsNullOrEmpty(dtInput.Rows[i][this.vProductCodeF].ToString().Trim()) || dtInput.Rows[i][this.vProductCodeF].ToString().Trim() == "-")
                    {
                        mNullRecord("Null", 0, "1900-01-01");
                        continue;
                    }
                    if (decimal.Parse(dtInput.Rows[i][this.vWaitAssignedAmountF].ToString()) == decimal.Zero) continue;
                    // Output rows are read but never cut or removed, so every input row and split
                    // copy of one product meets the same first output row. dtOutput also needs
                    // inbound quantity and inbound price columns.
                    DataView dr = dtOutput.DefaultView;
                    dr.RowFilter = vProductCodeF + " = '" + dtInput.Rows[i][vProductCodeF].ToString().Trim() + "' ";
                    dr.Sort = this.vInStockDatetimeF + " " + sType.ToString();
                    if (dr == null || dr.Count <= 0)
                    {
                        // A row with no output row for its product is copied into the result
                        // unchanged and keeps no new price.
                        result.Rows.Add(dtInput.Rows[i].ItemArray);
                        dr.RowFilter = null;
                        continue;
                    }
                    //待分数量
                    decimal wanValue = decimal.Parse(dtInput.Rows[i][this.vWaitAssignedAmountF].ToString());
                    if (wanValue == decimal.Zero) continue;
                    //判断待分数量正负
                    if (wanValue < 0) { IsnegativeQty = true; wanValue = System.Math.Abs(wanValue); }
                    decimal secValue = wanValue;
                    //单据数量
                    decimal qtyValue = 0;
                    //单据单价
                    decimal priceValue = 0;
                    for (int f = 0; f < dr.Count; f++)
                    {
                        #region 对待分数量进行分摊
                        qtyValue = decimal.Parse(dr[f][this.vInStockQuantityF].ToString());
                        // Price is parsed but not used for costing; the related price column
                        // supplies the cost price.
                        priceValue = decimal.Parse(dr[f][this.vInStockPriceF].ToString());
                        //存在负入库
                        if (System.Text.RegularExpressions.Regex.IsMatch(qtyValue.ToString(), "^-[0-9]"))
                        {
                            // Negative output quantities are logged with the remaining need and
                            // skipped.
                            mNullRecord(dtInput.Rows[i][this.vProductCodeF].ToString().Trim(), secValue, priceValue);
                            continue;
                        }
                        secValue = secValue - qtyValue;
                        if (secValue <= 0 && f == 0)
                        {
                            #region 首次满足情况 待分数量小于等于入库数量
                            // Cover case: a related price of 2.50 and an input inbound quantity of
                            // 4 set the inbound price to 2.50 and the cost to 10.00.
                            dtInput.Rows[i][this.vInStockPriceF] = dr[f][this.vRelatedPriceF];
                            dtInput.Rows[i][this.vCostTotalNameF] = decimal.Round(decimal.Parse(dr[f][this.vRelatedPriceF].ToString()) * decimal.Parse(dtInput.Rows[i][this.vInStockQuantityF].ToString()), 2);

                            // break leaves the output walk; there is no loop counter to move.
                            break;
                            #endregion
                        }
                        else if (secValue > 0)
                        {
                            #region 待分数量大于入库数量 做拆分
                            dtInput.Rows[i][this.vInStockPriceF] = dr[f][this.vRelatedPriceF];
                            dtInput.Rows[i][this.vCostTotalNameF] = decimal.Round(decimal.Parse(dr[f][this.vRelatedPriceF].ToString()) * decimal.Parse(dtInput.Rows[i][this.vInStockQuantityF].ToString()), 2);
                            // A copy with the remaining need is inserted after the row. Because
                            // output rows are not consumed, the copy meets the same first row and
                            // splits again until its need fits: need 10 against an output quantity
                            // of 4 splits into 4, 4 and 2.
                            System.Data.DataRow dtrow = dtInput.NewRow();
                            dtrow.ItemArray = dtInput.Rows[i].ItemArray;
                            if (IsnegativeQty)
                            {
                                dtrow[this.vWaitAssignedAmountF] = secValue * (-1);
                                dtrow[this.vRelatedDateF] = "1900-01-01";
                                dtrow[this.vRelatedPriceF] = 0;
                                dtInput.Rows[i][this.vWaitAssignedAmountF] = qtyValue * (-1);
                            }
                            else
                            {
                                dtrow[this.vWaitAssignedAmountF] = secValue;
                                dtrow[this.vRelatedDateF] = "1900-01-01";
                                dtrow[this.vRelatedPriceF] = 0;
                                dtInput.Rows[i][this.vWaitAssignedAmountF] = qtyValue;
                            }
                            dtInput.Rows.InsertAt(dtrow, i + 1);
                            break;
                            #endregion
                        }
                        else if (secValue <= 0 && (qtyValue - secValue) >= 0)
                        {
                            //等于待分数量或大于 不做拆分
                            dtInput.Rows[i][this.vInStockPriceF] = dr[f][this.vRelatedPriceF];
                            dtInput.Rows[i][this.vCostTotalNameF] = decimal.Round(decimal.Parse(dr[f][this.vRelatedPriceF].ToString()) * decimal.Parse(dtInput.Rows[i][this.vInStockQuantityF].ToString()), 2);
                            break;
                        }
                        else
                        {
                            #region 待分数量大于累计入库数量 出现异常
                            // Unlike the mInvertedMethod overloads, a shortfall here is thrown,
                            // and the catch passes it on to the caller.
                            dr.RowFilter = null;
                            //弹出提示 不进行分摊
                            throw new Exception("待分数量大于累计入库数量，部分数量无法分摊合计金额，终止合算！" + "\r\n"
                                + this.vProductCodeF + "：" + dtInput.Rows[i][this.vProductCodeF].ToString().Trim() + "\r\n"
                                + "剩余数量 ：" + secValue.ToString() + "");
                            #endregion
                        }
                        #endregion
                    }
                    // The view filter is cleared after each row, so dtOutput's default view ends
                    // unfiltered.
                    dr.RowFilter = null;
                    IsnegativeQty = false;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only unmatched rows are returned; callers read matched rows back from dtInput after
            // the call.
            return result;
        }
        #endregion
    }
}
