/*
 * Calls a method of the DAL finance query class by name at run time and returns the result as a
 * titled DataTable. The constructor stores the method name, display title, argument array and
 * wanted key column names. mCallBack picks the first public method with that name and argument
 * count, and checks argument types when there are two or more. It then invokes the method and sets
 * the table name and primary key on the returned table.
 */
using System;
using System.Data;
using System.Collections;
using Selnotec.ERP.DAL.Finance;
using System.Reflection;

namespace Selnotec.ERP.BLL.Finance
{
    public class ReflectCallDAL
    {
        /// <summary>
        /// The DAL object whose public methods are searched and invoked. Each ReflectCallDAL
        /// creates its own.
        /// </summary>
        Selnotec.ERP.DAL.Finance.FinanceQuery fq = new Selnotec.ERP.DAL.Finance.FinanceQuery();
        FinancePromptInfo fpi = new FinancePromptInfo();
        /// <summary>
        /// Passed to Invoke as is. Null means a method with no parameters.
        /// </summary>
        private object[] _parameters;
        /// <summary>
        /// Names of the columns to make the result's primary key. Names not found in the result are
        /// skipped.
        /// </summary>
        private object[] _primaryKeyCols;
        private string _showTitle = string.Empty;
        private string _methodName = string.Empty;
        public ReflectCallDAL(string methodName, string showTitle, object[] parameters, object[] primaryKeyCols)
        {
            this._showTitle = showTitle;
            this._methodName = methodName;
            this._parameters = parameters;
            this._primaryKeyCols = primaryKeyCols;
        }
        public void mCallBack(out DataTable dtResult)
        {
            try
            {                
                object result = null;
                //方法参数个数
                int parametersLength = 0;
                if (_parameters != null)
                    parametersLength = _parameters.Length;
                //方法签名字符串
                string[] pSite = new string[2] { "", "" };
                // Types are compared only for two or more arguments, and a null argument counts as
                // System.String. The arguments ("x", 5) give "_System.String_System.Int32".
                if (parametersLength > 1)
                {
                    for (int i = 0; i < _parameters.Length; i++)
                    {
                        if (_parameters[i] == null)
                            pSite[0] += "_" + typeof(string).ToString();
                        else
                            pSite[0] += "_" + _parameters[i].GetType().ToString();
                    }
                }
                //取得实例方法
                MethodInfo[] mArray = fq.GetType().GetMethods();

                // Only the first public method whose name equals the trimmed _methodName and whose
                // parameter count matches is tried. A type mismatch throws E_019 instead of moving
                // on to another overload. With zero or one argument there is no type check, and
                // Invoke itself rejects a wrong argument type.
                foreach (MethodInfo m in mArray)
                {                                       
                    //调用实例中的方法
                    if (m.Name == _methodName.Trim() && m.GetParameters().Length == parametersLength)
                    {
                        if (m.GetParameters().Length > 1)
                        {
                            for (int i = 0; i < m.GetParameters().Length; i++)
                            {
                                pSite[1] += "_" + m.GetParameters()[i].ParameterType.ToString();
                            }
                            //验证方法的参数类型和提供的参数类型是否一致，如果不一致，则不应该调用该方法
                            if (pSite[0].Trim() != pSite[1].Trim())
                                throw new Exception(fpi.mGetInfoContent(FinancePromptInfo.xPromptCode.E_019));
                        }
                        result = m.Invoke(fq, _parameters);                        
                        break;
                    }
                }
                mArray = null;
                // Null covers both cases: no matching method, or a method that returned null.
                // Neither raises an error.
                if (result == null)
                {
                    dtResult = null;
                    return;
                }
                //判定返回结果类型，异常类型，直接丢出
                if (result is Exception)
                {
                    throw (Exception)result;
                }
                //没有对应类型的返回值，丢出异常
                if (result.GetType() != typeof(DataTable))
                {
                    // The check is on the exact type, so a class derived from DataTable is also
                    // rejected. The object's ToString text becomes the message.
                    dtResult = null;
                    throw new Exception(result.ToString());
                }
                //拼接返回结果
                dtResult = (DataTable)result;
                // _showTitle must not be null, because it is trimmed here.
                dtResult.TableName = _showTitle.Trim();
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    ArrayList primary = new ArrayList();
                    //拼接主键
                    if (_primaryKeyCols != null && _primaryKeyCols.Length > 0)
                    {
                        // Each element is cast to string, so a non-string entry throws
                        // InvalidCastException.
                        foreach (string p in _primaryKeyCols)
                        {
                            if (!dtResult.Columns.Contains(p.Trim()))
                                continue;
                            primary.Add(dtResult.Columns[p.Trim()]);
                        }
                        // If none of the names exists as a column, the method returns with no key
                        // set.
                        if (!(primary.Count > 0))
                            return;
                        DataColumn[] pri = new DataColumn[primary.Count];
                        for (int i = 0; i < primary.Count; i++)
                        {
                            pri.SetValue(primary[i], i);
                        }
                        // Setting PrimaryKey adds a unique constraint, so duplicate or null values
                        // in those columns throw here.
                        dtResult.PrimaryKey = pri;
                    }
                }
            }
            catch (Exception ex)
            {                
                throw ex;
            }
            finally
            {
                System.GC.Collect();
            }
        }
    }
}
