/*
 * Shows one modal dialog for a deck: its summary slug, its win/loss/tie and streak records for
 * four game modes, and its last-played and last-modified times. InstantiateAndShow creates the
 * single instance from the prefab on first use and wires the close button. Every call then sets
 * the deck and refreshes each label. Showing registers with ModalStates a delegate that hides the
 * panel and then deactivates the object. The clear button asks the client controller to wipe the
 * deck's record and refreshes the labels when the callback runs.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;


namespace BrisaTec.Ccg
{
  public class DeckStatsDialog : MonoBehaviour
  {
    // -- Fields --

    // Public
    public XPanel Panel;
    public GameObject DeckSlugContainer;
    public Text CasualVsAiWLT;
    public Text CasualVsHuWLT;
    public Text RankedVsAiWLT;
    public Text RankedVsHuWLT;
    public Text CasualVsAiStrk;
    public Text CasualVsHuStrk;
    public Text RankedVsAiStrk;
    public Text RankedVsHuStrk;
    public Text LastPlayed;
    public Text LastModified;
    public ProxyButton ClearButton;
    public ProxyButton CloseButton;

    public Color LegalDeckNameColor;
    public Color InvalidDeckNameColor;

    public Material LegalDeckArtMaterial;
    public Material InvalidDeckArtMaterial;

    // Private
    DeckSlug deckSlug;

    // Singleton
    public static DeckStatsDialog instance;
    public static DeckStatsDialog Instance { get { return instance; } }
    public static bool IsInstantiated { get { return Instance != null; } }


    // -- Properties --

    public Deck Deck { get; private set; }


    // -- Methods --

    //  Init
    void Awake()
    {
      if (XDebug.Verify(DeckSlugContainer != null))
      {
        // The slug is looked up once, before any show. If it is missing, updateStats skips the
        // slug and still fills the record and time labels.
        deckSlug = DeckSlugContainer.gameObject.GetComponentInChildrenCreateProxies<DeckSlug>();
      }
    }


    // Instantiate & Show
    public static bool InstantiateAndShow(DeckStatsDialog prefab, bool immediate,
      Deck deck)
    {
      // Only the first call uses the prefab. Later calls reuse the existing instance and just show
      // it with the new deck.
      if (!IsInstantiated)
      {
        instance = Instantiate<DeckStatsDialog>(prefab, null, false);
        instance.initialize();
      }

      Instance.show(deck, immediate);
      // The result is true on every path.
      return true;
    }


    //  Init
    void initialize()
    {
      // Click handlers
      ProxyButton.VerifySetButtonActive(CloseButton, true);
      ProxyButton.VerifySetButtonClickHandler(CloseButton, onClickClose);
    }


    //  Show
    void show(Deck deck, bool immediate)
    {
      // Active Self
      this.SetGameObjectActive(true);

      this.Deck = deck;
      updateStats();

      if (XDebug.Verify(Panel != null))
      {
        // Closing does not hide the panel directly: onClickClose clears this modal state. The
        // delegate hides the panel and passes onHide as the callback that deactivates the object.
        ModalStates.Instance.Set(ModalState.DeckStatsDialog, this, delegate
        {
          Panel.Hide(onHide, false);
        });
        Panel.Show(immediate);
      }
    }


    // onHide
    void onHide()
    {
      this.SetGameObjectActive(false);
    }

    // updateStats
    void updateStats()
    {
      if (!XDebug.Verify(Deck != null))
      {
        return;
      }

      // Init slug
      if (XDebug.Verify(deckSlug != null))
      {
        // A phantom deck is drawn with the invalid colour and material even when it is standard
        // legal.
        var isLegal = Deck.IsStandardLegal && !Deck.IsPhantom;
        Color nameColor = isLegal ? LegalDeckNameColor : InvalidDeckNameColor;
        Material artMat = isLegal ? LegalDeckArtMaterial : InvalidDeckArtMaterial;
        deckSlug.Init(null, Deck.Dbid, Deck.Name, nameColor, Deck.Art,
          artMat, Deck.PathPlayerModifier, Deck.PowerPlayerModifier,
          Deck.CardColorFlags
        );
      }

      // Update W/L/T and streak records
      bool isAnyValid = false;
      // The non-short-circuit |= makes every mode's labels update. The result is true if any one
      // mode has a non-zero record.
      isAnyValid |= initRecord(CompactGameMode.CAi, CasualVsAiWLT, CasualVsAiStrk);
      isAnyValid |= initRecord(CompactGameMode.CHu, CasualVsHuWLT, CasualVsHuStrk);
      isAnyValid |= initRecord(CompactGameMode.RAi, RankedVsAiWLT, RankedVsAiStrk);
      isAnyValid |= initRecord(CompactGameMode.RHu, RankedVsHuWLT, RankedVsHuStrk);

      // Update time
      initTime(LastPlayed, Deck.LastUsed);
      initTime(LastModified, Deck.LastModified);

      // Init clear button
      ProxyButton.VerifySetButtonInteractable(ClearButton, isAnyValid);
      // The handler is reassigned on each refresh, including the refresh that follows a clear.
      ProxyButton.VerifySetButtonClickHandler(ClearButton, onClickClearRecord);
    }

    // initRecord
    bool initRecord(CompactGameMode cgm, Text wlt, Text strk)
    {
      // A record counts as valid only when it exists and has at least one win, loss or tie.
      var isValid = true;
      WinLossTie wlr = null;
      if (XDebug.Verify(Deck != null) && Deck.Record != null)
      {
        Deck.Record.TryGetValue(cgm, out wlr);
      }
      if (wlr == null)
      {
        // A missing record is replaced by a fresh WinLossTie, so the labels still get text.
        wlr = new WinLossTie();
        isValid = false;
      }
      else if (wlr.W == 0u && wlr.L == 0u && wlr.T == 0u)
      {
        isValid = false;
      }
      if (XDebug.Verify(wlt != null))
      {
        wlt.text = Localization.GetFormatted(
          "DeckStatsWLT", wlr.W, wlr.L, wlr.T
        );
      }
      if (XDebug.Verify(strk != null))
      {
        strk.text = Localization.GetFormatted(
          "DeckStatsStreak", wlr.S, wlr.mS
        );
      }
      return isValid;
    }

    // initTime
    void initTime(Text label, long sec)
    {
      if (XDebug.Verify(label != null))
      {
        // Server t=0 is 1970
        label.text = sec < 100 ? "-" : Localization.GetFormatted(
          "DeckStatsDateLong", XTime.TimestampSecondsToDateTime(sec)
        );
      }
    }


    // PROXY: onClickClose
    void onClickClose()
    {
      if (XDebug.Verify(Panel != null))
      {
        ModalStates.Instance.Clear(ModalState.DeckStatsDialog, null);
      }
    }


    // onClickClearRecord
    void onClickClearRecord()
    {
      // The button is disabled right away. It is enabled again only by updateStats in the
      // callback, and only if some mode still has a non-zero record. If the check below fails, it
      // stays disabled.
      ProxyButton.VerifySetButtonInteractable(ClearButton, false);

      if (!XDebug.Verify(Deck != null && Deck.Dbid != DBID.Invalid))
      {
        return;
      }

      GlobalSingleton<ClientController>.Instance.ClearDeckRecord(Deck,
        delegate (DBID dbid)
        {
          // The deck manager's stats are refreshed only when that panel exists. This dialog is
          // then redrawn from the deck.
          if (XBandPanel<DeckManager>.IsInstantiated)
          {
            XBandPanel<DeckManager>.Instance.UpdateDeckStats();
          }
          updateStats();
        }
      );
    }
  }
}
