/*
 * Global prefab-based tooltip manager that handles UITooltip instances.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
  [PrefabSingleton("UITooltipManager", true, PrefabSingletonLocation.GlobalSingleton)]
  public class UITooltipManager :
    TooltipManager<UITooltip>
  {
  }
}
