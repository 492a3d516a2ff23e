namespace BrisaTec.Util
{
    /// <summary>Where a singleton made from its prefab lives: with the current scene, or across scenes.</summary>
    public enum PrefabSingletonLocation
    {
        SceneSingleton,
        GlobalSingleton,
    }
}
