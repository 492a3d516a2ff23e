/*
 * Extends the base icon-and-text component with one assignable raw image portrait field.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    public class VisualHistoryPortrait : VisualHistoryCardBase
    {
        public RawImage Portrait;
    }
}
