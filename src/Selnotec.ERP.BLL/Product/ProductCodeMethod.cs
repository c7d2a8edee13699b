/*
 * Static helpers for product codes that store one value per character position. An 8-character
 * clothes code holds one character for each ClothesParms field in order, and its first 7
 * characters form the product code, with size last. GetParmCode and GetPropParmCodeArray cut
 * single characters out of a code. GetPropParmNameArray passes the attribute characters, plus the
 * root and category characters, to CodeDict.DictProp to get names. Only IsDuanMa reaches the
 * database. A code shorter than the positions read makes Substring throw.
 */
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.DAL.Product;

namespace Selnotec.ERP.BLL.Product
{
    /// <summary>
    /// 编码相关
    /// </summary>
    public class ProductCodeMethod
    {
        /// <summary>
        /// Each value n stands for the character at index n - 1 of a clothes code, from root
        /// category at index 0 to size at index 7.
        /// </summary>
        public enum ClothesParms
        {
            rootCategory = 1,
            category = 2,
            material = 3,
            tech = 4,
            style = 5,
            spec = 6,
            color = 7,
            size = 8
        };      

        private const int PropParaNum = 6;

        public const int ClothesCodeLength = 8;
        public const int ProductCodeLength = 7;

        /// <summary>
        /// The first character of a code is its root: "1" for products and "0" for gifts.
        /// </summary>
        public const string ClothesRootCode = "1";            //产品的1是根分类
        public const string GiftRootCode = "0";               //赠品0是根分类

        public static string GetParmCode(string productCode, ClothesParms parm)
        {
            string s = productCode;
            // For example, "12345678" with color reads index 6 and gives "7". A value outside the
            // switch returns the whole code unchanged.
            switch (parm)
            {
                case ClothesParms.rootCategory:
                    s = s.Substring(0, 1);
                    break;
                case ClothesParms.category:
                    s = s.Substring(1, 1);
                    break;
                case ClothesParms.material:
                    s = s.Substring(2, 1);
                    break;
                case ClothesParms.tech:
                    s = s.Substring(3, 1);
                    break;
                case ClothesParms.style:
                    s = s.Substring(4, 1);
                    break;
                case ClothesParms.spec:
                    s = s.Substring(5, 1);
                    break;
                case ClothesParms.color:
                    s = s.Substring(6, 1);
                    break;
                case ClothesParms.size:
                    s = s.Substring(7, 1);
                    break;
            }
            return s;
        }

        /// <summary>
        /// 获取商品属性列表
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <returns></returns>
        public static string[] GetPropParmCodeArray(string productCode)
        {
            // Takes indices 2 to 6 (material, tech, style, spec, color), excludes size, and adds
            // an empty sixth entry. "12345678" gives 3, 4, 5, 6, 7 and "".
            return new string[]{productCode.Substring(2, 1),
                                productCode.Substring(3, 1),
                                productCode.Substring(4, 1),
                                productCode.Substring(5, 1),
                                productCode.Substring(6, 1),
                                ""};
        }

        /// <summary>
        /// 得到每位编码拆分后的含义字符串
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public static string[] GetPropParmNameArray(string productCode)
        {
            string[] arrClothesParms = GetPropParmCodeArray(productCode);
            // The root and category characters select the lookup context, and the five attribute
            // characters are translated into names by GetProductPropName.
            string[] strNameArray = new CodeDict.DictProp() { 
                RootCode = GetParmCode(productCode, ClothesParms.rootCategory), 
                CategoryCode = GetParmCode(productCode, ClothesParms.category)
            }.GetProductPropName(arrClothesParms);
            return strNameArray;
        }

        /// <summary>
        /// 服饰编码结对的空格字符
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public static string GetPropParaBlankCode(int no)
        {
            // Positions 3 to 8 give "0" and all others give "", so no = 2 returns "" and no = 5
            // returns "0".
            if (no < 3 || no > ClothesCodeLength)
            {
                return "";
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        ///  get product code from clothes code.(remove the last 'size' letter)
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <returns></returns>
        public static string GetProductCodeByClothesCode(string clothesCode)
        {
            // Drops the size character: "12345678" becomes "1234567". Input shorter than 7
            // characters throws.
            return clothesCode.Substring(0, ProductCodeLength);
        }

        /// <summary>
        /// 判断是否为短码
        /// </summary>
        /// <param name="productCode"> </param>
        /// <returns></returns>
        public static bool IsDuanMa(string productCode)
        {
            
            // Longer codes are cut to the 7-character product code before the lookup; shorter
            // codes are passed unchanged.
            if (productCode.Length > ProductCodeLength)
            {
                productCode = productCode.Substring(0, ProductCodeLength);
            }
            Selnotec.ERP.DAL.Product.Product productData = new Selnotec.ERP.DAL.Product.Product();
            return productData.IsDuanMa(productCode);
        }

        /// <summary>
        /// 传参为8位衣服吗 or 7位产品编码，用来修改衣服编码尺码标识
        /// </summary>
        /// <param name="clothesCode"></param>
        /// <param name="sizeNo"></param>
        /// <returns></returns>
        public static string ChangeClothesCodeSizeNo(string clothesCode, string sizeNo)
        {
            // Works for 7- and 8-character input: "12345678" with size "9" gives "12345679", and
            // "1234567" gives the same.
            return clothesCode.Substring(0, ProductCodeLength)+sizeNo;
        }
    }
}
