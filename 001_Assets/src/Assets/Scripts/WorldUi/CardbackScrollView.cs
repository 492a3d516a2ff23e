using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Vertical scroll view to show owned and unowned cardbacks.
    /// </summary>
    public class CardbackScrollView : SlugScrollView<CardbackSlug>
    {
    }
}
