/*
 * Maps each xPromptCode to a fixed message text about finance statistics, exports, queries and
 * data checks. The P_ codes are notices and yes/no questions, and the E_ codes are error texts.
 * The constructor fills a per-instance dictionary through mLoadPromptInfo, and mGetInfoContent
 * looks up the text for a code, returning a fixed fallback string when none is found.
 */
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Finance
{
    /// <summary>
    /// 提示信息管理类
    /// </summary>
    public class FinancePromptInfo
    {

        /// <summary>
        /// 提示代码
        /// </summary>
        public enum xPromptCode
        {
            #region 提示信息
            P_001 = 0,
            P_002 = 1,
            P_003 = 2,
            P_004 = 3,
            P_005 = 4,
            P_006 = 5,
            P_007 = 6,
            P_008 = 7,
            P_009 = 8,
            P_010 = 9,
            P_011 = 10,
            P_012 = 11,
            P_013 = 12,
            P_014 = 13,
            P_015 = 14,
            P_016 = 15,
            #endregion

            #region 错误信息
            /// <summary>
            /// The error codes continue from 16, after the sixteen prompt codes, so the two groups
            /// share one integer range without overlapping. A new code needs a value that is not
            /// already in use.
            /// </summary>
            E_001 = 16,
            E_002 = 17,
            E_003 = 18,
            E_004 = 19,
            E_005 = 20,
            E_006 = 21,
            E_007 = 22,
            E_008 = 23,
            E_009 = 24,
            E_010 = 25,
            E_011 = 26,
            E_012 = 27,
            E_013 = 28,
            E_014 = 29,
            E_015 = 30,
            E_016 = 31,
            E_017 = 32,
            E_018 = 33,
            E_019 = 34,
            E_020 = 35,
            #endregion
        }

        #region 字段定义
        /// <summary>
        /// Each instance has its own dictionary. Only mLoadPromptInfo writes to it.
        /// </summary>
        private Dictionary<xPromptCode, string> xInfo = new Dictionary<xPromptCode, string>();
        #endregion

        #region 构造初始化
        /// <summary>
        /// 构造初始化
        /// </summary>
        public FinancePromptInfo()
        {
            if (xInfo != null && xInfo.Count > 1)
                return;
            // Loads every text during construction, so a new instance can answer lookups right
            // away.
            this.mLoadPromptInfo();
        }
        #endregion

        #region 方法定义(公有)
        public string mGetInfoContent(xPromptCode code)
        {
            // Two cases return the same fallback "错误": a code that was never added, and a code
            // whose text is null or empty. A caller cannot tell these cases apart from each other.
            if (!xInfo.ContainsKey(code))
                return "错误";
            string info = string.Empty;
            xInfo.TryGetValue(code, out info);
            if (string.IsNullOrEmpty(info))
                return "错误";
            return info;
        }
        #endregion

        private void mLoadPromptInfo()
        {
            // Clears first because Dictionary.Add throws ArgumentException when a key already
            // exists. Without this, a second load on the same instance would fail on its first
            // entry.
            xInfo.Clear();
            //提示信息
            xInfo.Add(xPromptCode.P_001, "如有无法分摊产品或者无采购入库记录的产品，统计结果会以选项卡的形式分别列出。");
            xInfo.Add(xPromptCode.P_002, "销售表统计结果包括（按支付方式统计、按产品分类统计）两部分，分别已网格形式展示。");
            xInfo.Add(xPromptCode.P_003, "退货表统计结果包括（按支付方式统计、按产品分类统计）两部分，\r\n分别按照不同的支付方式及产品分类两个纬度显示结果。");
            xInfo.Add(xPromptCode.P_004, "配送公司结算统计包括（销售出库、销售回退）两部分，分别按照不同的配送公司以出入两条线显示结果。");
            xInfo.Add(xPromptCode.P_005, "退款方式统计包括（销售出库、退货换货入库）两部分，分别按照不同的支付方式及退款方式显示结果。");
            xInfo.Add(xPromptCode.P_006, "根据期末结存实点数，按照倒分原则进行进行相关数量及日期的分摊，可服务于库龄统计。");
            xInfo.Add(xPromptCode.P_007, "服务于换货入库未更改销售订单流程之前的 ，\r\n换入与前一次发出无对应关系，需要机器匹配的数据。");
            // This text and P_009 are worded as yes/no questions. Here and in P_003 and P_007,
            // "\r\n" puts a line break inside the message.
            xInfo.Add(xPromptCode.P_008, "查询时间超过30天，查询数据量过大，需要长时查询占用较多系统资源，建议缩短查询期间段。\r\n是否继续？");
            xInfo.Add(xPromptCode.P_009, "统计会有新的选项卡产生，是否清除现有所有选项卡？");
            xInfo.Add(xPromptCode.P_010, "导出成功！");
            xInfo.Add(xPromptCode.P_011, "导出失败！");
            xInfo.Add(xPromptCode.P_012, "尚无期末数据产生，终止操作！");
            xInfo.Add(xPromptCode.P_013, "分摊存在无法匹配对应关系的数据！");
            xInfo.Add(xPromptCode.P_014, "数据出现丢失现象！请及时反馈技术部。");

            //错误信息
            xInfo.Add(xPromptCode.E_001, "获取仓库信息失败！");
            xInfo.Add(xPromptCode.E_002, "获取产品分类信息失败！");
            xInfo.Add(xPromptCode.E_003, "数据源为空！");
            xInfo.Add(xPromptCode.E_004, "非数字类型对象！");
            xInfo.Add(xPromptCode.E_005, "查询无任何返回结果！请检查数据结构是否有变动或检查网络服务器连接速度是否正常。");
            xInfo.Add(xPromptCode.E_006, "执行查询失败，无返回结果！");
            xInfo.Add(xPromptCode.E_007, "请正确录入要查询的商品编码，然后点击此按钮！");
            xInfo.Add(xPromptCode.E_008, "主面板为空，无法加载显示界面！");
            xInfo.Add(xPromptCode.E_009, "指定数据源未包含指定列！");
            xInfo.Add(xPromptCode.E_010, "合并数据源结构不一致，无法合并！");
            xInfo.Add(xPromptCode.E_011, "期末存货倒分统计成本失败！");
            xInfo.Add(xPromptCode.E_012, "请截屏把问题及时反馈回技术部，谢谢合作！");
            xInfo.Add(xPromptCode.E_013, "合并数据存在丢失现象，终止操作！");
            xInfo.Add(xPromptCode.E_014, "查询无任何结果，终止后续操作！");
            xInfo.Add(xPromptCode.E_015, "产品编码中不能包含如下字符！");
            xInfo.Add(xPromptCode.E_016, "当前表格中的列名与指定的列名不匹配，请重新指定！");
            xInfo.Add(xPromptCode.E_017, "数据行并非唯一，清除失败！");
            xInfo.Add(xPromptCode.E_018, "验证数据结果失败，返回结果集不合法。");
            xInfo.Add(xPromptCode.E_019, "查询传递参数类型不匹配");
            xInfo.Add(xPromptCode.E_020, "查询超时，请检查网络是否存在丢包现象，或下载速度受限！");
        }
    }
}
