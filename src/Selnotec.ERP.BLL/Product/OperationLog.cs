/*
 * Holds one product operation log entry and writes or reads such entries through a static
 * data-layer object. The caller fills the fields, either through the properties or the
 * five-argument constructor, and then calls Create. Create inserts the current product code, item
 * code, numeric operation type, recorder and description; LogId and LogTime are not sent. GetLogs
 * returns the stored entries for one item code. The static GetOperationTypeName overloads turn an
 * operation type into its display label.
 */
using System;
using System.Data;
using Selnotec.ERP.DAL.Product;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// ERP商品操作日志
    /// </summary>
    public class OperationLog
    {
        private static Selnotec.ERP.DAL.Product.OperationLog dal = new Selnotec.ERP.DAL.Product.OperationLog();

        /// <summary>
        /// 创建商品操作记录
        /// </summary>
        public void Create()
        {
            // Reads the private fields, so they must be set before this call. operTypeCode stays 0
            // unless OperType was assigned, and 0 is the value of off.
            dal.Insert(productCode, clothesCode, operTypeCode, recorder, desp);
        }

        /// <summary>
        /// 获得商品操作记录
        /// </summary>
        /// <param name="clothesCode">SKU</param>
        /// <returns>操作日志数组</returns>
        public DataTable GetLogs(string clothesCode)
        {
            return dal.GetLogs(clothesCode);
        }
        /// <summary>
        /// Values are numbered from 0 in declaration order: off is 0, on is 1, and so on up to
        /// alterSpecialPrice at 7. These numbers are what gets stored.
        /// </summary>
        public enum OperationType
        {
            off, on, alterColor, alterSize, alterProductName, alterOriginalPrice, alterSellPrice, alterSpecialPrice
        }

        #region Field
        private int logId;
        /// <summary>
        /// 操作日志流水号
        /// </summary>
        public int LogId {
			get { return logId; }
			set { logId = value; }
		}

        private string productCode;
        /// <summary>
        /// 供应商家商编码
        /// </summary>
        public string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        private string clothesCode;
        /// <summary>
        /// 单品ID
        /// </summary>
        public string ClothesCode
        {
            get { return clothesCode; }
            set { clothesCode = value; }
        }
        
        private OperationType operType;
        /// <summary>
        /// 操作类型
        /// </summary>
        public OperationType OperType
        {
            get { return operType; }
            set
            {
                operType = value;
                // Keeps the numeric code in step with the enum. For this int-based enum the hash
                // code equals the underlying value, so alterSize gives 3.
                operTypeCode = value.GetHashCode();
            }

        }

        private int operTypeCode;

        private string recorder;
        /// <summary>
        /// 操作人
        /// </summary>
        public string Recorder
        {
            get { return recorder; }
            set { recorder = value; }
        }

        private DateTime logTime;
        /// <summary>
        /// 更改时间
        /// </summary>
        public DateTime LogTime
        {
            get { return logTime; }
            set { logTime = value; }
        }

        private string desp;
        /// <summary>
        /// 更改原因
        /// </summary>
        public string Desp
        {
            get { return desp; }
            set { desp = value; }
        }


        public OperationLog()
        { }

        public OperationLog(string productCode, string clothesCode, OperationType operType, string recorder, string desp)
        {
            this.productCode = productCode;
            this.clothesCode = clothesCode;
            // Assigns through the property rather than the field, so operTypeCode is set as well.
            this.OperType = operType;
            this.recorder = recorder;
            this.desp = desp;
           
        }
        #endregion

        #region 获取操作名称
        /// <summary>
        /// Enum.Parse on the number's text accepts any integer, even one with no named member. Such
        /// values reach the switch and yield an empty string rather than an error.
        /// </summary>
        public static string GetOperationTypeName(int type)
        {
            return GetOperationTypeName((OperationType)Enum.Parse(typeof(OperationType), type.ToString()));
         }

        /// <summary>
        /// Only off and on have labels. Every other type, including all the alter operations,
        /// returns an empty string.
        /// </summary>
        public static string GetOperationTypeName(OperationType type)
         {
             switch (type)
             {
                 case OperationType.off:
                     return "下架";
                 case OperationType.on:
                     return "上架";
                 default:
                     return string.Empty;
             }
         }
        #endregion
    }
}
