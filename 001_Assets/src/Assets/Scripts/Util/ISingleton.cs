namespace BrisaTec.Util
{
    /// <summary>A singleton that MTSingleton creates: Init loads it and returns the instance to keep.</summary>
    public interface ISingleton
    {
        ISingleton Init();
    }
}
