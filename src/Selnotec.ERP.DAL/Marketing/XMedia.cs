/*
 * Lists media and manages their links in XMediaURL, which is keyed by the same AutoID.
 * UpdateXMediaURL creates the missing links for media that are not expired, from a configured
 * prefix plus each PegCode. The link reads and UpdateURL then work on those rows.
 */
using System.Data;

namespace Selnotec.ERP.DAL.Marketing
{
    /// <summary>
    /// 媒介
    /// </summary>
    public class XMedia
    {
        /// <summary>
        /// Inner join: a media without a link row is left out of both GetXMediaURL results.
        /// </summary>
        private const string SelectURL = "select m.AutoID, m.MediaCode, m.MediaName, u.URL, u.Name, u.Title from XMedia m join XMediaURL u on u.AutoID = m.AutoID ";

        public DataSet SelectUnExpire()
        {
            // Same columns as GetAll, but expired media are left out.
            return SqlHelper.ExecuteDataSet("select AutoID, MediaCode, MediaName, PegCode, IsExpire, Source from XMedia where not IsExpire order by AutoID");
        }

        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataSet("select AutoID, MediaCode, MediaName, PegCode, IsExpire, Source from XMedia order by AutoID");
        }

        /// <summary>
        /// 给未过期且还没有链接的媒介生成链接: 配置 XMediaURL + PegCode
        /// </summary>
        public void UpdateXMediaURL()
        {
            // URL is the Config value for XMediaURL followed by PegCode; for example, prefix "p/"
            // and PegCode "A1" give "p/A1". The not exists check makes reruns add rows only for
            // media that still lack a link. Expired media get none.
            SqlHelper.ExecuteNonQuery("insert into XMediaURL(AutoID, URL, Name, Title) select m.AutoID, (select ConfigValue from Config where ConfigID = 'XMediaURL') || m.PegCode, m.MediaName, m.MediaName " +
                "from XMedia m where not m.IsExpire and not exists(select 1 from XMediaURL u where u.AutoID = m.AutoID)");
        }

        public DataSet GetXMediaURL(string AutoID)
        {
            // AutoID arrives as text and is cast to integer in SQL.
            return SqlHelper.ExecuteDataSet(SelectURL + "where m.AutoID = cast(@AutoID as integer)", SqlHelper.Param("@AutoID", AutoID));
        }

        public DataSet GetXMediaURL()
        {
            return SqlHelper.ExecuteDataSet(SelectURL + "order by m.AutoID");
        }

        public void UpdateURL(string AutoID, string URL, string Name, string Title)
        {
            // Only an existing link row is changed. A media without one gets nothing, because
            // UpdateXMediaURL is what creates the rows.
            SqlHelper.ExecuteNonQuery("update XMediaURL set URL = @URL, Name = @Name, Title = @Title where AutoID = cast(@AutoID as integer)",
                SqlHelper.Param("@AutoID", AutoID), SqlHelper.Param("@URL", URL), SqlHelper.Param("@Name", Name), SqlHelper.Param("@Title", Title));
        }
    }
}
