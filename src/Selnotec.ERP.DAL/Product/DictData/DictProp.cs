/*
 * Maintains the property value dictionary, keyed by root, category, parameter number and property
 * code. Add and Edit share one parameter builder. SelectProductPropName reads the whole dictionary
 * for a category once through GetPropAllPara, then resolves each code in memory.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Product.DictData
{
    public class DictProp
    {
        /// <summary>
        /// 编码已存在时返回 false
        /// </summary>
        public bool Add(string rootCode, string categoryCode, int paraNo, string propCode, string propName)
        {
            // A duplicate key skips the insert, which returns false.
            return SqlHelper.ExecuteNonQuery("insert into DictProp(RootCode, CategoryCode, ParaNo, PropCode, PropName) values(@RootCode, @CategoryCode, @ParaNo, @PropCode, @PropName) on conflict do nothing",
                Params(rootCode, categoryCode, paraNo, propCode, propName)) > 0;
        }

        public void Edit(string rootCode, string categoryCode, int paraNo, string propCode, string propName)
        {
            // All four keys identify the row; only PropName is updated.
            SqlHelper.ExecuteNonQuery("update DictProp set PropName = @PropName where RootCode = @RootCode and CategoryCode = @CategoryCode and ParaNo = @ParaNo and PropCode = @PropCode",
                Params(rootCode, categoryCode, paraNo, propCode, propName));
        }

        public DataSet GetPropByParaNo(string rootCode, string categoryCode, int paraNo)
        {
            return SqlHelper.ExecuteDataSet("select PropCode, PropName from DictProp where RootCode = @RootCode and CategoryCode = @CategoryCode and ParaNo = @ParaNo order by PropCode",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@ParaNo", paraNo));
        }

        public DataSet GetPropAllPara(string rootCode, string categoryCode)
        {
            return SqlHelper.ExecuteDataSet("select ParaNo, PropCode, PropName from DictProp where RootCode = @RootCode and CategoryCode = @CategoryCode order by ParaNo, PropCode",
                SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode));
        }

        /// <summary>
        /// 第 i 个编码为第 i + 3 位属性, 返回对应的名称, 未定义的为空串
        /// </summary>
        public string[] SelectProductPropName(string rootCode, string categoryCode, string[] arrCode)
        {
            // The result has the same length and order as arrCode.
            string[] names = new string[arrCode.Length];
            // One query per call; every lookup below filters this in-memory table.
            DataTable dt = GetPropAllPara(rootCode, categoryCode).Tables[0];
            for (int i = 0; i < arrCode.Length; i++)
            {
                // Single quotes are doubled so a code containing one still forms a valid DataTable
                // filter literal. Example: arrCode {"01", "A"} looks up ParaNo 3 with code "01",
                // then ParaNo 4 with code "A".
                DataRow[] rows = dt.Select(string.Format("ParaNo = {0} and PropCode = '{1}'", i + 3, arrCode[i].Replace("'", "''")));
                // If several rows match, the first is used.
                names[i] = rows.Length > 0 ? rows[0]["PropName"].ToString() : string.Empty;
            }
            return names;
        }

        private static SqlParameter[] Params(string rootCode, string categoryCode, int paraNo, string propCode, string propName)
        {
            return new SqlParameter[] { SqlHelper.Param("@RootCode", rootCode), SqlHelper.Param("@CategoryCode", categoryCode), SqlHelper.Param("@ParaNo", paraNo),
                SqlHelper.Param("@PropCode", propCode), SqlHelper.Param("@PropName", propName) };
        }
    }
}
