/*
 * Business layer for purchase contracts. It checks and totals contract objects before handing them
 * to one shared static data-access object, and passes most other calls (approval, prepayments,
 * payment terms, settlement, printing, purchase plans, assurance money) straight through. Create
 * and Update check the supplier, the total and the line lists, then recompute PrePayMoney from the
 * pay lines of type 0 before writing; Update also recomputes TotalMoney and then logs. In the
 * payment flow, GatherTerm spreads an amount over unpaid terms, and Pay stores a cheque, then
 * books a negative prepayment through AddPrepay, which marks the contract Executed. Two small
 * dictionaries are built in code and cached in static fields, and StatCurrentUncompletedPayment
 * filters and reshapes a debt table in memory.
 */
namespace Selnotec.ERP.BLL.PO
{
    using System;
    using System.Data;
    using System.Collections.Generic;

    using Selnotec.ERP.DAL;
    using Selnotec.ERP.DAL.PO;
    using Selnotec.ERP.Model;
    using Selnotec.ERP.Model.PO;

    using DictInfo = Selnotec.ERP.Model.DictInfo;
    
    /// <summary>
    /// 合同
    /// </summary>
    public class Contract
    {
        public const string BlankContractCode = "0"; //空白合同编号

        #region 数据字典

        //付款方式
        private static List<DictInfo> payTypes;
        /// <summary>
        /// Together with payTypes above, this is a static cache filled on the first call to
        /// GetPayTypeDict or GetPayMode and kept for the life of the process. Every caller gets the
        /// same list instance, so anything added to it is seen by all.
        /// </summary>
        private static List<DictInfo> payModeList;

        #endregion

        /// <summary>
        /// One data-access instance is shared by every Contract object, and all persistence in this
        /// class goes through it.
        /// </summary>
        private static readonly DAL.PO.Contract dal = new Selnotec.ERP.DAL.PO.Contract();

        public bool Exists(string contractCode)
        {
            return dal.Exists(contractCode);
        }

        /// <summary>
        /// 建合同
        /// </summary>
        /// <param name="contract"></param>
        public void Create(ContractInfo contract)
        {
            // These checks run in order and stop at the first failure, so nothing is written
            // unless every one passes.
            if (contract == null)
                throw new ArgumentNullException("contract");

            // A supplier id of 0 counts as having no supplier.
            if (contract.SupplierID == 0)
                throw new Exception("供应商不能为空");

            // Create keeps the TotalMoney the caller supplied; only Update recomputes it from the
            // purchase lines.
            if (contract.TotalMoney < 0)
                throw new Exception("总金额不能为负数");

            // At least one purchase line is required, whatever the balance mode.
            if (contract.PurchaseProject == null || contract.PurchaseProject.Count == 0)
                throw new Exception("合同采购计划不能为空");

            // A pay plan is required only when the contract settles by pay lines; other balance
            // modes may have none.
            if (contract.BalanceModeEnum == ContractBalanceMode.BalanceByPayLine && (contract.PayProject == null || contract.PayProject.Count == 0))
                throw new Exception("合同付款计划不能为空");

            // This runs before dal.Create so the stored PrePayMoney matches the pay lines rather
            // than any value the caller set.
            SumPrepayMoney(contract);

            //主体写入数据库并写log
            dal.Create(contract);
        }

        /// <summary>
        /// Resets PrePayMoney and then sums ShouldPayMoney over pay lines whose PayTypeId is 0, the
        /// prepayment id in GetPayTypeDict. Because of the reset, calling it again gives the same
        /// figure. Example: lines (1000, type 0), (500, type 1) and (200, type 0) give 1200. A null
        /// or empty PayProject gives 0.
        /// </summary>
        private void SumPrepayMoney(ContractInfo contract)
        {
            contract.PrePayMoney = 0;
            if (contract.PayProject != null && contract.PayProject.Count > 0)
            {
                foreach (ContractPayProjectInfo p in contract.PayProject)
                {
                    if (p.PayTypeId == 0)
                    {
                        contract.PrePayMoney += p.ShouldPayMoney;
                    }
                }
            }
        }

        private void SumContractTotalMoney(ContractInfo contract)
        {
            contract.TotalMoney = 0;
            if (contract.PurchaseProject != null && contract.PurchaseProject.Count > 0)
            {
                foreach (ContractPurchaseProjectInfo p in contract.PurchaseProject)
                {
                    contract.TotalMoney += p.UnitPrice * p.Amount;
                }
            }
        }

