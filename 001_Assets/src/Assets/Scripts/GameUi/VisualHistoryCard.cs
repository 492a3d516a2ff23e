/*
 * Extends the base icon-and-text component with one assignable raw image field.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    public class VisualHistoryCard : VisualHistoryCardBase
    {
        public RawImage Image;
    }
}
