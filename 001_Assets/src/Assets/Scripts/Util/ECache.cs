namespace BrisaTec.Ccg
{
    /// <summary>The cached values of card effects, one int per cache index, starting from the given defaults.</summary>
    public class ECache
    {
        public readonly int[] values;

        public ECache(int[] defaults)
        {
            values = (int[])defaults.Clone();
        }
    }
}
