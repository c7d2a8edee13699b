namespace Selnotec.ERP.DAL.Product.DictData
{
    /// <summary>
    /// 编码字典中的产品类别
    /// </summary>
    public class Category : Selnotec.ERP.DAL.Category
    {
    }
}
