/*
 * A manufacturer record: id, name, return address, contact person, phone and an int status code.
 */
namespace Selnotec.ERP.Model.Supplier
{
    /// <summary>
    /// 厂商
    /// </summary>
    public class Factory
    {
        public string FactoryID { get; set; }

        public string FactoryName { get; set; }

        public string BackAddress { get; set; }

        public string LinkMan { get; set; }

        public string Phone { get; set; }

        public int Status { get; set; }
    }
}