        /// <summary>
        /// 修改合同
        /// </summary>
        /// <param name="contract"></param>
        public void Update(ContractInfo contract, string oper, string desp)
        {
            // Update also needs the contract code, because the stored row and the log entry are
            // keyed by it. A missing code raises the same ArgumentNullException as a null
            // contract.
            if (contract == null || string.IsNullOrEmpty(contract.Code))
                throw new ArgumentNullException("contract");

            if (contract.SupplierID == 0)
                throw new Exception("供应商不能为空");

            // This check tests the incoming TotalMoney; the value actually saved is recomputed a
            // few steps further down.
            if (contract.TotalMoney < 0)
                throw new Exception("总金额不能为负");

            if (contract.PurchaseProject == null || contract.PurchaseProject.Count == 0)
                throw new Exception("合同采购计划不能为空");

            if (contract.BalanceModeEnum == ContractBalanceMode.BalanceByPayLine && (contract.PayProject == null || contract.PayProject.Count == 0))
                throw new Exception("合同付款计划不能为空");

            SumPrepayMoney(contract);

            // The total is recomputed after the checks, so the stored TotalMoney always follows
            // the purchase lines.
            SumContractTotalMoney(contract);

            dal.Update(contract);

            // The log entry is written only after dal.Update returns; if the update throws,
            // nothing is logged.
            WriteLog(contract.Code, oper, desp);
        }

        /// <summary>
        /// 审批
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        public void Ratify(string id, EnumRatifyFlag flag, string ratifier)
        {
            // The flag reaches the data layer as the int from GetHashCode. For an enum whose
            // underlying type is int, that int equals the member's numeric value.
            dal.Ratify(id, flag.GetHashCode(), ratifier);
        }

        /// <summary>
        /// Sets the execute status directly. AddPrepay calls this to move a contract to Executed.
        /// </summary>
        public void TransferExecuteStatus(string contractCode, ContractExecuteStatus status)
        {
            dal.TransferExecuteStatus(contractCode, status);
        }

        /// <summary>
        /// 批量审批付款条款
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="flag"></param>
        /// <param name="ratifier"></param>
        public void RatifyTerm(int[] idList, EnumRatifyFlag flag, string ratifier)
        {
            // Applies one approval flag to every term id in the array in a single data-layer call.
            dal.RatifyTerm(idList, flag.GetHashCode(), ratifier);
        }

        /// <summary>
        /// 根据过滤条件返回合同列表
        /// </summary>
        /// <param name="code"></param>
        /// <param name="supplierId"></param>
        /// <param name="inTimeRange">是否按时间区间查询</param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="ratifyStatus"></param>
        /// <param name="finishedOnly"></param>
        /// <returns></returns>
        public List<ContractInfo> Query(string code, int supplierId, bool inTimeRange, DateTime beginTime, DateTime endTime, int ratifyStatus, int exeStatus, bool finishedOnly, List<int> managedSuppliers)
        {
            // 对应收账款员进行限制
            if (managedSuppliers != null && managedSuppliers.Count == 0)
                return null;

            // A null managedSuppliers is passed through unchanged. An empty list has already
            // returned null above, so callers must handle a null result rather than an empty list.
            return dal.Query(code, supplierId, inTimeRange, beginTime, endTime, ratifyStatus, exeStatus, finishedOnly, managedSuppliers);
        }

        /// <summary>
        /// 获取合同实体类
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ContractInfo GetModel(string id)
        {
            // Unlike the two-argument overload, this one recomputes PrePayMoney after loading,
            // using the same type-0 rule as SumPrepayMoney. It relies on the loaded contract and
            // its PayProject being non-null.
            ContractInfo contract = dal.GetModel(id);

            contract.PrePayMoney = 0;

            foreach (ContractPayProjectInfo info in contract.PayProject)
            {
                if (info.PayTypeId == 0)
                    contract.PrePayMoney += info.ShouldPayMoney;
            }

            return contract;
        }

        /// <summary>
        /// 获取合同实体类
        /// </summary>
        /// <param name="id"></param>
        /// <param name="includeDetails">是否包含明细 </param>
        /// <returns></returns>
        public ContractInfo GetModel(string id, bool includeDetails)
        {
            // Returns the data layer's object as it is, without recomputing PrePayMoney.
            return dal.GetModel(id, includeDetails);
        }

        
        /// <summary>
        /// 获取合同明细
        /// </summary>
        /// <param name="contract"></param>
        public void GetDetails(ContractInfo contract)
        {
            // Fills the given contract object in place rather than returning a new one.
            dal.GetDetails(contract);
        }

        /// <summary>
        /// 获取合同支付计划
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractPayProjectInfo> GetPayProject(string contractCode)
        {
            return dal.GetPayProject(contractCode);
        }

