/*
 * Lets a player pick emotes and shows them above the player. For the local player, Init fills a
 * scroll list with one item per EmoteClasses entry, and each item's value is its list index.
 * Clicking an item hides the list, maps the index to a text key and an emote class, picks a
 * weighted text index, and performs an EmoteEvent locally. Perform takes a class and a text index,
 * finds the key by class, and shows the text unless muted. Start caches the initial font size and
 * the alt panel's size and padding.
 */
using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;


namespace BrisaTec.Ccg
{
  public class Emote : MonoBehaviour
  {
    // -- Types --

    // EmoteInfo
    [Serializable]
    public class EmoteInfo
    {
      public string Key;
      public EmoteClass Class;

      // EmoteInfo
      public EmoteInfo(string key, EmoteClass emoteClass)
      {
        Key = key;
        Class = emoteClass;
      }
    }


    // -- Fields --

    // Public
    public TypogenicText EmoteText;
    public XPanel AltPanel;
    public XScrollList EmoteList;

    public float DisplayTime = 2f;
    public float FadeTime = 1f;
    public int FontSize = 12;
    /// <summary>
    /// The list order defines item values: an item's value is its index here, read back by
    /// getKeyFromValue and getClassFromValue. Each Key forms both the list label key "EmoteClass_"
    /// and the text key "EmoteText_".
    /// </summary>
    public static List<EmoteInfo> EmoteClasses = new List<EmoteInfo>
    {
      new EmoteInfo("Hello", EmoteClass.Greeting),
      new EmoteInfo("Praise", EmoteClass.Praise),
      new EmoteInfo("Diss", EmoteClass.Diss),
      new EmoteInfo("Thank", EmoteClass.Thanks),
      new EmoteInfo("Oops", EmoteClass.Oops),
      new EmoteInfo("Threaten", EmoteClass.Threaten),
      new EmoteInfo("Boast", EmoteClass.Boast)
    };

    // Private
    // State
    float emoteFontSizeInitial;
    Vector2 altEmoteExtents;
    Vector2 altEmotePadding;


    // -- Properties --

    // Player
    public Player Player { get; set; }

    // Muted
    public bool Muted { get; set; }

    // Initial Font Size
    public float IntialFontSize { get { return emoteFontSizeInitial; } }

    // Alt Emote Extents
    public Vector2 AltEmoteExtents { get { return altEmoteExtents; } }

    // Alt Emote Padding
    public Vector2 AltEmotePadding { get { return altEmotePadding; } }


    // -- Methods --

    // Init
    void Start()
    {
      if (XDebug.Verify(EmoteText != null))
      {
        emoteFontSizeInitial = EmoteText.Size;
      }
      // AltPanel is optional. Without it, or without a Text child, the extents and padding stay
      // zero.
      if (AltPanel != null)
      {
        var label = AltPanel.GetComponentInChildren<Text>();
        if (label != null)
        {
          var panel = AltPanel.RectTransform;
          var text = label.rectTransform;
          if (XDebug.Verify(panel != null && text != null))
          {
            altEmoteExtents = panel.sizeDelta;
            // Padding is the panel size minus the label size. For example, a panel of 200x60 with
            // a label of 180x40 gives a padding of 20x20.
            altEmotePadding = panel.sizeDelta - text.sizeDelta;
          }
        }
      }
    }


    // Init
    public void Init(Player player)
    {
      if (XDebug.Verify(player != null))
      {
        Player = player;
        Muted = false;

        // Setup add emote list
        if (player.IsLocal && EmoteList != null)
        {
          EmoteList.Reserve(EmoteClasses.Count);
          for (var i = 0; i < EmoteClasses.Count; i++)
          {
            // The first entry gets the label key "EmoteClass_Hello" and the value 0.
            EmoteList.AddItem(
              string.Format("EmoteClass_{0}", EmoteClasses[i].Key),
              i,
              true
            );
          }

          EmoteList.OnClick = OnClickItem;
        }
      }
    }


    // OnClickEmote
    public void OnClickEmote()
    {
      // Clicks are ignored unless the game is live. The same check guards mute.
      if (!GameController.Instance.IsLive) return;

      if (XDebug.Verify(EmoteList != null))
      {
        EmoteList.Toggle();
      }
    }


    // OnClickMute
    public void OnClickMute()
    {
      if (!GameController.Instance.IsLive) return;
      Muted = !Muted;
    }


    // getKeyFromValue: first int value to string emote key
    static string getKeyFromValue(int value)
    {
      if (!XDebug.Verify(value < EmoteClasses.Count))
      {
        // OnClickItem rejects the null key, so nothing is performed.
        return null;
      }

      return string.Format(
        "EmoteText_{0}",
        EmoteClasses[value].Key
      );
    }


    // getClassFromValue: first int value to second class enum
    static EmoteClass getClassFromValue(int value)
    {
      if (!XDebug.Verify(value < EmoteClasses.Count))
      {
        // A value past the end of the list falls back to Greeting.
        return EmoteClass.Greeting;
      }
      return EmoteClasses[value].Class;
    }


    // getKeyFromClass: emotes by class
    static string getKeyFromClass(EmoteClass emoteClass)
    {
      // The first entry with a matching class wins. GoodGame and PlayAgain are not in the list, so
      // they cannot be picked from it but can still be performed through the switch. Any other
      // unlisted class gives null.
      foreach (var item in EmoteClasses)
      {
        if (item.Class == emoteClass)
        {
          return string.Format("EmoteText_{0}", item.Key);
        }
      }

      switch (emoteClass)
      {
        case EmoteClass.GoodGame: return "EmoteText_GG";
        case EmoteClass.PlayAgain: return "EmoteText_PlayAgain";
      }

      return null;
    }


    // OnClickItem
    public void OnClickItem(XScrollListItem item)
    {
      // Hard hide
      if (XDebug.Verify(EmoteList != null))
      {
        EmoteList.Hide(false);
        if (XDebug.Verify(Player != null))
        {
          // Retrieve emote key and class, and emote
          var item_value = item.Value;
          // For example, value 3 gives "EmoteText_Thank" and the class Thanks.
          var emoteKey = getKeyFromValue(item_value);
          var emoteClass = getClassFromValue(item_value);
          if (XDebug.Verify(!string.IsNullOrEmpty(emoteKey)))
          {
            // Retrieve the correct weighted text
            var weightedIndex = Localization.GetWeightedIndex(emoteKey);
            if (XDebug.Verify(weightedIndex >= 0))
            {
              // enqueue emote event on local
              GamePerformer.Instance.Perform(new EmoteEvent(Player.Index, (int)emoteClass, weightedIndex), true);
            }
          }
        }
      }
    }


    // Perform: shows an emote from a class and weighted index
    public EmoteClass Perform(int emoteClass, int emoteIndex)
    {
      if (XDebug.Verify(Player != null))
      {
        // When muted, nothing is shown and the result falls through to Count.
        if (!Muted)
        {
          var key = getKeyFromClass((EmoteClass)emoteClass);
          if (XDebug.Verify(key != null))
          {
            Player.Emote(Localization.GetWeighted(key, emoteIndex),
              DisplayTime, FadeTime, FontSize, Color.white, null, null);
            return (EmoteClass)emoteClass;
          }
        }
      }
      // Count signals that no emote was shown, whether because of a missing player, muting or an
      // unknown class.
      return EmoteClass.Count;
    }
  }
}
