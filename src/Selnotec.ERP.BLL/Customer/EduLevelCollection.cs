using System.Collections;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Customer
{
	/// <summary>
	/// 教育程度枚举集合
	/// </summary>
	public class EduLevelCollection : CollectionBase
	{
		/// <summary>
		/// Item
		/// </summary>
		public EduLevel this[int index]
		{
			get { return ((EduLevel)List[index]); }
			set { List[index] = value; }
		}

		/// <summary>
		/// 添加方法
		/// </summary>
		/// <param name="value">教育程度</param>
		/// <returns>Position</returns>
		public int Add(EduLevel value)
		{	        
			// Returns the zero-based index of the new item. CollectionBase rejects a null value.
			return List.Add(value);
		}

		/// <summary>
		/// 移除
		/// </summary>
		/// <param name="value">教育程度</param>
		public void Remove(EduLevel value)
		{
			// Throws ArgumentException when value is not present in the list.
			List.Remove(value);
		}
	}
}
