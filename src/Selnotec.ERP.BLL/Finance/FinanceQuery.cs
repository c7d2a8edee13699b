/*
 * Builds finance query parameters and lookup tables on top of one DAL QueryComm, which every
 * loader here uses. The constructor copies the caller's login name, code, IP and host onto that
 * QueryComm before any query runs. mLoadData turns a FinanceParameter into one list of lower-case
 * named parameters, then runs each procedure named in vProcName through QueryComm. It gathers the
 * resulting tables in one DataSet. Several lookup loaders put pseudo rows that stand for a whole
 * group ahead of the loaded rows. mProcessNoneOwnCustomer can then move matching rows of a result
 * table into a separate table.
 */
using System;
using System.Data;
using Selnotec.ERP.Model;
using System.Collections.Generic;
using System.Collections;
using Selnotec.ERP.DAL.Finance;

namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 财务查询器业务逻辑辑层
    /// </summary>
    public class FinanceQuery
    {
        /// <summary>
        /// 查询条件中的特殊字符
        /// </summary>
        private const string cSpecialChar = @"[~!@#$%&*':?/.\|}{)(=]";

        /// <summary>
        /// The constructor copies these values into qryComm as strings. Assigning these public
        /// fields later does not change what qryComm holds.
        /// </summary>
        public string _currUserName = string.Empty;
        public string _currUserCode = string.Empty;
        public string _currIP = string.Empty;
        public string _currHostName = string.Empty;

        /// <summary>
        /// Supplies prompt texts by code for the error messages thrown below.
        /// </summary>
        FinancePromptInfo fpi = new FinancePromptInfo();
        /// <summary>
        /// A single QueryComm per FinanceQuery, shared by every loader in this class. The login
        /// fields set in the constructor apply to all of them.
        /// </summary>
        QueryComm qryComm = new QueryComm();

        public FinanceQuery(string loginName, string loginCode, string loginIP, string loginHostName)
        {
            this._currUserName = loginName;
            this._currUserCode = loginCode;
            this._currIP = loginIP;
            this._currHostName = loginHostName;         
            if (qryComm == null)
                qryComm = new Selnotec.ERP.DAL.Finance.QueryComm();
            qryComm._currUserCode = loginCode;
            qryComm._currUserName = loginName;
            qryComm._currIP = loginIP;
            qryComm._currHostName = loginHostName;
        }
        /// <summary>
        /// 加载通用参数
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        private SortedList<string, object> mLoadParam(FinanceParameter fp)
        {
            // Builds the one parameter list that mLoadData passes to every procedure. Each key is
            // "@" plus an enum member name in lower case: vQueryObjectName.Begindate gives
            // "@begindate". Renaming an enum member therefore changes the parameter name sent to
            // the procedures.
            SortedList<string, object> slParam = new SortedList<string, object>();
            try
            {
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.AgeStyle).ToString().ToLower(), fp.vAgeStyle);
                // Both dates are sent as text in 24-hour yyyy-MM-dd HH:mm:ss form, not as DateTime
                // values.
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.Begindate).ToString().ToLower(), fp.vBeginDate.ToString("yyyy-MM-dd HH:mm:ss"));
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.EndDate).ToString().ToLower(), fp.vEndDate.ToString("yyyy-MM-dd HH:mm:ss"));
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.HouseCode).ToString().ToLower(), fp.vHouseCode);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.NType).ToString().ToLower(), fp.vNType);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.ProductCode).ToString().ToLower(), fp.vProductCode);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.SupplierID).ToString().ToLower(), fp.vSupplierId);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.SettlementTypeId).ToString().ToLower(), fp.vSettlementTypeId);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.EndPurchaseDate).ToString().ToLower(), fp.vObligate_01);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.Condition).ToString().ToLower(), fp.vObligate_01);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.DeptCode).ToString().ToLower(), fp.vDeptCode);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.BrandCode).ToString().ToLower(), fp.vBrandCode);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.MonthNo).ToString().ToLower(), fp.vMonthNo);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.vObligate_01).ToString().ToLower(), fp.vObligate_01);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.vObligate_02).ToString().ToLower(), fp.vObligate_02);
                slParam.Add("@" + (FinanceQuery.vQueryObjectName.vObligate_03).ToString().ToLower(), fp.vObligate_03);
            }
            catch (Exception ex)
            {                
                // Any failure while filling the list, such as a null fp, is rethrown as a plain
                // Exception. Its message joins the load-failure text and the original message.
                throw new Exception("加载参数失败\r\n" + ex.Message);                
            }
            return slParam;
        }
        /// <summary>
        /// 查询订单统计数据
        /// </summary>
        /// <param name="dtStart"></param>
        /// <param name="dtEnd"></param>
        /// <returns></returns>
        public DataSet GetOrderStatistic(DateTime dtStart, DateTime dtEnd)
        {
            // Creates a new FinanceStatistic for each call and does not use qryComm or mLoadParam.
            FinanceStatistic fStat = new FinanceStatistic();
            return fStat.GetOrderStatistic(dtStart, dtEnd);
        }
        /// <summary>
        /// 加载DataSet
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="dsResult"></param>
        public void mLoadData(ref FinanceParameter fp, out DataSet dsResult)
        {
            // Runs every procedure listed in fp.vProcName with the same parameter list from
            // mLoadParam. Tables are added to dsResult in the order of vProcName.Keys. Any failure
            // sets dsResult to null and rethrows the exception.
            try
            {
                //加载一般参数
                SortedList<string, object> slParam = mLoadParam(fp);
                dsResult = new DataSet();
                DataTable dt = new DataTable();
                //加载存储过程参数
                for (int i = 0; i < fp.vProcName.Keys.Count; i++)
                {
                    // For each entry, the trimmed value goes to QueryComm as the second argument.
                    // The trimmed key travels together with the parameter list in the object
                    // array.
                    qryComm.mLoadData(string.Empty, fp.vProcName[fp.vProcName.Keys[i]].Trim(), out dt, new object[]{fp.vProcName.Keys[i].Trim(), slParam}, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                    // A null table from any procedure stops the whole load with prompt E_020.
                    if (dt == null)
                    {
                        dsResult = null;
                        throw new Exception(fpi.mGetInfoContent(Selnotec.ERP.BLL.Finance.FinancePromptInfo.xPromptCode.E_020));
                    }
                    // DataSet.Tables.Add throws when a table with the same non-empty name is
                    // already in the set, or when the table belongs to another DataSet. Each
                    // procedure must therefore return a table of its own with a distinct name.
                    dsResult.Tables.Add(dt);
                }
                // RejectChanges returns every table to its last accepted state. Rows still marked
                // Added would be removed, so rows in the loaded tables must already be accepted.
                dsResult.RejectChanges();
            }
            catch (Exception ex)
            {
                dsResult = null;
                throw ex;
            }
            finally
            {
                System.GC.Collect();
            }
        }
        /// <summary>
        /// HCFC对账处理,此处的金额是实际已经实现的收入
        /// </summary>
        /// <param name="ds"></param>
        private void HCFCCal(ref DataSet ds)
        {
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["单据编码"].ToString().IndexOf("HCFC") >= 0)
                {
                    ds.Tables[0].Rows[i]["含税金额"] = Convert.ToDecimal(ds.Tables[0].Rows[i]["含税金额"]) * -1;
                    ds.Tables[0].Rows[i]["不含税金额"] = Convert.ToDecimal(ds.Tables[0].Rows[i]["不含税金额"]) * -1;
                    ds.Tables[0].Rows[i]["税金"] = Convert.ToDecimal(ds.Tables[0].Rows[i]["税金"]) * -1;
                }
            }
        }
        /// <summary>
        /// 加载仓库信息
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mHouseInfo(FinanceParameter fp)
        {
            // Loads the warehouse list and places three pseudo rows at the top: "%%" (所有库房) at
            // index 0, "%01" at 1 and "%02" at 2. The loaded table must have 仓库编码 and 仓库名称
            // columns, or setting the cells throws.
            DataTable dt = new DataTable();
            try
            {
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.仓库信息 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                //添加几个系统常量记录
                DataRow dr = dt.NewRow();
                dr["仓库编码"] = "%%";
                dr["仓库名称"] = "所有库房";
                dt.Rows.InsertAt(dr, 0);
                DataRow dr2 = dt.NewRow();
                dr2["仓库编码"] = "%01";
                dr2["仓库名称"] = "所有零库";
                dt.Rows.InsertAt(dr2, 1);
                DataRow dr3 = dt.NewRow();
                dr3["仓库编码"] = "%02";
                dr3["仓库名称"] = "所有低耗品库";
                dt.Rows.InsertAt(dr3, 2);
                // AcceptChanges marks the inserted rows as unchanged. Later RejectChanges or
                // GetChanges calls then treat them like loaded rows.
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 加载仓库信息
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mHouseInfo2(FinanceParameter fp)
        {
            // Runs the same query as mHouseInfo but returns the table without the pseudo rows.
            DataTable dt = new DataTable();
            try
            {
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.仓库信息 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 加载供应商信息
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mSupplier(ref FinanceParameter fp)
        {
            DataTable dt = new DataTable();
            try
            {
                //加载供应商信息
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.供应商 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                //允许插入所有供应商吗？
                if (fp.vObligate_03 != null &&
                    fp.vObligate_03.ToString().ToLower().Trim() != "true")
                {
                    return dt;
                }
                // This point is reached when vObligate_03 is null or its trimmed text is "true" in
                // any letter case. Null or " True " adds the "%%" all-suppliers row. "false" or
                // "1" returns the plain list instead.
                DataRow dr = dt.NewRow();
                dr["供应商名称"] = "所有供应商";
                dr["供应商编号"] = "%%";
                dt.Rows.InsertAt(dr, 0);
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 加载供应商信息增加联营商合作
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mSupplier1(ref FinanceParameter fp)
        {
            DataTable dt = new DataTable();
            try
            {
                //加载供应商信息
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.供应商 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                //允许插入所有供应商吗？
                if (fp.vObligate_03 != null &&
                    fp.vObligate_03.ToString().ToLower().Trim() != "true")
                {
                    return dt;
                }
                // Uses the same gate as mSupplier. When it passes, rows coded "#1", "#2" and "#3"
                // go in at indexes 0, 1 and 2, ahead of the loaded suppliers.
                DataRow dr = dt.NewRow();
                dr["供应商名称"] = "所有代销商";
                dr["供应商编号"] = "#1";
                dt.Rows.InsertAt(dr, 0);
                //联营商合作
                DataRow dr1 = dt.NewRow();
                dr1["供应商名称"] = "所有联营商";
                dr1["供应商编号"] = "#2";
                dt.Rows.InsertAt(dr1, 1);                
                DataRow dr2 = dt.NewRow();
                dr2["供应商名称"] = "联营供应商";
                dr2["供应商编号"] = "#3";
                dt.Rows.InsertAt(dr2, 2);
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 加载部门信息
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mDept(ref FinanceParameter fp)
        {
            // This table uses lower-case deptname and deptno columns. The "%%" all-departments row
            // is inserted at index 0 with no gate.
            DataTable dt = new DataTable();
            try
            {
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.内部部门 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                //添加系统常量
                DataRow dr = dt.NewRow();
                dr["deptname"] = "所有部门";
                dr["deptno"] = "%%";
                dt.Rows.InsertAt(dr, 0);
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 加载经营品牌信息
        /// </summary>
        /// <param name="fp"></param>
        /// <returns></returns>
        public DataTable mBusinessBrand(FinanceParameter fp)
        {
            // The all-brands row uses code "0", not "%%", and goes in at index 0 with no gate.
            DataTable dt = new DataTable();
            try
            {
                qryComm.mLoadData(string.Empty, fp.vTableName, out dt, new object[] { FinanceQuery.vQueryObjectName.经营品牌 }, fp.vPrimaryKey, fp.vSavePath, fp.vOutputXml);
                DataRow dr = dt.NewRow();
                dr["品牌名称"] = "所有品牌";
                dr["品牌编码"] = "0";
                dt.Rows.InsertAt(dr, 0);
                dt.AcceptChanges();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// 将供应商信息分离出来
        /// </summary>
        /// <param name="orgDS"></param>
        /// <param name="titleName"></param>
        /// <param name="colName"></param>
        /// <param name="appendTitle"></param>
        /// <param name="separateCondition"></param>
        public void mProcessNoneOwnCustomer(ref DataSet orgDS, string titleName, string colName, string appendTitle, string separateCondition)
        {
            // Moves the rows of table titleName whose trimmed colName value is in
            // separateCondition into a new table. For titleName "T" and appendTitle "X", the new
            // table is named "T（X）". separateCondition is the inside of a DataView IN list, such
            // as 'A','B'. Nothing changes when the column is missing or the condition is empty.
            // Table titleName must exist, or the first line throws a null reference.
            if (!orgDS.Tables[titleName].Columns.Contains(colName))
                return;
            if (string.IsNullOrEmpty(separateCondition))
                return;
            DataTable dt = new DataTable();
            try
            {
                orgDS.Tables[titleName].DefaultView.RowFilter = "trim(isnull(" + colName + ",''))  in (" + separateCondition + ")";
                dt = orgDS.Tables[titleName].DefaultView.ToTable();
                dt.TableName = titleName + "（" + appendTitle + "）";
                // Deleting a row removes it from the filtered view, so the view shrinks by one
                // each time. i-- keeps i at 0, and index 0 is deleted until the view is empty.
                for (int i = 0; i < orgDS.Tables[titleName].DefaultView.Count; i++)
                {
                    orgDS.Tables[titleName].DefaultView[0].Delete();
                    i--;
                }
                if (dt != null &&
                    dt.Rows.Count > 0)
                {
                    // A copy is added because dt is disposed in the finally block. No table is
                    // added when nothing matched. Tables.Add throws if orgDS already holds a table
                    // with the new name.
                    orgDS.Tables.Add(dt.Copy());
                }
            }
            finally
            {
                // This runs even when the filter text is invalid. It clears the filter, and
                // AcceptChanges makes the deletions final. It also accepts any other pending
                // changes on that table.
                orgDS.Tables[titleName].DefaultView.RowFilter = "";
                orgDS.Tables[titleName].AcceptChanges();
                dt.Dispose();
            }
        }
        /// <summary>
        /// Members 0 to 4 are passed to qryComm to choose which lookup it loads. The rest only give
        /// parameter names, through their lower-case ToString text in mLoadParam, so their spelling
        /// matters.
        /// </summary>
        public enum vQueryObjectName
        {
            仓库信息 = 0,
            产品品类 = 1,
            供应商 = 2,
            内部部门 = 3,
            经营品牌 = 4,
            AgeStyle = 5,
            Begindate = 6,
            EndDate = 7,
            HouseCode = 8,
            NType = 9,
            ProductCode = 10,
            SupplierID = 11,
            SettlementTypeId = 12,
            EndPurchaseDate = 13,
            Condition = 14,
            DeptCode = 15,
            BrandCode = 16,
            MonthNo = 17,
            vObligate_01 = 18,
            vObligate_02 = 19,
            vObligate_03 = 20,
        }
    }
}
