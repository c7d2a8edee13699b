/*
 * Hands area-to-storehouse edits and lookups straight to one data-layer object, keyed by area ID,
 * and adds no checks of its own.
 */
namespace Selnotec.ERP.BLL
{
    public class AreaStorehouse
    {
        private DAL.AreaStorehouse mAreaStorehouseData = new DAL.AreaStorehouse();

        public void Edit(string areaID, string houseCode)
        {
            mAreaStorehouseData.Edit(areaID, houseCode);
        }

        public string GetHousecode(string areaID)
        {
            return mAreaStorehouseData.GetStorehouse(areaID);
        }
    }
}
