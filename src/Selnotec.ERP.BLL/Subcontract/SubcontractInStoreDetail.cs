/*
 * Passes subcontract in-store detail operations straight to the DAL class of the same name. These
 * cover creating a detail from a DTO, reading details by form, plan, outbound form and product,
 * listing product totals and codes, and a multi-item store-in. No argument is checked or changed
 * here, so null or empty inputs reach the DAL as given.
 */
namespace Selnotec.ERP.BLL.Subcontract
{
    using System.Collections.Generic;
    using Selnotec.ERP.DAL.Subcontract;
    using Selnotec.Services.Logistics.Subcontract.DTO;

    public class SubcontractInStoreDetail
    {
        private readonly Selnotec.ERP.DAL.Subcontract.SubcontractInStoreDetail dal = new Selnotec.ERP.DAL.Subcontract.SubcontractInStoreDetail();

        public long Create(SubcontractInStoreDetailDTO inStoreDetailDTO)
        {
            // Returns the DAL's long result unchanged.
            return this.dal.Create(inStoreDetailDTO);
        }

        public Dictionary<string, int> GetAllProductAmount()
        {
            return this.dal.GetAllProductAmount();
        }

        public IList<string> GetAllProductCodes()
        {
            return this.dal.GetAllProductCodes();
        }

        public IList<SubcontractInStoreDetailDTO> GetByInStoreFormId(string inStoreFormId)
        {
            return this.dal.GetByInStoreFormId(inStoreFormId);
        }

        public IList<SubcontractInStoreDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            return this.dal.GetByInStorePlanId(inStorePlanId);
        }

        public IList<SubcontractInStoreDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            return this.dal.GetByOutFormIdAndOutProductId(outFormId, outProductId);
        }

        public IList<SubcontractInStoreDetailDTO> GetByProductId(string productId)
        {
            return this.dal.GetByProductId(productId);
        }

        public bool MultiInStroe(SubcontractInStoreDetailDTO model, string houseCode, string oper, int totalAmount)
        {
            // Hands the model, house code, operator and total amount to the DAL unchanged and
            // returns its boolean result as is.
            return this.dal.MultiInStroe(model, houseCode, oper, totalAmount);
        }
    }
}
