/*
 * A scroll view specialised to hold StorySlug tiles, with no behaviour of its own.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class StorySlugScrollView : SlugScrollView<StorySlug>
    {
    }
}
