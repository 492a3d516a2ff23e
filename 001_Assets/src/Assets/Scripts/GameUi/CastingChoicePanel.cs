/*
 * Modal panel that asks the player to pick one of several casting choices. Show fills the buttons,
 * sizes the panel, enters the CastingChoice modal state and displays the panel. A click reports
 * the chosen option. If the modal state ends while a callback is still pending, the panel hides
 * and reports CastingChoice.None. The callback field holds the pending request between Show and
 * the answer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class CastingChoicePanel : XPanel
    {
        public float TitleHeight = 112;

        public RectTransform TitleRect;

        public Text Title;

        public RectTransform ButtonsPanel;

        public float ButtonHeight = 80;

        /// <summary>
        /// Read from the buttons panel's VerticalLayoutGroup so the computed height matches the
        /// layout, with 24 as the fallback.
        /// </summary>
        private float ButtonSpacing
        {
            get
            {
                if (!XDebug.Verify(ButtonsPanel != null))
                {
                    return DefaultButtonSpacing;
                }

                VerticalLayoutGroup vlg = ButtonsPanel.GetComponent<VerticalLayoutGroup>();
                if (!XDebug.Verify(vlg != null))
                {
                    return DefaultButtonSpacing;
                }

                return vlg.spacing;
            }
        }

        public CastingChoiceButton ButtonPrefab;

        public Sprite[] Sprites;

        private const float DefaultButtonSpacing = 24;

        public Dictionary<CastingChoice, ChoiceData> Lookup;

        private Action<CastingChoice> callback;

		public void Show( string title, List<CastingChoice> options, Action<CastingChoice> callback)
        {
            // At least two options are required; otherwise nothing is shown and callback is never
            // called.
            if (!XDebug.Verify(!string.IsNullOrEmpty(title) && ButtonsPanel != null && options != null && options.Count > 1 && callback != null))
            {
                return;
            }

            initLookup();

            this.callback = callback;


            var buttons = ButtonsPanel.GetComponentsInChildren<CastingChoiceButton>();

            // Existing child buttons are reused in order, extra options get new instances of
            // ButtonPrefab, and leftover buttons are hidden.
            int i = 0;
            for (; i < XMath.Min( buttons.Length, options.Count); i++)
            {
                buttons[i].Init( this, options[i], (opt) => onClickButton(opt) );
            }

            for (; i < options.Count; i++)
            {
                CastingChoiceButton proxy = Instantiate(ButtonPrefab, ButtonsPanel);
                proxy.Init(this, options[i], (opt) => onClickButton(opt));
            }
            for (; i < buttons.Length; i++)
            {
                buttons[i].gameObject.SetActive(false);
            }

            // Height covers the title plus each button and the gaps between them; for example, 3
            // options at 80 with spacing 24 and a title of 112 give 112 + 240 + 48 = 400.
            Height = TitleHeight + options.Count * ButtonHeight + (options.Count-1) * ButtonSpacing;

            ModalStates.Instance.Set(ModalState.CastingChoice, null, onModalStateEnd);

            Show(false);
        }

        private void onClickButton(CastingChoice option)
        {
            // callback is cleared before the modal state is, so if clearing ends the state and
            // runs onModalStateEnd, that handler hides the panel without also reporting None.
            Action<CastingChoice> cb = callback;
            callback = null;

            ModalStates.Instance.Clear(ModalState.CastingChoice, null);

            if (cb != null)
                cb(option);
        }

        private void onModalStateEnd ()
        {
            Hide(false);

            if (callback != null)
                callback(CastingChoice.None);
        }

        public class ChoiceData
        {
            public string StringKey;

            public Sprite Icon;

            public Color Color = Color.white;
        }

        private void initLookup()
        {
            // Built once: Left and Right get named icons and a green tint with no text, and every
            // other CastingChoice value gets the key CastingChoice.<name>, so Lookup holds an
            // entry for each enum value.
            if (Lookup == null)
            {
                Lookup = new Dictionary<CastingChoice, ChoiceData>();

                Lookup[CastingChoice.Left] = new ChoiceData() { StringKey = null, Icon = getIconByName("option_left"), Color=new Color32(0, 173, 30, 255) };
                Lookup[CastingChoice.Right] = new ChoiceData() { StringKey = null, Icon = getIconByName("option_right"), Color = new Color32(0, 173, 30, 255) };

                foreach (var type in Enum.GetValues(typeof(CastingChoice)))
                {
                    if (!Lookup.ContainsKey((CastingChoice)type))
                    {
                        ChoiceData data = new ChoiceData() { StringKey = string.Format("CastingChoice.{0}", type) };
                        Lookup.Add((CastingChoice)type, data);
                    }
                }
            }
        }

        private Sprite getIconByName (string name)
        {
            // Linear search by sprite name; a miss logs a warning and returns null.
            for (int i = 0; i < Sprites.Length; ++i)
            {
                if (Sprites[i].name == name)
                    return Sprites[i];
            }
            XDebug.LogWarning(string.Format("Missing sprite: {0}", name));
            return null;
        }
    }
}
