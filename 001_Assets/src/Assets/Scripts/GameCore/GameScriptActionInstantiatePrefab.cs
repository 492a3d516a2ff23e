/*
 * Instantiates a prefab from an asset bundle while the presentation is active. It can place the
 * copy under a scene object found by name, rename it, and record it in the script's key-value
 * store. The prefab is loaded when Execute runs. The parent search and the instantiation happen
 * inside the delegate handed to Presentation.Sequence.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameScriptActionInstantiatePrefab : IGameScriptAction
    {
        public string PrefabPath;
        public string ParentTransformName;
        public bool WorldPositionStays;
        public string ObjectName;
        public string ObjectTag;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.Presentation.IsActive)
            {
                // Loading here means a missing prefab fails the check right away, and nothing is
                // queued.
                var prefab = AssetBundleLoader.Instance.Load<Object>(PrefabPath);
                if (XDebug.Verify(prefab != null))
                {
                    // The parent stays null when no name is given or the lookup fails; the copy is
                    // then created at scene root.
                    Transform parent = null;
                    var keyValueStore = context.KeyValueStore;

                    context.Presentation.Sequence(default, PresentationChannel.None, begin: 0.0f, delegate ()
                    {
                        if (!string.IsNullOrEmpty(ParentTransformName))
                        {
                            // The search runs inside the delegate, so it sees the scene as it is
                            // at that time, including inactive objects.
                            var parentObj = GameObjectUtil.SlowFindByNameIncludeInactive(ParentTransformName);
                            if (XDebug.Verify(parentObj != null))
                            {
                                parent = parentObj.transform;
                            }
                        }

                        var obj = Object.Instantiate(prefab, parent, WorldPositionStays);
                        // With an empty ObjectName, the copy keeps its default name and is not
                        // stored.
                        if (!string.IsNullOrEmpty(ObjectName))
                        {
                            obj.name = ObjectName;
                            // The object is stored under its own name, which replaces any earlier
                            // value under that key.
                            if (keyValueStore != null)
                                keyValueStore[ObjectName] = obj;
                        }
                    });
                }
            }
        }
        #endregion
    }
}
