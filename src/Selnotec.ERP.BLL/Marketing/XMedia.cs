/*
 * Holds the fields of one media record as properties and forwards media queries and URL updates to
 * one DAL XMedia instance. The query and update methods take their inputs as arguments and do not
 * read the property fields.
 */
using System.Data;
using Selnotec.ERP.DAL.Marketing;

namespace Selnotec.ERP.BLL.Marketing
{
    /// <summary>
    /// 媒介业务逻辑层
    /// </summary>
    public class XMedia
    {
        private Selnotec.ERP.DAL.Marketing.XMedia mXMediaData = new Selnotec.ERP.DAL.Marketing.XMedia();

        private int mAutoID;
        /// <summary>
        /// 媒介ID
        /// </summary>
        public int AutoID
        {
            get { return mAutoID; }
            set { mAutoID = value; }
        }

        private string mMediaCode;
        /// <summary>
        /// 媒介编号
        /// </summary>
        public string MediaCode
        {
            get { return mMediaCode; }
            set { mMediaCode = value; }
        }

        private string mMediaName;
        /// <summary>
        /// 媒介名称
        /// </summary>
        public string MediaName
        {
            get { return mMediaName; }
            set { mMediaName = value; }
        }

        private string mPegCode;
        /// <summary>
        /// 媒体Peg参数
        /// </summary>
        public string PegCode
        {
            get { return mPegCode; }
            set { mPegCode = value; }
        }

        /// <summary>
        /// False until a caller sets it.
        /// </summary>
        private bool mIsExpire = false;
        /// <summary>
        /// 是否过期
        /// </summary>
        public bool IsExpire
        {
            get { return mIsExpire; }
            set { mIsExpire = value; }
        }

        private string mSource;
        /// <summary>
        /// 来源
        /// </summary>
        public string Source
        {
            get { return mSource; }
        }

        /// <summary>
        /// Static readonly, so every instance shares these values and they cannot be reassigned
        /// after type initialization.
        /// </summary>
        public static readonly int TaoBaoB2C = 86;//淘宝B2C媒介的ID
        public static readonly int TaoBaoPersonal = 89;//淘宝集市店媒介ID

        /// <summary>
        /// 查询非过期媒介
        /// </summary>
        /// <returns></returns>
        public DataSet SelectUnExpire()
        {
            return mXMediaData.SelectUnExpire();
        }

        /// <summary>
        /// 得到全部媒介
        /// </summary>
        /// <returns></returns>
        public DataTable GetAll()
        {
            // Only the first table of the DAL result is returned. A DataSet with no tables makes
            // this throw.
            return mXMediaData.GetAll().Tables[0];
        }
        public void UpdateXMediaURL()
        {
            mXMediaData.UpdateXMediaURL();
        }
        /// <summary>
        /// The ID stays text and is passed on without parsing. The parameterless overload below
        /// calls the DAL's parameterless variant.
        /// </summary>
        public DataSet GetXMediaURL(string AutoID)
        {
            return mXMediaData.GetXMediaURL(AutoID);
        }
        public DataSet GetXMediaURL()
        {
            return mXMediaData.GetXMediaURL();
        }
        /// <summary>
        /// All four values go to the DAL as given. None of the properties above are used.
        /// </summary>
        public void UpdateURL(string AutoID, string URL, string Name, string Title)
        {
            mXMediaData.UpdateURL(AutoID, URL, Name, Title);
        }
    }
}
