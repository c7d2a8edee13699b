/*
 * Typed wrapper over CollectionBase that stores Users objects; the indexer casts each stored item
 * back to Users, and Add returns the index of the new item.
 */
using System.Collections.Generic;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.BLL.Customer
{
    public class UsersCollection:System.Collections.CollectionBase
    {
        public Users this[int index]
        {
            get { return ((Users)List[index]); }
            set { List[index] = value; }
        }
        public int Add(Users value)
        {
            return (List.Add(value));
        }

        public void Remove(Users value)
        {
            List.Remove(value);
        }
    }
}
