/*
 * Keeps the chosen collection mode, card or art, in a GlobalSingleton instance; GetCreationParams
 * returns creation parameters with AutoInstantiate set to true.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class CollectionSceneParameters : GlobalSingleton<CollectionSceneParameters>
    {
        public enum CollectionMode { CardCollection = 0, ArtCollection=1 };
        public CollectionMode Mode;

        static public GlobalSingleton<CollectionSceneParameters>.CreationParams GetCreationParams() 
        {
            return new GlobalSingleton<CollectionSceneParameters>.CreationParams { AutoInstantiate = true };
        }
    }
}