        /// <summary>
        /// 取得付款条款字典信息
        /// </summary>
        /// <param name="getValidOnly">只取可用的数据</param>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public IList<DictInfo> GetTermDict(bool getValidOnly)
        {
            return dal.GetTermDict(getValidOnly);
        }

        /// <summary>
        /// 付款方式
        /// </summary>
        /// <param name="getValidOnly">只取可用的数据</param>
        /// <returns></returns>
        public IList<DictInfo> GetPayModeDict(bool getValidOnly)
        {
            return dal.GetPayModeDict(getValidOnly);
        }
        /// <summary>
        /// 付款类型
        /// </summary>
        /// <returns></returns>
        public static List<DictInfo> GetPayTypeDict()
        {
            // Built once and then cached. Ids 0, 1 and 2 are fixed in code, and id 0 is the one
            // SumPrepayMoney and GetModel treat as prepayment.
            if (payTypes == null)
            {
                List<DictInfo> types = new List<DictInfo>();
                types.Add(new DictInfo(0, "预付款"));
                types.Add(new DictInfo(1, "货到付款"));
                types.Add(new DictInfo(2, "质量保证金"));
                payTypes = types;
            }
            return payTypes;
        }

        /// <summary>
        /// 发票类型
        /// </summary>
        /// <returns></returns>
        public IList<DictInfo> GetInvoiceDict()
        {
            return dal.GetInvoiceDict();
        }
		
		/// <summary>
        /// 结款方式
        /// </summary>
        /// <returns></returns>
        public static List<DictInfo> GetPayMode()
        {
            // Built on the first call and cached. Ids 1 and 2 are fixed in code rather than loaded
            // through the data layer as GetPayModeDict does.
            if (payModeList == null)
            {
                payModeList = new List<DictInfo>();
                payModeList.Add(new DictInfo(1, "按合同总额分期支付"));
                payModeList.Add(new DictInfo(2, "按进货单支付"));
            }
            return payModeList;
        }

        /// <summary>
        /// 写入预付明细 SqlServer事务
        /// </summary>
        /// <param name="payInfo"></param>
        /// <returns></returns>
        public bool AddPrepay(PrePayDetailInfo payInfo)
        {
            // Both the detail and its contract code are required, because the code is used to
            // update the contract's status after the insert.
            if (payInfo == null)
                throw new ArgumentNullException("payInfo");

            if (payInfo.Contract == null || string.IsNullOrEmpty(payInfo.Contract.Code))
                throw new ArgumentNullException("payInfo.Contract");

            bool ret = dal.AddPrepay(payInfo);

            //已执行
            if (ret)
            {
                // Any successful insert, including the negative offsets written by Pay, moves the
                // contract to Executed. A false result leaves the status unchanged.
                TransferExecuteStatus(payInfo.Contract.Code, ContractExecuteStatus.Executed);
            }

            return ret;
        }

        /// <summary>
        /// 直接添加预付款明细，不更新执行状态
        /// </summary>
        /// <param name="payInfo"></param>
        /// <returns></returns>
        public bool AddPrepayDetail(PrePayDetailInfo payInfo)
        {
            if (payInfo == null)
                throw new ArgumentNullException("payInfo");

            if (payInfo.Contract == null || string.IsNullOrEmpty(payInfo.Contract.Code))
                throw new ArgumentNullException("payInfo.Contract");

            // Same checks as AddPrepay, but the contract's execute status is left as it is.
            return dal.AddPrepayDetail(payInfo);
        }


        /// <summary>
        /// 读取预付余额
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public decimal GetPrepayBalance(string contractCode)
        {
            return dal.GetPrepayBalance(contractCode);
        }


        /// <summary>
        /// 预付金额记录
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<PrePayDetailInfo> GetPrepay(ContractInfo contract, int status)
        {
            if (contract == null || string.IsNullOrEmpty(contract.Code))
                throw new ArgumentNullException("contract");

            // The loaded list replaces PrepayDetail, but the loop below adds onto PrepayBalance
            // and PrepaySum as they already stand. Pass a contract whose sums start at zero to get
            // totals for this list alone.
            contract.PrepayDetail = dal.GetPrepay(contract, status);
            
            foreach (PrePayDetailInfo info in contract.PrepayDetail)
            {
                // The balance counts every entry with its sign, while PrepaySum counts only Prepay
                // entries. Example: +1000 Prepay and -300 PrepayCalc give a balance of 700 and a
                // sum of 1000.
                contract.PrepayBalance += info.Money;
                if (info.TypeEnum == PrePayType.Prepay)
                    contract.PrepaySum += info.Money;
            }

            return contract.PrepayDetail;
        }

