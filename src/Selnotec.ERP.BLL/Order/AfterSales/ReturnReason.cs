/*
 * Handles return and reject reasons for after-sales orders. An instance carries one reason's id,
 * text and ReasonType. The other methods read and maintain product types, reason categories under
 * a product type, and detailed reasons under a category, all through a data-layer object. That
 * data object is static, so every ReturnReason instance shares it. A ReasonType reaches the data
 * layer as its integer text: 0 for returns, 1 for reject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Order.AfterSales
{
    public class ReturnReason
    {
        #region 数据字段

        /// <summary>
        /// Static, so it is created once and shared by all ReturnReason instances and threads.
        /// </summary>
        private static Selnotec.ERP.DAL.Order.AfterSales.ReturnReason mReturnReasonData = new Selnotec.ERP.DAL.Order.AfterSales.ReturnReason();
 
        private string mReasonID;
        private string mTypeID;
        private ReasonType mType;
        private string mReason;

        /// <summary>
        /// No explicit values are given, so returns is 0 and reject is 1; ListByTypeID and
        /// ListByTypeId send these numbers as text.
        /// </summary>
        public enum ReasonType
        {
            returns,
            reject
        } 

        public string ReasonID
        {
            get { return mReasonID; }
            set { mReasonID = value; }
        }

        public ReasonType Type
        {
            get { return mType; }
            set
            {
                mType = value;
                // Setting Type also stores its number as text in mTypeID, for example "1" for
                // reject. The three-argument constructor writes mType directly and leaves mTypeID
                // unset.
                mTypeID = ((int)mType).ToString();
            }
        }

        public string Reason
        {
            get { return mReason; }
            set { mReason = value; }
        }

        #endregion
        public ReturnReason()
        {

        }

        public ReturnReason(string reasonID, string reasonText, ReasonType reasonType)
        {
            mReasonID = reasonID;
            mReason = reasonText;
            mType = reasonType;
        }

        public DataTable ListByTypeID(ReasonType type)
        {
            // Same query as ListByTypeId, but returns the raw first table instead of a dictionary.
            return mReturnReasonData.ListByTypeID(((int)type).ToString()).Tables[0];
        }

        /// <summary>
        /// 根据原因大类ID读取原因小类
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Dictionary<string, string> ListByTypeId(ReasonType type)
        {
            Dictionary<string, string> lst = new Dictionary<string, string>();
            // Maps ReasonID to Reason text. Dictionary.Add throws ArgumentException if two rows
            // share a ReasonID.
            foreach (DataRow dr in mReturnReasonData.ListByTypeID(((int)type).ToString()).Tables[0].Rows)
            {
                lst.Add(dr["ReasonID"].ToString(), dr["Reason"].ToString());
            }
            return lst; 
        }



        public DataTable GetAllProductTypes()
        {
            return mReturnReasonData.GetAllProductTypes();
        }

        public DataTable GetAllReturnReasonTypes()
        {
            return mReturnReasonData.GetAllReasonTypes();
        }

        public void InsertNewProductType(string text, string oper)
        {
            // The insert, update and delete methods from here on forward their text and ids
            // unchanged and perform no checks of their own.
            mReturnReasonData.InsertNewProductType(text, oper);
        }

        public void InsertNewReasonType(string text, string productType)
        {
            mReturnReasonData.InsertNewReasonType(text, productType);
        }

        public void InsertNewReasonDetail(string text, string categoryId)
        {
            mReturnReasonData.InsertNewReasonDetail(text, categoryId);
        }

        public void InsertNewRejectReasonDetail(string text)
        {
            mReturnReasonData.InsertNewRejectReasonDetail(text);
        }

        public void UpdateProductType(string text, string oper,string codeNo)
        {
            mReturnReasonData.UpdateProductType(text, oper,codeNo);
        }

        public void UpdateReasonType(string text, string categoryId)
        {
            mReturnReasonData.UpdateReasonType(text, categoryId);
        }

        public void UpdateReasonDetail(string reasonId, string reason)
        {
            mReturnReasonData.UpdateReasonDetail(reasonId, reason);
        }

        public void DeleteProductType(string oper,string codeNo)
        {
            mReturnReasonData.DeleteProductType( oper,codeNo);
        }

        public void DeleteReasonType(string categoryId)
        {
            mReturnReasonData.DeleteReasonType(categoryId);
        }

        public void DeleteReasonDetail(string reasonId)
        {
            mReturnReasonData.DeleteReasonDetail(reasonId);
        }

        public DataTable GetReturnReasonsByProductType(string productType)
        {
            return mReturnReasonData.GetReturnReasonsByProductType(productType);
        }

        public DataTable GetDetailReasonsByReasonType(string categoryId)
        {
            return mReturnReasonData.GetDetailReasonsByReasonType(categoryId);
        }

        public DataTable GetDetailReasonByReasonId(string reasonId)
        {
            return mReturnReasonData.GetDetailReasonByReasonId(reasonId);
        }

        public bool ValidateProductTypeExists(string text)
        {
            // The Validate methods return the data layer's bool as is; they make no change
            // themselves.
            return mReturnReasonData.ValidateProductTypeExists(text);
        }

        public bool ValidateReasonCategoryExists(string productType, string text)
        {
            return mReturnReasonData.ValidateReasonCategoryExists(productType, text);
        }

        public bool ValidateReasonDetailExists(string categoryId, string text)
        {
            return mReturnReasonData.ValidateReasonDetailExists(categoryId, text);
        }
    }
}
