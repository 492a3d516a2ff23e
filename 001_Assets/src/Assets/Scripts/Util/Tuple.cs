/*
 * Holds five values of any types in public fields that the constructor sets in order and that any
 * code may later overwrite.
 */
namespace BrisaTec.Util
{
    /// <summary>A tuple of five items (the simulator's queued triggers).</summary>
    public class Tuple<T1, T2, T3, T4, T5>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;
        public T4 Item4;
        public T5 Item5;

        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
        }
    }
}