        public IList<PrePayDetailInfo> GetPrepayBySupplier(int supplierId, int status)
        {
            return dal.GetPrepayBySupplier(supplierId, status);
        }

        public IList<PrePayDetailInfo> GetPrepayByPayInfoId(int payInfoId)
        {
            return dal.GetPrepayByPayInfoId(payInfoId);
        }

        /// <summary>
        /// 付款记录
        /// </summary>
        /// <param name="cInfo"></param>
        /// <returns></returns>
        public DataTable GetPaidRecord(ContractInfo cInfo)
        {
            if (cInfo == null || string.IsNullOrEmpty(cInfo.Code))
                throw new ArgumentNullException("contract");
            // Only the first table of the DataSet is returned.
            return dal.GetPaidRecord(cInfo).Tables[0];
        }

        /// <summary>
        /// 供应商的采购合同
        /// 必须输入供应商条件
        /// 用于采购员入库
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<ContractInfo> GetPurchaseContractBySupplier(int supplierId)
        {
            return dal.GetPurchaseContractBySupplier(supplierId);
        }

        /// <summary>
        /// 采购员入库(反扣其他物料费)用
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<ContractInfo> GetPurchaseContractByFanKuSupplier(int supplierId)
        {
            return dal.GetPurchaseContractByFanKuSupplier(supplierId);
        }


        /// <summary>
        /// 一个合同入库的次数，根据时间分开显示
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<string> GetPurchaseTimeList(string contractCode)
        {
            return dal.GetPurchaseTimeList(contractCode);
        }

        /// <summary>
        /// 取得采购单上次的采购时间
        /// </summary>
        /// <param name="contractCode"></param>
        /// <value></value>
        /// <returns></returns>
        public object GetMaxPurchaseTime(string contractCode)
        {
            return dal.GetMaxPurchaseTime(contractCode);
        }

        /// <summary>
        /// 根据日期 查询合同的采购明细
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public IList<PurchaseDetailInfo> GetPurchaseListByDate(string contractCode, string date)
        {
            return dal.GetPurchaseListByDate(contractCode, date);
        }

        /// <summary>
        /// 显示合同物料款度
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<PurchaseDetailInfo> GetPurchaseList(string contractCode)
        {
            return dal.GetPurchaseList(contractCode);
        }

        /// <summary>
        /// Finishes without the payment check and discards the bool result of the two-argument
        /// overload.
        /// </summary>
        public void Finish(string contractCode)
        {
            Finish(contractCode, false);
        }

        /// <summary>
        /// 结束合同
        /// </summary>
        /// <param name="contractCode"></param>
        public bool Finish(string contractCode, bool checkPayment)
        {
            return dal.Finish(contractCode, checkPayment);
        }

        /// <summary>
        /// 读取尚未付款的条款
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractTermDetailInfo> GetUnpayTerms(string contractCode)
        {
            return dal.GetUnpayTerms(contractCode);
        }

        /// <summary>
        /// 读取已通过审批的条款
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractTermDetailInfo> GetRatifiedTerms(string contractCode)
        {
            return dal.GetRatifiedTerms(contractCode);
        }

        /// <summary>
        /// 根据合同付款条款和付款条款明细生成付款汇总条款
        /// </summary>
        /// <param name="m"></param>
        /// <param name="curm"></param>
        /// <param name="payModeId"></param>
        /// <param name="invoiceType"></param>
        /// <param name="invoiceNO"></param>
        /// <param name="comments"></param>
        /// <param name="recorder"></param>
        /// <param name="terms"></param>
        public void GatherTerm(decimal m, decimal curm, int payModeId, int invoiceType, string invoiceNO,
            string comments,
            string recorder,
            List<ContractTermDetailInfo> terms)
        {
            // Spreads the amount m over the terms in list order, filling each term's remaining
            // balance before moving on. curm is the running total already paid and carries from
            // one term to the next.
            List<ContractTermGatheringInfo> gatherings = new List<ContractTermGatheringInfo>(terms.Count);
            ContractTermGatheringInfo gathering;
            decimal balance;
            DictInfo paymode;
            DictInfo invoicetype;

            foreach (ContractTermDetailInfo term in terms)
            {
                // Stops once m is used up, so later terms get no gathering row. If m starts at
                // zero or below, an empty list is still passed to the data layer.
                if (m <= 0) //合同付款已汇总完毕，退出
                    break;

                gathering = new ContractTermGatheringInfo();
                gathering.Term = term;
                // A term's remaining balance is what it should receive minus what it has already
                // received.
                balance = gathering.Term.ShouldMoney - gathering.Term.AlreadyMoney; //条款余额

                // Takes the smaller of the balance and what is left of m. Example: m 1500, curm
                // 200, balances 1000 and 800. The first row gets 1000 with AlreadyMoney 1200, and
                // m drops to 500; the second gets 500 with AlreadyMoney 1700, and m reaches 0.
                gathering.ThisMoney = balance >= m ? m : balance;
                curm += gathering.ThisMoney;
                // AlreadyMoney is the cumulative figure across all rows so far, not this term's
                // own amount.
                gathering.AlreadyMoney = curm;

                // Only the pay-mode and invoice-type ids are set; their names are left empty.
                paymode = new DictInfo(payModeId, string.Empty);
                gathering.PayMode = paymode;

                invoicetype = new DictInfo(invoiceType, string.Empty);
                gathering.InvoiceType = invoicetype;

                gathering.InvoiceNo = invoiceNO;

                gathering.Comments = comments;
                gathering.Recorder = recorder;

                gatherings.Add(gathering);

                m -= gathering.ThisMoney;
            }

            //数据写入数据库
            dal.InsertTermGathering(gatherings);
        }
        
