/*
 * Fills one match-history row from a MatchEntry, as seen by the viewing account me. SetData finds
 * the viewer's player index and alternates the row background. It shows either the two-player or
 * the four-player layout, fills opponent and partner names, portraits and rank, and sets the
 * result, age and watch button. The public static helpers build the same name, context menu,
 * portrait and rank from any PlayerEntryContext, so other panels can reuse them. Hover events go
 * to the owning PlayerProfileDetailsPanel, which SetData stores and later calls rely on.
 * PlayerEntryContext resolves mob portraits and names through WorldDatabase.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	////////////////////////////////////////////////////////////////////////////////////////////////
	
	public class MatchHistoryEntry : XPanel, IPointerEnterHandler, IPointerExitHandler
	{
		public Image       Background;
		public Image       Border;
		public Button      Watch;
		public Text        MatchType;
		public GameObject  OnePanel;
		public RawImage    Portrait;
		public Text        Player;
		public Text        Guild;
		public Text        Rank;
		public GameObject  TwoPanel;
		public RawImage    PortraitP;
		public Text        PlayerP;
		public RawImage    PortraitE1;
		public Text        PlayerE1;
		public RawImage    PortraitE2;
		public Text        PlayerE2;
		public Text        Age;
		public Text        Result;
		public Image       ResultIcon;
		
		public DBID        GameId       { get; private set; }

		public int         Index        { get; private set; }

		
		/// <summary>
		/// Owning panel, stored by SetData. It supplies colors and widths and receives clicks and
		/// hover events.
		/// </summary>
		private PlayerProfileDetailsPanel panel;
		
		public void SetData(PlayerProfileDetailsPanel panel, int index, DBID me, MatchEntry data, bool canReplay, bool showBorder = false)
		{
			// If data is invalid the row keeps whatever it showed before.
			if (!XDebug.Verify(data != null && data.Players != null && data.Players.Length > 0)) return;
			
			this.panel = panel;
			
			Index = index;
			
			GameId = data.GameId;
			
			if (XDebug.Verify(Background != null))
			{
				var c = Background.color;
				
				// Rows alternate: odd indexes get an opaque background and even ones a transparent
				// one; index 3 gives alpha 1, index 4 gives 0.
				c.a = index % 2 == 1 ? 1 : 0;
				
				Background.color = c;
			}
			
			if (XDebug.Verify(Border != null))
			{
				Border.gameObject.SetActive(showBorder);
			}
			
			bool isTwoHG = data.MatchType == BrisaTec.Ccg.MatchType.TwoHG;
			
			if (XDebug.Verify(OnePanel != null))
			{
				OnePanel.SetActive(!isTwoHG);
			}
			
			if (XDebug.Verify(TwoPanel != null))
			{
				TwoPanel.SetActive(isTwoHG);
			}
			
			int mei = Array.FindIndex(data.Players, ii => ii.Id == me);
			
			// If the viewer is not among the players, the row is drawn from the first player's
			// point of view.
			if (mei < 0) mei = 0;
			
			var matchType = data.MatchType;
			
			// Only a positive RP on the viewer promotes the label to Ranked. The
			// PlayerEntryContext constructors promote at RP >= 0.
			if (matchType == BrisaTec.Ccg.MatchType.Versus && data.Players[mei].RP > 0)
			{
				matchType = BrisaTec.Ccg.MatchType.Ranked;
			}
			
			if (XDebug.Verify(MatchType != null))
			{
				MatchType.text = getMatchTypeText(matchType);
			}
			
			if (isTwoHG)
			{
				if (XDebug.Verify(data.Players.Length == 4))
				{
					// Slots 0-1 form team 0 and slots 2-3 form team 1. The partner is the other
					// slot of the same team: mei 0→1, 1→0, 2→3, 3→2.
					int meTeam = mei / 2;
						
					int partner = meTeam == 0 ? 1 - mei : 5 - mei;
								
					setPlayer(PlayerP, PortraitP, null, data, partner);
									
					// The enemies are both slots of the other team: viewer on team 0 gets 2 and 3,
					// on team 1 gets 0 and 1.
					int enemy1 = meTeam == 0 ? 2 : 0;
					int enemy2 = enemy1 + 1;
								
					setPlayer(PlayerE1, PortraitE1, null, data, enemy1);
					setPlayer(PlayerE2, PortraitE2, null, data, enemy2);
				}
			}
			else if (XDebug.Verify(data.Players.Length == 2))
			{
				if (XDebug.Verify(Player != null && Guild != null))
				{
					Guild.gameObject.SetActive(false);
							
					var rect = Player.GetComponent<RectTransform>();

					if (XDebug.Verify(rect != null))
					{
						// With the guild label hidden, the name is widened to the panel's
						// LongNameWidth.
						rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, panel.LongNameWidth);
					}
				}
						
				// In a two-player match the opponent is the other slot: mei 0 gives 1, mei 1 gives
				// 0.
				int oth = 1 - mei;
							
				setPlayer(Player, Portrait, Rank, data, oth);
			}

			// Carries the possibly promoted match type, so the watch action gets the same type as
			// the label.
			var context = new MatchEntryContext(matchType, data.GameId, data.Result, data.Time);
			
			setResultAndAge(Result, Age, context);
			
			setWatch(Watch, context, me);
		}
		
		/// <summary>
		/// Wraps one player in a PlayerEntryContext and fills the name, portrait and optional rank.
		/// Without a panel the name colors fall back to yellow and white.
		/// </summary>
		private void setPlayer(Text text, RawImage pic, Text rank, MatchEntry data, int playerIndex)
		{
			if (!XDebug.Verify(data != null && data.Players != null && playerIndex >= 0 && playerIndex <= data.Players.Length)) return;
						
			var playerData = data.Players[playerIndex];
			
			var matchContext = new PlayerEntryContext(data.MatchType, data.GameId, data.Result, data.Time, playerData);
			
			if (XDebug.Verify(text != null))
			{
				var nameColor  = panel != null ? panel.MatchHistoryNameColor : Color.yellow;
				var hilightColor  = panel != null ? panel.MatchHistoryNameHighlightColor : Color.white;
				
				SetPlayerName(text, matchContext, onClickPlayer, nameColor, hilightColor);
			}
			
			if (XDebug.Verify(pic != null))
			{
				SetPlayerPortrait(pic, matchContext, onClickPlayer);
			}

			SetPlayerRank(rank, matchContext);
		}
		
		public static void SetPlayerName(Text text, PlayerEntryContext playerEntry, Action<PlayerEntryContext, RectTransform, PointerEventData> onClick, Color color, Color highlilightColor)
		{
			if (XDebug.Verify(text != null && playerEntry != null))
			{
				text.text = playerEntry.LocalizedName;
				
				text.color = color;
				
				SetContextMenu(text, playerEntry, onClick, color, highlilightColor);
			}
		}
		
		public static void SetContextMenu(Text text, PlayerEntryContext playerEntry, Action<PlayerEntryContext, RectTransform, PointerEventData> onClick, Color color, Color highlilightColor)
		{
			if (onClick != null)
			{
				// Handlers are wired only while the MainMenu2 scene singleton exists. Otherwise
				// they are cleared, so a reused text keeps no callbacks from an earlier row.
				var isRunning = SceneSingleton<MainMenu2>.IsInstantiated;
				var nameText = text as NestedScrollText;
				
				if (XDebug.Verify(nameText != null))
				{
					// compensate for this being nested inside a scroll list (this needs its own pointer handlers and raycastTarget)
					// or else either this text or the scroll will handle it
					
					nameText.raycastTarget = isRunning;

					if (isRunning)
					{
						// The lambdas capture text and both colors, so hover swaps between the
						// colors given at setup time.
						nameText.onPointerEnter = data => text.color = highlilightColor;
						nameText.onPointerExit = data => text.color = color;
						nameText.onPointerClick = data =>
						{
							// The clicked text's RectTransform is passed so the handler can
							// position whatever it opens.
							onClick(playerEntry, text.GetComponent<RectTransform>(), data);
						};
					}
					else
					{
						nameText.onPointerEnter = null;
						nameText.onPointerExit = null;
						nameText.onPointerClick = null;
					}
				}
			}
		}
		
		private void onClickPlayer(PlayerEntryContext playerEntry, RectTransform clickedTransform, PointerEventData data)
		{
			// InputNormalizer decides which clicks count as context clicks; all other clicks are
			// ignored.
			if (InputNormalizer.IsContextButtonClicked(data))
			{
				if (XDebug.Verify(panel != null))
				{
					panel.OnClickMatchHistoryPlayer(playerEntry, clickedTransform, data);
				}
			}
		}

		public static void SetPlayerPortrait(RawImage rawImage, PlayerEntryContext playerEntry, Action<PlayerEntryContext, RectTransform, PointerEventData> onClick)
		{
			if (XDebug.Verify(rawImage != null && playerEntry != null))
			{
				// Portrait gives a mob's database portrait when one exists. If loading fails, the
				// previous texture stays.
				var pic = CardUtil.LoadTexture(playerEntry.Portrait);
				
				if (XDebug.Verify(pic != null))
				{
					rawImage.texture = pic;
				}
			}
		}
		
		/// <summary>
		/// A null rank text is allowed and skipped, which is how the four-player layout shows no
		/// rank.
		/// </summary>
		public static void SetPlayerRank(Text rank, PlayerEntryContext playerEntry)
		{
			if (rank != null)
			{
				if (XDebug.Verify(playerEntry != null))
				{
					Color rankTextColor;
					string rankCode;
					
					// A negative RP gives an empty code in gray. RP 0 or more is mapped to a tier
					// and level by Ranking.
					if (playerEntry.RP >= 0)
					{
						var rankTier = Ranking.GetRankTierFromRP(playerEntry.RP);
						var rankLevel = Ranking.GetRankLevelFromRP(playerEntry.RP);
						
						rankTextColor = Ranking.GetRankColor(rankTier);
						rankCode = Ranking.GetRankCode(rankTier, rankLevel);
					}
					else
					{
						rankTextColor = Color.gray;
						rankCode = "";
					}
					
					rank.text = rankCode;
					rank.color = rankTextColor;
				}
			}
		}

		private void setResultAndAge(Text result, Text age, MatchEntryContext matchEntry)
		{
			if (XDebug.Verify(Result != null && Age != null))
			{
				// Int32.MinValue marks a match still in progress: a dash in yellow plus the
				// localized in-progress label instead of an age.
				if (matchEntry.Result == Int32.MinValue)
				{
					result.text = "—";
					result.color = Color.yellow;
					
					age.text = Localization.Get("inprogress");
					age.color = panel.GrayText;
				}
				else
				{
					if (matchEntry.Result == 0)
					{
						result.text = "—";
						result.color = panel.TieTextColor;
					}
					else if (matchEntry.Result <= -10000)
					{
						result.text = Localization.Get("loseResult");
						result.color = panel.LoseTextColor;
					}
					else if (matchEntry.Result >= 10000)
					{
						result.text = Localization.Get("winResult");
						result.color = panel.WinTextColor;
					}
					else
					{
						// Sign plus absolute tenths: 37 gives "+3.7" and -125 gives "-12.5", since
						// -125/10 is -12 and -125%10 is -5.
						result.text = $"{(matchEntry.Result > 0 ? "+" : "-")}{XMath.Abs(matchEntry.Result/10)}.{XMath.Abs(matchEntry.Result%10)}";
						Result.color = matchEntry.Result > 0 ? panel.WinTextColor : panel.LoseTextColor;
					}

					age.text = RankedPanel.getAgeString(matchEntry.Time);
					age.color = panel.GrayText;
				}
			}
		}
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (XDebug.Verify(panel != null))
			{
				panel.OnPointerEnter(this, eventData);
			}
		}
		
		public void OnPointerExit(PointerEventData eventData)
		{
			if (XDebug.Verify(panel != null))
			{
				panel.OnPointerExit(this, eventData);
			}
		}

		private void setWatch(Button watchButton, MatchEntryContext matchEntry, DBID me)
		{
			if (XDebug.Verify(watchButton != null))
			{
				// Watching is offered only for a valid game id while MainMenu2 exists; otherwise
				// the button shows its gray disabled color.
				bool watch = matchEntry.GameId != DBID.Invalid && SceneSingleton<MainMenu2>.IsInstantiated;

				var colors = Watch.colors;
				colors.normalColor = Color.yellow;
				colors.disabledColor = Color.gray;
				Watch.colors = colors;
				Watch.interactable = watch;
				// Rows are reused, so old listeners are removed before adding one, to avoid firing
				// several watch requests.
				Watch.onClick.RemoveAllListeners();
				
				Watch.onClick.AddListener(() =>
				{
					if (XDebug.Verify(isActiveAndEnabled && panel != null))
					{
						// Disabled right after the click to block repeat requests until SetData
						// runs again.
						Watch.interactable = false;

						panel.OnClickContextWatch(matchEntry, me);
					}  
				});
			}
		}
		
		/// <summary>
		/// Short code for the match-type column; any type not listed gives "?".
		/// </summary>
		private string getMatchTypeText(MatchType matchType)
		{
			switch (matchType)
			{
				case BrisaTec.Ccg.MatchType.Demo:
					return "D";
				case BrisaTec.Ccg.MatchType.Story:
					return "S";
				case BrisaTec.Ccg.MatchType.Practice:
					return "PR";
				case BrisaTec.Ccg.MatchType.Brawl:
					return "BR";
				case BrisaTec.Ccg.MatchType.Gauntlet:
					return "G";
				case BrisaTec.Ccg.MatchType.Versus:
					return "Vs";
				case BrisaTec.Ccg.MatchType.Ranked:
					return "RK";
				case BrisaTec.Ccg.MatchType.Arena:
					return "A";
				case BrisaTec.Ccg.MatchType.TwoHG:
					return "2v2";
				case BrisaTec.Ccg.MatchType.Puzzle:
					return "PZ";
				case BrisaTec.Ccg.MatchType.Trials:
					return "TR";
				case BrisaTec.Ccg.MatchType.Tourney:
					return "T";
				default:
					return "?";
			}
		}
	}

	/// <summary>
	/// Match-level values passed to the panel's watch and player-click handlers.
	/// </summary>
	public class MatchEntryContext
	{
		public MatchType MatchType;
		public DBID GameId;
		public int Result;
		public DateTime Time;
		
		public MatchEntryContext(MatchType matchType, DBID gameId, int result, DateTime time)
		{
			MatchType = matchType;
			GameId = gameId;
			Result = result;
			Time = time;
		}
	}
	
	/// <summary>
	/// Adds one player's identity and RP to the match values; the constructors accept either a
	/// match player or a ladder entry.
	/// </summary>
	public class PlayerEntryContext : MatchEntryContext
	{
		public string Name;
		public DBID Id;
		public GUID Pic;
		public int RP;
		
		public PlayerEntryContext(MatchType matchType, DBID matchId, int matchResult, DateTime time, BaseMatchEntry.Player player) 
			: base(matchType, matchId, matchResult, time)
		{
			// A Versus match is relabeled Ranked when this player has any non-negative RP.
			if (matchType == MatchType.Versus && player.RP >= 0)
			{
				MatchType = MatchType.Ranked;
			}
			
			Name = player.Name;
			Id = player.Id;
			Pic = player.Pic;
			RP = player.RP;
		}		
		
		/// <summary>
		/// Ladder rows have no match, so they use Ranked, an invalid game id, result 0, and the
		/// entry's Last time.
		/// </summary>
		public PlayerEntryContext(LeagueInfo.LadderEntry player) 
			: base(MatchType.Ranked, DBID.Invalid, 0, player.Last)
		{
			Name = player.Name;
			Id = player.Id;
			Pic = player.Pic;
			RP = player.RP;
		}		
		
		public PlayerEntryContext(MatchType matchType, DBID matchId, int matchResult, DateTime time, LeagueInfo.LadderEntry player) 
			: base(matchType, matchId, matchResult, time)
		{
			if (matchType == MatchType.Versus && player.RP >= 0)
			{
				MatchType = MatchType.Ranked;
			}
			
			Name = player.Name;
			Id = player.Id;
			Pic = player.Pic;
			RP = player.RP;
		}
		
		/// <summary>
		/// Bare account context with MatchType.None and no game.
		/// </summary>
		public PlayerEntryContext(DBID accountId, string name, GUID pic, int rp, DateTime time) 
			: base(MatchType.None, DBID.Invalid, 0, time)
		{
			Id = accountId;
			Name = name;
			Pic = pic;
			RP = rp;
		}
		
		public bool IsMob => Id.IsMob;

		/// <summary>
		/// For a mob with a database entry this is the entry's portrait; otherwise it is Pic
		/// unchanged.
		/// </summary>
		public GUID Portrait
		{
			get
			{
				if (IsMob)
				{
					var npc = WorldDatabase.Instance.TryGetMob(Pic);
					
					if (npc != null)
					{
						return npc.portrait;
					}
				}
						
				return Pic;
			}
		}

		/// <summary>
		/// Pic is returned only when Pic resolves to a known mob; otherwise GUID.Invalid.
		/// </summary>
		public GUID MobGuid
		{
			get
			{
				if (IsMob)
				{
					var npc = WorldDatabase.Instance.TryGetMob(Pic);
						
					if (npc != null)
					{
						return Pic;
					}
				}

				return GUID.Invalid;
			}
		}
		
		/// <summary>
		/// Tries the mob's localized name key first, then Name, and returns an empty string instead
		/// of null.
		/// </summary>
		public string LocalizedName
		{
			get
			{
				if (IsMob)
				{
					var npc = WorldDatabase.Instance.TryGetMob(Pic);

					if (npc != null && npc.NameKey != null)
					{
						return Localization.Get(npc.NameKey);
					}
				}
			
				if (Name != null)
				{
					return Name;
				}

				return "";
			}
		}
	}
}
