/*
 * Implements IPromotionDTO with an id and name fixed in the constructor; both are exposed only
 * explicitly, so a caller must hold the object as IPromotionDTO to read them.
 */
namespace Selnotec.Services.Promotions.DTO
{
    /// <summary>
    /// 自定义套装促销
    /// </summary>
    public class CustomSuitPromotionDTO : IPromotionDTO
    {
        private string mId;
        private string mName;

        public CustomSuitPromotionDTO(string id, string name)
        {
            mId = id;
            mName = name;
        }

        string IPromotionDTO.Id
        {
            get { return mId; }
        }

        string IPromotionDTO.Name
        {
            get { return mName; }
        }
    }
}
