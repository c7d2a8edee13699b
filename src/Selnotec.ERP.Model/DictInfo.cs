/*
 * ID-and-name pair for dictionary items; the two-argument constructor fills both fields, and the
 * empty constructor leaves them at their defaults.
 */
namespace Selnotec.ERP.Model
{
    /// <summary>
    /// 字典项
    /// </summary>
    public class DictInfo
    {
        public DictInfo()
        {
        }

        public DictInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }

        public string Name { get; set; }
    }
}
