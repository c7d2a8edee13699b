/*
 * Holds three settable values with no logic of its own: a current row stored as a double that
 * starts at -1, a row count that starts at 0, and an error message that starts empty.
 */
using System.Data.SqlClient;
using Common.Logging;

namespace Selnotec.ERP.BLL.Finance
{
    public class Algorithm_Rate
    {        
        public double currRow
        {
            set { _row = value; }
            get { return _row; }
        }
        public double currRowCount
        {
            set { _rowCount = value; }
            get { return _rowCount; }
        }
        public string errorMssg
        {
            set { _errorMssg = value; }
            get { return _errorMssg; }
        } 
        private double _row = -1;
        private double _rowCount = 0;
        private string _errorMssg = "";
    }
}
