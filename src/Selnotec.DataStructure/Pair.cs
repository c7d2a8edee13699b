/*
 * Holds two values of unrelated types as one object; the constructor sets both, and either can be
 * reassigned later.
 */
namespace Selnotec.DataStructure
{
    /// <summary>
    /// 一对值
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
