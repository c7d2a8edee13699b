/*
 * Turns an eight-character product code into a 13-digit barcode string, and looks up stored
 * barcode records. Generate strips whitespace and checks the length. It then expands four
 * characters into two digits each to reach twelve digits, and appends a check digit computed from
 * those twelve. GetBarCode is a separate instance path that only delegates to the data layer.
 */
using System;
using Selnotec.ERP.Model.Product;
using Selnotec.ERP.DAL.Product;

using Selnotec.ERP.Common;
using System.Text.RegularExpressions;
using Selnotec.ERP.Common.Data;


namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 条码
    /// </summary>
    public class BarCode
    {
        #region 私有变量

        private const int ProductCodeLength = 8;


        BarCodeData barCodeData = new BarCodeData();

        #endregion

        #region 方法

        #region 成员方法

        public static string Generate(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return String.Empty;
            }

            // Removes all whitespace, inner spaces included; a whitespace-only input becomes empty
            // here and then fails the length check instead of returning empty.
            productCode = Regex.Replace(productCode, @"\s", "");

            if (productCode.Length != ProductCodeLength)
            {
                throw new Exception(string.Format("productCode must be {0} byte,the code is {1}", ProductCodeLength, productCode));
            }

            string code12 = CharacterToNumber(productCode);
            string code13 = GetVerifyCode(code12);

            return code12 + code13;
        }

        #endregion

        #region 静态方法

        /// <summary>
        /// Keeps characters 0, 2, 3 and 4 as they are and expands characters 1, 5, 6 and 7 through
        /// SingleToDouble, giving 4 + 8 = 12 characters; "1B234568" becomes "111234050608".
        /// </summary>
        private static string CharacterToNumber(string productCode)
        {
            char[] codeArray = productCode.ToCharArray();
            //第一个码是数字，不用转换，直接连接
            //连续六个连续别是前四个数转换，后两个数不需要转换，直接连接
            //在把结果连
            string code11 = SingleToDouble(codeArray[1]);
            string code23 = SingleToDouble(codeArray[5]);
            string code45 = SingleToDouble(codeArray[6]);
            string code67 = SingleToDouble(codeArray[7]);
            return string.Concat(codeArray[0], code11, codeArray[2], codeArray[3], codeArray[4], code23, code45, code67);
        }

        /// <summary>
        /// Uppercase letters map to 10 to 35 ('A' gives "10", 'Z' gives "35"); any other character
        /// is prefixed with "0", so '7' gives "07".
        /// </summary>
        private static string SingleToDouble(char singleCode)
        {
            if (singleCode >= 'A' && singleCode <= 'Z')
            {
                return (10 + (singleCode - 'A')).ToString();
            }
            return "0" + (singleCode);
        }

        /// <summary>
        /// Weights digits at odd indexes by 3 and even indexes by 1, as in EAN-13, and returns what
        /// brings the total up to a multiple of 10. For "111234050608": odd sum 26, times 3 is 78,
        /// plus even sum 5 is 83; 83 % 10 = 3, so the digit is 7.
        /// </summary>
        private static string GetVerifyCode(string code12)
        {
            char[] code12Array = code12.ToCharArray();
            //奇数*3 三的倍数相同位置相乘相加，加上偶数序列相加，乘以3得出结果
            int result1 = Convert.ToInt32(code12Array[11].ToString()) + Convert.ToInt32(code12Array[9].ToString()) +
                          Convert.ToInt32(code12Array[7].ToString()) + Convert.ToInt32(code12Array[5].ToString()) +
                          Convert.ToInt32(code12Array[3].ToString()) + Convert.ToInt32(code12Array[1].ToString());
            result1 *= 3;
            int result2 = Convert.ToInt32(code12Array[10].ToString()) + Convert.ToInt32(code12Array[8].ToString()) +
                          Convert.ToInt32(code12Array[6].ToString()) + Convert.ToInt32(code12Array[4].ToString()) +
                          Convert.ToInt32(code12Array[2].ToString()) + Convert.ToInt32(code12Array[0].ToString());
            int result3 = (result1 + result2) % 10;
            if (result3 == 0)
            {
                return "0";
            }
            else
            {
                result3 = 10 - result3;
                return result3.ToString();
            }

        }


        #endregion

        public BarcodeInfo GetBarCode(string clothesCode)
        {
            return barCodeData.GetBarcode(clothesCode);
        }


        #endregion
    }


}
