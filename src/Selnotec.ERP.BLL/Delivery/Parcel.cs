/*
 * Converts between parcel-bill DTOs and the data-layer Parcel, which works in raw arguments and
 * DataSets. On writes, ParcelDTO fields become argument lists and the payment type goes from an
 * enum name to its number. On reads, returned rows become ParcelDTO and ParcelDetailDTO objects,
 * and the number goes back to a name. List queries go through BindingConditionString, which builds
 * a WHERE text from whichever ParcelQueryDTO fields are filled. GetParcelInfo reuses GetParcelList
 * with only the parcel number set. Every database call goes through the single data-layer object
 * held in mParcelData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Selnotec.ERP.DAL.Delivery;
using System.Data.SqlClient;
using Selnotec.Services.Delivery.DTO;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Delivery
{
    public class Parcel
    {
        /// <summary>
        /// One data-layer object per Parcel instance; every method below delegates to it, and the
        /// class keeps no other state.
        /// </summary>
        private readonly Selnotec.ERP.DAL.Delivery.Parcel mParcelData = new Selnotec.ERP.DAL.Delivery.Parcel(); 
        /// <summary>
        /// 新建一张包裹单
        /// </summary>
        /// <param name="parcelDto"></param>
        public void InsertParcel(ParcelDTO parcelDto)
        {
            // DeliveryCompanyId must be numeric text, because int.Parse throws on null or
            // non-numeric input. PaymentType must be text that Enum.Parse accepts for
            // ParcelPaymentType. For an int-based enum, GetHashCode returns the underlying value,
            // and that number is what gets passed.
            mParcelData.InsertParcel(parcelDto.ParcelNo, parcelDto.HouseId, int.Parse(parcelDto.DeliveryCompanyId), ConvertPaymentTypeToEnum(parcelDto.PaymentType).GetHashCode(), parcelDto.ByPeople);
        }

        /// <summary>
        /// 根据传入的编号删除
        /// </summary>
        /// <param name="strParcelNo"></param>
        public void DeleteParcel(string strParcelNo)
        {
            mParcelData.DeleteParcel(strParcelNo);
        }


        /// <summary>
        /// 修改包裹单
        /// </summary>
        /// <param name="parcelDto"></param>
        public void UpdateParcel(ParcelDTO parcelDto)
        {
            // Uses the same conversions as InsertParcel, so the same input rules apply. Only the
            // company, payment type, updater and remark are sent for the parcel number.
            mParcelData.UpdateParcel(parcelDto.ParcelNo, int.Parse(parcelDto.DeliveryCompanyId), ConvertPaymentTypeToEnum(parcelDto.PaymentType).GetHashCode(), parcelDto.UpdateBy, parcelDto.Remark); 
        }

        /// <summary>
        /// 根据查询条件获取包裹单列表
        /// </summary>
        /// <param name="queryInfo"></param>
        public IList<ParcelDTO> GetParcelList(ParcelQueryDTO queryInfo)
        {
            // The filter text from BindingConditionString is handed whole to the data layer, and
            // only the first table of the result is read.
            DataSet parcelData = mParcelData.GetParcelList(BindingConditionString(queryInfo));
            IList<ParcelDTO> parcelList = new List<ParcelDTO>();
            
            // An empty result gives an empty list, never null, so callers can loop without a null
            // check.
            if(Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(parcelData))
            {
                return parcelList;
            }

            foreach (DataRow dr in parcelData.Tables[0].Rows)
            {
                ParcelDTO parcelInfo = GetParcelInfoByDataRow(dr);
                parcelList.Add(parcelInfo);
            }

            return parcelList;
        }

        public ParcelDTO GetParcelInfo(string parcelNo)
        {
            // Only ParcelNo is set, so the filter becomes "WHERE 1=1 AND p.ParcelListNo = '...'".
            ParcelQueryDTO parcelQueryInfo = new ParcelQueryDTO();
            parcelQueryInfo.ParcelNo = parcelNo;

            IList<ParcelDTO> parcelInfoList = GetParcelList(parcelQueryInfo);
            // No match returns null; if several rows match, the first one in list order wins.
            if (parcelInfoList.Count == 0) { return null; }
            return parcelInfoList[0]; 
        }

        public IList<ParcelDetailDTO> GetDetailByParcelNo(string parcelNo)
        {
            IList<ParcelDetailDTO> parcelDetalList = new List<ParcelDetailDTO>(); 
            DataSet parcelDetailData = mParcelData.GetDetailByParcelNo(parcelNo);
            
            // An empty DataSet gives an empty detail list, as in GetParcelList.
            if(Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(parcelDetailData))
            {
                return parcelDetalList; 
            }

            foreach (DataRow dr in parcelDetailData.Tables[0].Rows)
            {
                parcelDetalList.Add(GetParcelDetailInfoByDataRow(dr)); 
            }

            return parcelDetalList; 
        }

        #region 根据单号没有数据表将数据加载到DataGridView中去
        /// <summary>
        /// 根据单号没有数据表将数据加载到DataGridView中去
        /// </summary>
        /// <param name="ParcelNo"></param>
        public DataTable GetParcelDetailByNo(string parcelNo)
        {
            // Returns the first table directly, without the emptiness check used by the list
            // methods, so a DataSet with no tables makes Tables[0] throw.
            return mParcelData.GetParcelDetailByNo(parcelNo).Tables[0] ;
        }

        /// <summary>
        /// 制单保存
        /// </summary>
        /// <param name="parcelInfo"></param>
        /// <param name="lstParcelDetail"></param>
        /// <param name="ip"></param>
        public void ParcelMakeBill(ParcelDTO parcelInfo, IList<ParcelDetailDTO> lstParcelDetail, string ip)
        {
            // The DTO, its detail lines and the ip are passed unchanged; PaymentType is not
            // converted here, unlike ParcelBillUpdate.
            mParcelData.ParcelMakeBill(parcelInfo, lstParcelDetail, ip);
        }
        #endregion



        /// <summary>
        /// 修改保存
        /// </summary>
        /// <param name="parcelInfo"></param>
        /// <param name="lstParcelDetail"></param>
        public void ParcelBillUpdate(ParcelDTO parcelInfo, IList<ParcelDetailDTO> lstParcelDetail)
        {
            // Overwrites the caller's PaymentType with its number as text before saving, so the
            // DTO passed in keeps that number afterwards. Enum.Parse accepts numeric text, so a
            // second call with the same DTO still parses.
            parcelInfo.PaymentType = ConvertPaymentTypeToEnum(parcelInfo.PaymentType).GetHashCode().ToString();
            mParcelData.ParcelBillUpdate(parcelInfo, lstParcelDetail);
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="strParcelNo"></param>
        /// <param name="oper"></param>
        public void ParcelBillDelete(string parcelNo, string oper, string ip)
        {
            mParcelData.ParcelBillDelete(parcelNo, oper, ip);
        }

        #region 判断编码存在

        /// <summary>
        /// 根据产品编码，仓库编码判断包裹单是否存在
        /// </summary>
        /// <param name="productCode">产品编码</param>
        /// <param name="houseCode">仓库编码</param>
        /// <returns>是否存在</returns>
        public bool GetParcelExistByProductAndHouse(string productCode, string houseCode)
        {
            return mParcelData.GetParcelExistByProductAndHouse(productCode, houseCode);
        }

        #endregion

        #region 支付方式枚举类型转换


        /// <summary>
        /// 支付方式转换成枚举类型
        /// </summary>
        /// <param name="paymentType">传入为字符串quns，客付</param>
        /// <returns>返回枚举类型</returns>
        public ParcelPaymentType ConvertPaymentTypeToEnum(string paymentType)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name;
            // numeric text parses even when it matches no defined member.
            return (ParcelPaymentType)Enum.Parse(typeof(ParcelPaymentType), paymentType);  
        }

        /// <summary>
        /// 回支付方式转换成中文字符串描述
        /// </summary>
        /// <param name="paymentType">传入为付款类型（CustomerPay|ReceivePay）</param>
        /// <returns>返回字符串描述（客付|到付）</returns>
        public string ConvertPaymentTypeToChineseDes(string paymentType)
        {
            // Once parsed, anything other than CustomerPay maps to "到付"; text that cannot be
            // parsed throws from ConvertPaymentTypeToEnum.
            if (ConvertPaymentTypeToEnum(paymentType) == ParcelPaymentType.CustomerPay){
                return "客付"; }
            else{
                return "到付";
            }
        }

        /// <summary>
        /// 回支付方式转为已显示中文的值
        /// </summary>
        /// <param name="chineseString">中文描述的值</param>
        /// <returns>返回枚举类型</returns>
        public string ConvertPaymentTypeToEnumString(string chineseString)
        {
            // Only the exact text "客付" gives the CustomerPay name. Anything else, null included,
            // gives the ReceivePay name, making this the reverse of
            // ConvertPaymentTypeToChineseDes.
            return chineseString == "客付" ? ParcelPaymentType.CustomerPay.ToString() : ParcelPaymentType.ReceivePay.ToString(); 
        }

        #endregion

        #region 生成查询条件

        /// <summary>
        /// 添加查询条件
        /// </summary>
        /// <param name="queryInfo"></param>
        private string BindingConditionString(ParcelQueryDTO queryInfo)
        {
            // The 1=1 start lets every filter below be appended with a leading AND, whichever ones
            // are present. With no filters set, the result is just "WHERE 1=1 ".
            StringBuilder strWhereClause = new StringBuilder("WHERE 1=1 ");

            if (!string.IsNullOrEmpty(queryInfo.DeliveryCompanyId))
            {
                // DeliveryCompanyId is compared as quoted text here, while InsertParcel parses it
                // as an int.
                strWhereClause.AppendFormat(" AND p.DeliveryCompanyID = '{0}'", EscapeSqlValue(queryInfo.DeliveryCompanyId));
            }
            if (!string.IsNullOrEmpty(queryInfo.HouseId))
            {
                strWhereClause.AppendFormat(" AND p.HouseCode = '{0}'", EscapeSqlValue(queryInfo.HouseId));
            }
            if (!string.IsNullOrEmpty(queryInfo.PaymentTypeId))
            {
                strWhereClause.AppendFormat(" AND p.PaymentType = '{0}'", EscapeSqlValue(queryInfo.PaymentTypeId));
            }

            if (!string.IsNullOrEmpty(queryInfo.ParcelNo))
            {
                // Each text filter is quoted and passed through EscapeSqlValue; for example, a
                // ParcelNo of A'1 becomes p.ParcelListNo = 'A''1'.
                strWhereClause.AppendFormat(" AND p.ParcelListNo = '{0}'", EscapeSqlValue(queryInfo.ParcelNo)); 
            }

            if (!string.IsNullOrEmpty(queryInfo.StatusId))
            {
                strWhereClause.AppendFormat(" AND p.Status = '{0}'", EscapeSqlValue(queryInfo.StatusId));
            }
            if (!string.IsNullOrEmpty(queryInfo.PhoneOrMobilePhone))
            {
                // The repeated {0} tests the same value against both phone columns, so a match on
                // either one is enough.
                strWhereClause.AppendFormat(" AND (p.Phone = '{0}' OR p.MobilePhone = '{0}')", EscapeSqlValue(queryInfo.PhoneOrMobilePhone)); 
            }

            //根据选择的时间查询类型判断应该查询那个字段
            string queryFieldName = TimeRangeFieldName(queryInfo); 

            // Date limits apply only when DateTimeRangeTypeId selects a column, and
            // DateTime.MinValue marks an unset bound, so either end can be open.
            if (!string.IsNullOrEmpty(queryFieldName))
            {
                // Begin is truncated to midnight, so a begin of 15:30 still includes rows from
                // 00:00 that day. The value is written with DateTime's default ToString for the
                // current culture.
                if (queryInfo.DateTimeBegin != DateTime.MinValue)
                { strWhereClause.AppendFormat(" AND p.{0} >= '{1}'", queryFieldName, queryInfo.DateTimeBegin.Date); }
                // End is moved to the last second of its day: Date plus one day minus one second
                // gives 23:59:59, so the chosen end day is included in full.
                if (queryInfo.DateTimeEnd != DateTime.MinValue)
                { strWhereClause.AppendFormat(" AND p.{0} <= '{1}'", queryFieldName, queryInfo.DateTimeEnd.Date.AddDays(1).AddSeconds(-1)); }
            }

            if (!string.IsNullOrEmpty(queryInfo.ReturnBatchId))
            {
                // This filter uses the alias rbd rather than p, so it only works with a data-layer
                // query that defines that alias.
                strWhereClause.AppendFormat(" AND rbd.BatchNo='{0}'", EscapeSqlValue(queryInfo.ReturnBatchId));
            }

            if (!string.IsNullOrEmpty(queryInfo.ClothesCode))
            {
                strWhereClause.AppendFormat(" AND productCode='{0}'", EscapeSqlValue(queryInfo.ClothesCode));
            }

            if (!string.IsNullOrEmpty(queryInfo.ClothesName))
            {
                // Only quotes are escaped, so % or _ typed into ClothesName keep their LIKE
                // wildcard meaning inside the '%...%' substring match.
                strWhereClause.AppendFormat(" AND productName like '%{0}%'", EscapeSqlValue(queryInfo.ClothesName));
            }

            // When ReturnBatchId is set, the returned text ends with an ORDER BY clause, so a
            // caller must not append further conditions after it.
            if (!string.IsNullOrEmpty(queryInfo.ReturnBatchId))
            {
                strWhereClause.Append(" order by p.MakeBillTime desc");
            }
            return strWhereClause.ToString();
        }

        /// <summary>
        /// 转义查询条件中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubling each single quote keeps the value inside its quoted literal. Null is
            // returned unchanged, though every caller here passes only non-empty strings.
            return value == null ? value : value.Replace("'", "''");
        }


        /// <summary>
        /// 根据选择的查询时间类型得到查询的字段
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <returns></returns>
        private string TimeRangeFieldName(ParcelQueryDTO queryInfo)
        {
            //"0":"配送时间"；"1":"制单时间"；"2":"入库时间"            
            string rangeFieldName = null;
            // Any id other than "0", "1" or "2", null included, leaves null, which switches off
            // the date filters in BindingConditionString.
            switch (queryInfo.DateTimeRangeTypeId)
            {
                case "0":
                    rangeFieldName = "DeliveryTime";
                    break;
                case "1":
                    rangeFieldName = "MakeBillTime";
                    break;
                case "2":
                    rangeFieldName = "InStoreTime";
                    break; 
            }
            return rangeFieldName;
        }
        #endregion

        #region 获取包裹单详细信息
        /// <summary>
        /// 获取包裹单详细信息
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private ParcelDTO GetParcelInfoByDataRow(DataRow dr)
        {
            ParcelDTO parcelInfo = new ParcelDTO();
            // Every column named in this method must exist in the row, otherwise the DataRow
            // indexer throws ArgumentException.
            parcelInfo.ParcelNo = dr["ParcelListNo"].ToString();
            parcelInfo.HouseId = dr["HouseCode"].ToString();
            parcelInfo.DeliveryCompanyId = dr["DeliveryCompanyID"].ToString();
            parcelInfo.DeliveryCompanyName = dr["DeliveryCompanyName"].ToString();
            // This unboxing cast needs the stored value's type to match the enum's underlying type
            // exactly, and DBNull throws. The result is the enum name, which
            // ConvertPaymentTypeToEnum can parse back.
            parcelInfo.PaymentType = ((ParcelPaymentType)dr["PaymentType"]).ToString();
            // DBNull's text is empty, so the string test is what skips null dates and leaves the
            // DTO property at its default.
            if (dr["DeliveryTime"] != null && !string.IsNullOrEmpty(dr["DeliveryTime"].ToString()))
                parcelInfo.DeliveryTime = (DateTime)dr["DeliveryTime"];

            parcelInfo.ByPeople = dr["ByPeople"].ToString();
            parcelInfo.Phone = dr["Phone"].ToString();
            parcelInfo.MobilePhone = dr["MobilePhone"].ToString();
            parcelInfo.Remark = dr["Remark"].ToString();
            parcelInfo.StatusId = dr["StatusId"].ToString();
            parcelInfo.StatusName = dr["StatusName"].ToString();
            parcelInfo.MakeBillBy = dr["MakeBillBy"].ToString();
            if (dr["MakeBillTime"] != null && !string.IsNullOrEmpty(dr["MakeBillTime"].ToString()))
                parcelInfo.MakeBillTime = (DateTime)dr["MakeBillTime"];
            parcelInfo.InStoreBy = dr["InStoreBy"].ToString();
            if (dr["InStoreTime"] != null && !string.IsNullOrEmpty(dr["InStoreTime"].ToString()))
                parcelInfo.InStoreTime = (DateTime)dr["InStoreTime"];
            // TransferFee is set only for positive values; zero, negative and null all leave the
            // DTO default.
            if (dr["TransferFee"] != null && !DBNull.Value.Equals(dr["TransferFee"]) && !string.IsNullOrEmpty(dr["TransferFee"].ToString()) && Convert.ToDecimal(dr["TransferFee"].ToString()) > 0)
                parcelInfo.TransferFee = Convert.ToDecimal(dr["TransferFee"].ToString());

            // Convert.ToBoolean turns a bit or numeric column into true for any nonzero value;
            // DBNull leaves the default.
            if (dr["IsUnClear"] != null && !DBNull.Value.Equals(dr["IsUnClear"]))
                parcelInfo.IsUnClear = Convert.ToBoolean(dr["IsUnClear"]);

            if (dr["IsRefund"] != null && !DBNull.Value.Equals(dr["IsRefund"]))
                parcelInfo.IsRefund = Convert.ToBoolean(dr["IsRefund"]);

            parcelInfo.RefundOrderId = dr["RefundOrderId"].ToString();
            parcelInfo.ServiceRemark = dr["ServiceRemark"].ToString();
            parcelInfo.BatchNo = dr["BatchNo"].ToString(); 
            return parcelInfo;
        }
         
        #endregion

        #region 根据包裹单号加载该包裹单详细信息
        /// <summary>
        /// 根据包裹单号加载该包裹单详细信息
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private ParcelDetailDTO GetParcelDetailInfoByDataRow(DataRow dr)
        {
            // Direct casts need exactly int and decimal column types and throw on DBNull. Status 0
            // means not disposed, and any other value means disposed.
            return new ParcelDetailDTO()
            {
                Amount = (int)dr["Amount"],
                DisposedAmount = (int)dr["DisposedAmount"],
                ParcelNo = dr["ParcelListNo"].ToString(),
                ProductId = dr["ProductCode"].ToString(),
                ProductName = dr["ProductName"].ToString(),
                IsDisposed = ((int)dr["Status"]) == 0 ? false : true,
                Size = dr["Size"].ToString(),
                Unit = dr["Unit"].ToString(),
                UnitPrice = (decimal)dr["UnitPrice"]
            };
        }
        #endregion


        /// <summary>
        /// 更新退货单退款信息
        /// </summary>
        /// <param name="parcelNo">包裹单号</param>
        /// <param name="isRefund">是否退款</param>
        /// <param name="refundOrderId">关联的退款单号</param>
        public void UpdateParcelRefundInfo(string parcelNo, bool isRefund, string refundOrderId)
        {
            // Passes the refund flag and linked refund order id unchanged to the data layer.
            mParcelData.UpdateParcelRefundInfo(parcelNo, isRefund, refundOrderId); 
        }
    }
}
