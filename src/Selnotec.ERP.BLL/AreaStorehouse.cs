namespace Selnotec.ERP.BLL
{
    public class AreaStorehouse
    {
        private DAL.AreaStorehouse mAreaStorehouseData = new DAL.AreaStorehouse();

        public void Edit(string mAreaID, string mHouseCode)
        {
            mAreaStorehouseData.Edit(mAreaID, mHouseCode);
        }

        public string GetHousecode(string areaID)
        {
            return mAreaStorehouseData.GetStorehouse(areaID);
        }
    }
}
