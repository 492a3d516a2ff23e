/*
 * Section header in the card tracker: Init records which tracked zone it labels and sets its text
 * from a localized key.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    public class CardTrackerSectionHeader : MonoBehaviour
    {
        public CardTracker.TrackedZone Zone { get; set; }

        public Text Text;

        public void Init(CardTracker.TrackedZone zone, string key)
        {
            Zone = zone;

            if (XDebug.Verify(Text != null))
            {
                Text.text = Localization.Get(key);
            }
        }
    }
}