        /// <summary>
        /// 付款条款汇总记录
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractTermGatheringInfo> GetGatherdTerms(string contractCode)
        {
            return dal.GetGatherdTerms(contractCode);
        }

        /// <summary>
        /// 供应商付款
        /// 冲减预付
        /// </summary>
        /// <param name="c"></param>
        /// <param name="prepay"></param>
        /// <param name="deduction"></param>
        public void Pay(ChequeInfo c, decimal prepay, decimal deduction)
        {
            // RealMoney is reduced by the prepayment offset and the deduction before the cheque is
            // stored. Example: 10000 with prepay 3000 and deduction 500 is saved as 6500.
            c.RealMoney = c.RealMoney - prepay;
            c.RealMoney = c.RealMoney - deduction;
            dal.AddCheque(c, prepay);

            // When prepay is nonzero, the offset is also booked as a negative PrepayCalc entry
            // tied to the cheque's serial number. Going through AddPrepay also sets the contract
            // to Executed.
            if (prepay != 0)
            {
                //冲减预付
                PrePayDetailInfo pp = new PrePayDetailInfo(c.Contract, PrePayType.PrepayCalc, -prepay, "系统", c.SerialNo);
                pp.Remarks = "结算由系统自动冲减预付";
                AddPrepay(pp);
            }
        }

        /// <summary>
        /// 查看合同付款记录
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ChequeInfo> GetChequeRecord(string contractCode)
        {
            return dal.GetChequeRecord(contractCode);
        }

