using System.Collections;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Customer
{
	/// <summary>
	/// Summary description for AddresseeCollection.
	/// </summary>
	public class AddresseeCollection:CollectionBase
	{
		/// <summary>
		/// Item
		/// </summary>
		public Addressee this[int index]
		{
			get{ return ((Addressee)List[index]);}
			set{List[index]=value;}
		}

		/// <summary>
		/// 添加方法
		/// </summary>
		/// <param name="value">Addressee Value</param>
		/// <returns>Position</returns>
		public int Add(Addressee value)
		{
			// Returns the zero-based index of the new item. CollectionBase rejects null with
			// ArgumentNullException.
			return List.Add(value);
		}

		public void Remove(Addressee value)
		{
			// Throws ArgumentException if value is not in the list.
			List.Remove(value);
		}

	}
}
