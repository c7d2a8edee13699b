/*
 * Adds and reads the lines of a bad-goods voucher stored in BadDetail. Both add paths go through
 * AddLine, which calls the database function BadDetail_Add and returns its integer. Add turns a
 * negative result into an exception, while AddByUnit hands the number back to its caller. The
 * readers return one voucher's lines ordered by product code, by storage position in the voucher's
 * house, or by row ID.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 报残单明细: 添加时按报残类型移动库存
    /// </summary>
    public class BadDetail
    {
        public void Add(string badID, string productCode, string productName, string unit, int amount, string size, string badTypeName)
        {
            // Any negative result throws, so a caller of Add never sees the number itself; zero
            // and positive results pass silently.
            if (AddLine(badID, productCode, productName, unit, amount, size, badTypeName) < 0)
            {
                throw new Exception("库存不足");
            }
        }

        /// <summary>
        /// 名称、单位、尺码取自库存; 库存不足返回 -1
        /// </summary>
        public int AddByUnit(string badID, string productCode, int amount, string badTypeName)
        {
            return AddLine(badID, productCode, null, null, amount, null, badTypeName);
        }

        public DataSet GetDetailOrderByProductCode(string badID)
        {
            return SqlHelper.ExecuteDataSet("select * from BadDetail where BadID = @BadID order by ProductCode, ID", SqlHelper.Param("@BadID", badID));
        }

        public DataSet GetDetailOrderByQualityPos(string badID)
        {
            // The left join keeps lines whose product has no Storage row in the voucher's house;
            // for those lines QualityPos and BrokenPos come back null.
            return SqlHelper.ExecuteDataSet("select d.*, s.QualityPos, s.BrokenPos from BadDetail d join Bad b on b.BadID = d.BadID left join Storage s on s.HouseCode = b.HouseCode and s.ProductCode = d.ProductCode " +
                "where d.BadID = @BadID order by s.QualityPos, d.ProductCode", SqlHelper.Param("@BadID", badID));
        }

        public DataSet GetDetailbyBadID(string badID)
        {
            return SqlHelper.ExecuteDataSet("select * from BadDetail where BadID = @BadID order by ID", SqlHelper.Param("@BadID", badID));
        }

        private static int AddLine(string badID, string productCode, string productName, string unit, int amount, string size, string badTypeName)
        {
            // The ::varchar casts give the three text arguments a fixed type even when AddByUnit
            // sends them as null.
            return Convert.ToInt32(SqlHelper.ExecuteScalar("select BadDetail_Add(@BadID, @ProductCode, @ProductName::varchar, @Unit::varchar, @Amount, @Size::varchar, @BadTypeName)",
                SqlHelper.Param("@BadID", badID), SqlHelper.Param("@ProductCode", productCode), SqlHelper.Param("@ProductName", productName), SqlHelper.Param("@Unit", unit),
                SqlHelper.Param("@Amount", amount), SqlHelper.Param("@Size", size), SqlHelper.Param("@BadTypeName", badTypeName)));
        }
    }
}