        /// <summary>
        /// 是否已有采购计划
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public bool HasPurchase(string contractCode)
        {
            return dal.HasPurchase(contractCode);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="oper"></param>
        /// <param name="description"></param>
        public void WriteLog(string contractCode, string oper, string description)
        {
            dal.WriteLog(contractCode, oper, description);
        }

        /// <summary>
        /// 查询合同操作日志
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractLogInfo> GetLogs(string contractCode)
        {
            return dal.GetLogs(contractCode);
        }

        /// <summary>
        /// 付款记录
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="totalSum"></param>
        /// <returns></returns>
        public DataTable GetPaidRecord(string contractCode, out decimal totalSum)
        {
            return dal.GetPaidRecord(contractCode, out totalSum);
        }

        /// <summary>
        /// 取得合同欠款清单
        /// </summary>
        /// <returns></returns>
        public DataTable StatCurrentUncompletedPayment(bool ignoreContract,string strEmployeeNo)
        {
            // true picks the per-supplier summary and false the per-contract one; both receive the
            // employee number.
            return ignoreContract ? dal.StatCurrentUncompletedPaymentBySupplier(strEmployeeNo) : dal.StatCurrentUncompletedPayment(strEmployeeNo);
        }

        public System.Data.DataRow[] StatCurrentUncompletedPaymentBySupplier(string strEmployeeNo,int supplierID)
        {
            DataTable dt = dal.StatCurrentUncompletedPaymentBySupplier(strEmployeeNo);
            // Filters in memory with a DataTable.Select expression on the supplier-code column,
            // with the id written into the expression unquoted.
            return dt.Select(string.Format("供应商代码={0}",supplierID));
        }


        /// <summary>
        /// 根据供应商 合同欠款清单
        /// </summary>
        /// <returns></returns>
        public DataTable StatCurrentUncompletedPayment(int? supplierID, string contractCodes)
        {
            // With neither filter there is nothing to select, and null is returned rather than an
            // empty table.
            if (!supplierID.HasValue && string.IsNullOrEmpty(contractCodes))
                return null;

            // Normalises the code list: full-width commas become ASCII commas and every space is
            // removed. Example: " A01， A02 " becomes "A01,A02".
            string ContractCodes = (contractCodes ?? string.Empty).Trim().Replace('，', ',').Replace(" ", "");

            // Loads the whole summary with an empty employee number and then filters it here in
            // memory.
            DataTable dt = dal.StatCurrentUncompletedPayment(string.Empty);

            // Clone copies the columns but no rows, so the three column types can still be changed
            // to double; matching rows are imported into it below.
            DataTable dtbl = dt.Clone();
            dtbl.Columns["已到账期金额"].DataType = typeof(double);
            dtbl.Columns["合同扣款"].DataType = typeof(double);
            dtbl.Columns["质保金"].DataType = typeof(double);

            DataRow[] sarows;

            System.Text.StringBuilder stb = new System.Text.StringBuilder();

            if (supplierID != null && !string.IsNullOrEmpty(ContractCodes))
            {
                // Each comma becomes ',' so the codes form quoted IN items; "A01,A02" gives in
                // ('A01','A02'). Here the supplier id is quoted as text.
                stb.AppendFormat("供应商代码 = '{0}' and 合同编号 in ('{1}')", supplierID, ContractCodes.Replace(",", "','"));
            }
            else if (supplierID != null)
            {
                stb.AppendFormat("供应商代码 = '{0}'", supplierID);
            }
            else
            {
                stb.AppendFormat("合同编号 in ('{0}')", ContractCodes.Replace(",", "','"));
            }

            // This filter is the only selection step. If no rows match, dtbl is returned empty but
            // not null.
            sarows = dt.Select(stb.ToString());

            double dBackValueSum, dYunFeiSum, dInvoiceDeductionSum, dInvoiceBackSum, dAllKoukuan, dOrderFee;

            foreach (DataRow dr in sarows)
            {
                // Each amount is read as text and parsed to double, and a database null counts as
                // 0.
                dOrderFee = dr.IsNull("应付账款") ? 0 : double.Parse(dr["应付账款"].ToString());

                dBackValueSum = dr.IsNull("质保金") ? 0 : double.Parse(dr["质保金"].ToString());

                dYunFeiSum = dr.IsNull("运费") ? 0 : double.Parse(dr["运费"].ToString());

                dInvoiceDeductionSum = dr.IsNull("合同扣款") ? 0 : double.Parse(dr["合同扣款"].ToString());

                dInvoiceBackSum = dr.IsNull("已核销扣款") ? 0 : double.Parse(dr["已核销扣款"].ToString());

                // Net deduction is the contract deduction minus the part already written off; 800
                // and 300 give 500.
                dAllKoukuan = dInvoiceDeductionSum - dInvoiceBackSum;


                //冲销
                if (dOrderFee != 0 || dBackValueSum != 0 || dYunFeiSum != 0 || dAllKoukuan != 0)
                {
                    // A row is kept only when the payable, warranty, freight or net deduction
                    // amount is nonzero. The net deduction overwrites the deduction column in the
                    // source row before the copy, so the result shows the net figure.
                    dr["合同扣款"] = dAllKoukuan;

                    dtbl.ImportRow(dr);
                }
            }

            // The source table is disposed, and only the rows copied into dtbl are returned.
            dt.Dispose();

            return dtbl;
        }


        /// <summary>
        /// 获取付款申请单独立打印数据
        /// </summary>
        /// <param name="payNoticeId"></param>
        /// <returns></returns>
        public DataSet GetPayNoticePrintData(int payNoticeId,out decimal invoiceBalance,out decimal backSum,out decimal deductSum,out string payPlan)
        {
            return dal.GetPayNoticePrintData(payNoticeId,out invoiceBalance, out backSum, out deductSum, out payPlan);
        }

        /// <summary>
        /// 获得付款通知单的数据用于打印
        /// </summary>
        /// <param name="payNoticeId"></param>
        /// <returns></returns>
        public DataSet GetPayNoticePrintData(int payNoticeId)
        {
            return dal.GetPayNoticePrintData(payNoticeId);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <returns></returns>
        public bool Approve(int prePayDetailId,string staffName)
        {
            // Approve and Cancel share one data-layer method and differ only in the flag: 1
            // approves and -1 revokes.
            return dal.ApproveOrCancell(prePayDetailId, staffName, 1);
        }
        /// <summary>
        /// 反审核
        /// </summary>
        /// <returns></returns>
        public bool Cancel(int prePayDetailId,string staffName)
        {
            return dal.ApproveOrCancell(prePayDetailId, staffName, -1);
        }

        /// <summary>
        /// 打印预付款
        /// </summary>
        /// <param name="prePayDetailId"></param>
        /// <returns></returns>
        public DataSet PrintPrePay(int prePayDetailId)
        {
            return dal.PrintPrePay(prePayDetailId);
        }

        //核销预付款 start
        /// <summary>
        /// 付款核销-确认
        /// </summary>
        /// <param name="prePayDetail">预付款明细ID集合</param>
        /// <param name="payInfoId"></param>
        public void SettleBalanceConfirm(List<string> prePayDetail, int payInfoId)
        {
            // A null or empty id list returns without calling the data layer;
            // SettleBalanceConfirmByAssureMoney below does the same.
            if (prePayDetail == null || prePayDetail.Count < 1)
            {
                return;
            }

            dal.SettleBalanceConfirm(prePayDetail, payInfoId);
        }

        /// <summary>
        /// 摆货核销-确认
        /// </summary>
        /// <param name="assureMoneyDetail"></param>
        /// <param name="payInfoId"></param>
        public void SettleBalanceConfirmByAssureMoney(List<string> assureMoneyDetail, int payInfoId)
        {
            if (assureMoneyDetail == null || assureMoneyDetail.Count < 1)
            {
                return;
            }

            dal.SettleBalanceConfirmByAssureMoney(assureMoneyDetail, payInfoId);
        }

        /// <summary>
        /// 付款核销-审核
        /// </summary>
        /// <param name="payInfoId">结款单编号</param>
        public void SettleBalanceApprove(int payInfoId)
        {
            dal.SettleBalanceApprove(payInfoId);
        }

        /// <summary>
        /// 付款核销-作废
        /// </summary>
        /// <param name="payInfoId">结款单编号</param>
        public void SettleBalanceDefault(int payInfoId)
        {
            dal.SettleBalanceDefault(payInfoId);
        }

        /// <summary>
        /// 摆货核销-审核
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceApproveByAssureMoney(int payInfoId)
        {
            dal.SettleBalanceApproveByAssureMoney(payInfoId);
        }

        /// <summary>
        /// 摆货核销-作废
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceDefaultByAssureMoney(int payInfoId)
        {
            dal.SettleBalanceDefaultByAssureMoney(payInfoId);
        }

        //核销预付款 end

        /// <summary>
        /// 判断审核人员是否合同的最后修改人 
        /// 1为 是 其他为否
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="staffName"></param>
        /// <returns></returns>
        public bool IsLatestUpdateMan(string contractCode, string staffName)
        {
            return dal.IsLatestUpdateMan(contractCode, staffName);
        }

        /// <summary>
        /// 更改采购项目的计划
        /// </summary>
        /// <param name="contract"></param>
        /// <returns></returns>
        public void UpdatePlan(ContractInfo contract, IList<ContractPurchaseProjectInfo> lstDeleted)
        {
            // lstDeleted carries the purchase lines removed from the plan and goes to the data
            // layer together with the contract in one call.
            dal.UpdatePlan(contract, lstDeleted);
        }

        public DataTable SelectPurchaseProjectPlan(DateTime dtBegin, DateTime dtEnd, int supplierID, int categoryCode, string productCode, bool isGroupBySupplier, bool isGroupByTime, bool isGroupByClothes)
        {
            return dal.SelectPurchaseProjectPlan(dtBegin, dtEnd, supplierID, categoryCode, productCode, isGroupBySupplier, isGroupByTime, isGroupByClothes);
        }
        /// <summary>
        /// 设置采购项目的计划状态,为计划频率变更的采购项目，创建采购计划时用
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public void SetPurchaseProjectPlan(string contractCode)
        {
            dal.SetPurchaseProjectPlan(contractCode);
        }
       
        /// <summary>
        /// 获得无需审核付款通知单数据
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <returns></returns>
        public DataSet GetNonExamineAndApprovePrintInfo(string payInfoSerialNo)
        {
            return dal.GetNonExamineAndApprovePrintInfo(payInfoSerialNo);
        }
        
        /// <summary>
        /// 查合同促销活动记录
        /// </summary>
        /// <param name="contract"></param>
        public void GetPromotions(ContractInfo contract)
        {
            dal.GetPromotions(contract);
        }

        public void Close(string contractId, string oper)
        {
            int r = dal.Close(contractId);
            // The log entry is written only when the data layer returns a positive result from
            // closing.
            if (r > 0)
            {
                WriteLog(contractId, oper, "关闭合同");
            }
 
        }

        /// <summary>
        /// 添加付款通知单打印日志
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        public void PayInfoPrintAdd(string payInfoSerialNo, string oper)
        {
            dal.PayInfoPrintAdd(payInfoSerialNo, oper);
        }
        /// <summary>
        /// 判断此付款通知单是否已打印
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <returns></returns>
        public bool PayInfoIsPrint(string payInfoSerialNo)
        {
            return dal.PayInfoIsPrint(payInfoSerialNo);
        }
        /// <summary>
        /// 获取付款通知单打印数据
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <returns></returns>
        public DataSet GetPayInfoPrint(string payInfoSerialNo)
        {
            return dal.GetPayInfoPrint(payInfoSerialNo);
        }

        public int CheckPurchasePlanId(string planId)
        {
            return dal.CheckPurchasePlanId(planId);
        }

        public DataSet GetPurchasePlanDetailsForContract(string planId)
        {
            return dal.GetPurchasePlanDetailsForContract(planId);
        }

        public DataSet GetPurchasePlanDetailsForContractModify(string planId, string contractCode)
        {
            return dal.GetPurchasePlanDetailsForContractModify(planId, contractCode);
        }

        public bool CheckClothesCodeInPurchasePlan(string clothesCode, string planId)
        {
            return dal.CheckClothesCodeInPurchasePlan(clothesCode, planId);
        }

        public string GetPurchasePlanStatus(string contractCode)
        {
            return dal.GetPurchasePlanStatus(contractCode);
        }

        #region 实摆金额相关
        /// <summary>
        /// 添加摆货金额信息
        /// </summary>
        /// <param name="assureMoneyId">流水号</param>
        /// <param name="supplierId">供应商代码</param>
        /// <param name="contractCode">合同编号</param>
        /// <param name="money">实摆金额</param>
        /// <param name="assureTime">实摆时间</param>
        /// <param name="user">摆货人</param>
        /// <param name="remark">备注</param>
        /// <param name="payType">应付类型（如果此应付不为预付款则此值为NULL）</param>
        public void AddAssureMoney(int assureMoneyId, string supplierId, string contractCode, decimal money, DateTime assureTime, string user, string remark, string payType)
        {
            dal.AddAssureMoney(assureMoneyId, supplierId, contractCode, money, assureTime, user, remark, payType);
        }

        /// <summary>
        /// 获取摆货金额信息
        /// </summary>
        /// <param name="condition">条件 供应商，日期（限上月15日-本月15日）</param>
        /// <returns></returns>
        public DataTable GetAssureMoneyDetail(string condition)
        {
            // Only the first table of the DataSet is returned, and the condition string goes to
            // the data layer unchanged.
            return dal.GetAssureMoneyDetail(condition).Tables[0];
        }

        /// <summary>
        /// 审核摆货金额信息
        /// </summary>
        /// <param name="assureMoneyId"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int UpdateAssureMoneyStatus(int assureMoneyId, int status, string userName)
        {
            return dal.UpdateAssureMoneyStatus(assureMoneyId, status, userName);
        }

        /// <summary>
        /// 核销实摆金额 （生成预付款用）
        /// </summary>
        /// <param name="assureMoneyDetail"></param>
        public void SettleBalanceConfirmByAssureMoneyForPrepayCreate(List<string> assureMoneyDetail)
        {
            // Unlike SettleBalanceConfirmByAssureMoney, this passes the list on without a null or
            // empty check.
            dal.SettleBalanceConfirmByAssureMoneyForPrepayCreate(assureMoneyDetail);
        }

        /// <summary>
        /// 更新实摆表的预付类型（生成预付款用）
        /// </summary>
        /// <param name="assureMoneyId"></param>
        /// <param name="payType"></param>
        /// <returns></returns>
        public int UpdateAssureMoneyPayType(int assureMoneyId, string payType)
        {
            return dal.UpdateAssureMoneyPayType(assureMoneyId, payType);
        }
        #endregion
        /// <summary>
        /// 通过合同编号查询货号
        /// </summary>
        /// <returns></returns>
        public DataSet GetProductCodeByContractCode(string contractId)
        {
            return dal.GetProductCodeByContractCode(contractId);
        }

        /// <summary>
        /// 通过合同编号和SKU查询单价
        /// </summary>
        /// <returns></returns>
        public DataSet GetUnitPriceByContractCodeSkuId(string contractId,string clothesCode)
        {
            return dal.GetUnitPriceByContractCodeClothesCode(contractId,clothesCode);
        }

        /// <summary>
        /// 通过合同编号查新价内税
        /// </summary>
        /// <returns></returns>
        public decimal GetInTaxRateByContractCode(string contractId)
        {
            return dal.GetInTaxRateByContractCode(contractId);
        }
    }
}
