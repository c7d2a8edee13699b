/*
 * Gives CollectionBase's untyped list a Vocation-typed indexer, Add and Remove. Add returns the
 * index of the new item.
 */
using System.Collections;
using System.Collections.Generic;

namespace Selnotec.ERP.BLL.Customer
{
    public class VocationCollection : CollectionBase
    {
        public Vocation this[int index]
        {
            get { return (Vocation)base.List[index]; }
            set { base.List[index] = value; }
        }

        public int Add(Vocation value)
        {
            return base.List.Add(value);
        }

        /// <summary>
        /// CollectionBase throws ArgumentException when the value is not in the list.
        /// </summary>
        public void Remove(Vocation value)
        {
            base.List.Remove(value);
        }

        #region construct
        public VocationCollection()
        {
        }
        #endregion
    }
}
