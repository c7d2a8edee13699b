/*
 * Records, queries and marks as handled the out-of-stock entries for orders by passing each call
 * to a per-instance data-layer object.
 */
using Selnotec.ERP.DAL.Stock;
using System.Data;

namespace Selnotec.ERP.BLL.Stock
{
	public class PickingException
	{
		private PickingExceptionData pickingExcept = new PickingExceptionData();

		/// <summary>
		/// 增加缺货单记录
		/// </summary>
		public void addPickingException(long formCode, string productCode, string status, string createBy, string updateBy)
		{
			pickingExcept.addPickingException(formCode, productCode, status, createBy,updateBy);
		}

		/// <summary>
		/// 通过条件查询缺货单信息
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public DataTable queryPickingExceptionByCondition(string condition)
		{
			// The condition text is forwarded unchanged. Only the first table of the returned
			// DataSet is given back, so the data layer must return at least one table.
			return pickingExcept.queryPickingExceptionByCondition(condition).Tables[0];
		}

		/// <summary>
		/// 设置缺货单处理完成
		/// </summary>
		public void setPickingExceptionHandled(long formCode, string handlerUserId)
		{
			pickingExcept.setPickingExceptionHandled(formCode, handlerUserId);
		}
	}
}
