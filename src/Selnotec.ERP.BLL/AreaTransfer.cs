/*
 * Links a sales area to a transfer storehouse through the data layer. Callers set AreaID and
 * TransferID first and then call a method. Each method reads those fields at call time, so one
 * instance can be pointed at other IDs between calls.
 */
using System.Data;
namespace Selnotec.ERP.BLL
{
    public class AreaTransfer
    {
        private string mAreaID;       
        private string mTransferID;
        private DAL. AreaTransferData mAreaTransferData = new DAL.AreaTransferData();        
        private string mAreaName = string.Empty;
        private string mTransferWay = string.Empty;
        private decimal mTransferPrice = 0;

        public AreaTransfer()
        {
        }

        /// <summary>
        /// 区域ID
        /// </summary>
        public string AreaID
        {
            get { return mAreaID; }
            set { mAreaID = value; }
        }

        public string AreaName
        {
            get { return mAreaName; }
        }

        /// <summary>
        /// 转运仓ID
        /// </summary>
        public string TransferID
        {
            get { return mTransferID; }
            set { mTransferID = value; }
        }

        public string TransferWay
        {
            get { return mTransferWay; }
        }

        public decimal TransferPrice
        {
            get { return mTransferPrice; }
        }

        public bool Add()
        {
            // The pair of IDs is passed exactly as set: a null or empty ID is not checked here,
            // and the returned flag comes straight from the data layer.
            return mAreaTransferData.Add(mAreaID,mTransferID);
        }

        public void Delete()
        {
            mAreaTransferData.Delete( mAreaID, mTransferID);
        }

        public void DelByAreaID()
        {
            // Only AreaID is passed, so TransferID plays no part in this delete.
            mAreaTransferData.DelByAreaID(mAreaID);
        }

        public void DelByTransferID()
        {
            // Only TransferID is passed; AreaID is ignored here.
            mAreaTransferData.DelByTransferID(mTransferID);
        }

        public DataSet ListByAreaID()
        {
            return mAreaTransferData.ListByAreaID(mAreaID);
        }

        public DataSet ListByAreaIDNew()
        {
            return mAreaTransferData.ListByAreaIDNew(mAreaID);
        }
    }
}
