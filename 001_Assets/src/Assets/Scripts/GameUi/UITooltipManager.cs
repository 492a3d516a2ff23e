using BrisaTec.Util;
using UnityEngine;
using XPlatform.Logging;

namespace BrisaTec.Ccg
{
  [PrefabSingleton("UITooltipManager", true, PrefabSingletonLocation.GlobalSingleton)]
  public class UITooltipManager :
    TooltipManager<UITooltip>
  {
  }
}
