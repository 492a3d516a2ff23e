/*
 * Shows one recorded game action as a tile in a history strip and answers questions about that
 * action for its owning VisualHistory. Init takes a clone of the game as a snapshot, stores the
 * actor, player index and action, and fills the art, icon and bar images. Captions, spell and
 * ability targets, and attack defenders are all computed on demand from that snapshot. Some of
 * these re-run the action on a further clone through GameSimulator to read the state after it,
 * such as stealth reveal or the opposing player's health. Pointer events are forwarded to the
 * VisualHistory given to Init, so Init must run before any of them.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class VisualHistoryTile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		/// <summary>
		/// Strip sprite, set from Init's bar argument.
		/// </summary>
		public Image                 Bar;
		/// <summary>
		/// Action icon; Init hides its GameObject when no icon sprite is passed.
		/// </summary>
		public Image                 Icon;
		/// <summary>
		/// Receives the actor's mini art, or its square art when there is no mini.
		/// </summary>
		public RawImage              Art;
		/// <summary>
		/// Init switches this on, so each tile starts its toggle lerp once it is set up.
		/// </summary>
		public LerpToggleBase        Lerp;

		/// <summary>
		/// Backing field of SGame; it holds Init's clone, so later changes to the live game do not
		/// alter this tile. Every query below returns null or an empty caption while it is null.
		/// </summary>
		[System.NonSerialized] private SGame                sgame;
		/// <summary>
		/// Owner that receives this tile's pointer enter, exit and click events; it is only
		/// assigned in Init.
		/// </summary>
		private                        VisualHistory        visualHistory;

		public GameAction Action { get; set; }

		/// <summary>
		/// Rebuilt on every read, and this may clone and simulate the game each time, so callers
		/// should cache the result rather than read it in a loop.
		/// </summary>
		public string Text
		{
			get { return generateCaption(); }
		}

		public SGame SGame
		{
			get => sgame;
			private set => sgame = value;
		}
		public ISEntity SActor    { get; private set; }

		public int PlayerIdx { get; private set; }

		public bool HasTarget
		{
			get { return Action.TargetCount > 0; }
		}

		public bool SimulateAction { get; private set; }

		/// <summary>
		/// Prefers the entity passed to Init. Otherwise it looks up the action's actor in the
		/// snapshot, and returns null when there is no snapshot or the actor id is IID.Invalid.
		/// </summary>
		public ISEntity Actor
		{
			get
			{
				if (SActor != null)
				{
					return SActor;
				}

				if (sgame == null || Action.actor.iid == IID.Invalid)
				{
					return null;
				}

				ISEntity entity = sgame.GetEntity(Action.actor.iid);

				XDebug.Verify((entity != null));

				return entity;
			}
		}

		/// <summary>
		/// Resolves only the first target; it returns null when there is no snapshot or the action
		/// has no targets.
		/// </summary>
		public ISEntity Target
		{
			get
			{
				if (!XDebug.Verify(sgame != null && Action.TargetCount > 0))
				{
					return null;
				}

				ISEntity entity = sgame.GetEntity(Action.targets[0].iid);

				XDebug.Verify((entity != null));

				return entity;
			}
		}

		/// <summary>
		/// True when the actor's card is still revealed to the local player after the action runs.
		/// Without simulation it is always true, and it is also true when the actor cannot be found
		/// or has no SCard.
		/// </summary>
		private bool isSActorPostRevealedStealthToLocalPlayer
		{
			get
			{
				if (!SimulateAction)
				{
					return true;
				}

				// The actor is looked up in the clone before ApplyAction, so its object is the one
				// the simulated action then changes, and its revealedStealth shows the post-action
				// state.
				SGame   sgameSim = SGame.Clone(true, false, -1, true);
				ISEntity sactor = sgameSim.GetEntity(Actor.Iid);

				GameSimulator.ApplyAction(sgameSim, PlayerIdx, Action, false, null);

				return sactor == null || sactor.SCard == null || Player.IsRevealedToLocalPlayer(sactor.SCard.revealedStealth);
			}
		}

		/// <summary>
		/// Returns false and leaves the images unset when the game is null, no actor can be
		/// resolved, Art is unassigned, no card data is found, or the card has neither mini nor
		/// square art. Missing Icon, Bar or Lerp references are only verified and skipped.
		/// </summary>
		public bool Init(VisualHistory visualHistory, SGame sgame, ISEntity sactor, int playerIdx, Sprite bar, Sprite icon, GameAction action, bool simulateAction)
		{
            if (!XDebug.Verify(sgame != null))
			{
				return false;
			}

			this.visualHistory = visualHistory;

			PlayerIdx = playerIdx;
			// Cloned so later captions and simulations run against the state when the tile was
			// made. IsPopulateOnReload is turned off on the copy.
			SGame = sgame.Clone(true, false, -1, true);
			SGame.IsPopulateOnReload = false;
			SActor = sactor;
			Action = action;
			SimulateAction = simulateAction;

			// Falls back to the passed entity when Actor cannot resolve the action's actor from
			// the snapshot.
			ISEntity actor = Actor ?? sactor;

			if (actor == null)
			{
				return false;
			}

			if (!XDebug.Verify(Art != null))
			{
				return false;
			}

            // An actor whose stealth stays hidden after the action shows the generic stealth
            // creature art, so the tile does not reveal the hidden card.
            CardData card = isSActorPostRevealedStealthToLocalPlayer ? MTSingleton<CardDatabase>.Instance.GetCardData(actor.CardGuid) : MTSingleton<CardDatabase>.Instance.StealthCreatureCardData;

			if (!XDebug.Verify(card != null))
			{
				return false;
			}

			GUID mini = card.mini != GUID.Invalid ? card.mini : card.square;

			if (!XDebug.Verify(mini.IsValid))
			{
				XDebug.LogWarning("Failed to find mini or square framing for {0}", card);

				return false;
			}

			Texture2D art = CardUtil.LoadTexture(mini);

			Art.texture = art;
			Art.uvRect = ArtDatabase.Instance.GetUVRect(mini, art, 1);

			if (XDebug.Verify(Icon != null))
			{
				if (icon != null)
				{
					Icon.SetGameObjectActive(true);
					Icon.sprite = icon;
				}
				else
				{
					Icon.SetGameObjectActive(false);
				}
			}

			if (XDebug.Verify(Bar != null))
			{
				Bar.sprite = bar;
			}

			if (XDebug.Verify(Lerp != null))
			{
				Lerp.IsOn = true;
			}

			return true;
		}

		/// <summary>
		/// Places the tile horizontally within its parent; the y value is always reset to 0.
		/// </summary>
		public void SetPosition(float x)
		{
            RectTransform rectTransform = GetComponent<RectTransform>();

			if (XDebug.Verify(rectTransform != null))
			{
				rectTransform.anchoredPosition = new Vector3(x, 0, 0);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (!XDebug.Verify(visualHistory != null))
			{
				return;
			}

			visualHistory.OnPointerEnter(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			// Exit events can arrive after the game has ended, so they are dropped once
			// GameController reports the game is no longer valid.
			if (!GameController.IsGameValid)
			{
				return;
			}

			if (!XDebug.Verify(visualHistory != null))
			{
				return;
			}

			visualHistory.OnPointerExit(this);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!XDebug.Verify(visualHistory != null))
			{
				return;
			}

			visualHistory.OnPointerClick(this);
		}

		/// <summary>
		/// Gives the target of a spell cast or pillage only when the spell's cast ability uses the
		/// cast_avo history format and the action has a target. Any other case returns null.
		/// </summary>
		public ISEntity GetSpellTarget()
		{
			if (!XDebug.Verify(sgame != null && (Action.type == GameAction.Type.CastSpell || Action.type == GameAction.Type.CastSpellOutOfTurn || Action.type == GameAction.Type.Pillage)))
			{
				return null;
			}

			SCard scard = sgame.GetEntity<SCard>(Action.actor.iid);

			if (!XDebug.Verify(scard != null && scard.HasCard))
			{
				return null;
			}

			// A card without a cast-spell or item trigger has no cast ability to read, so it
			// returns null without a verify failure.
			Trigger castSpellTrigger;
			if (!scard.CardData.TryGetCastSpellOrItemTrigger(out castSpellTrigger))
			{
				return null;
			}

			CardAbilityData cadata = SAbilities.GetFirstAbilityWithTrigger(scard, castSpellTrigger);

			if (!XDebug.Verify(cadata != null))
			{
				return null;
			}

			if (cadata.HistoryFormat != HistoryFormat.cast_avo || Action.TargetCount <= 0)
			{
				return null;
			}
			return sgame.GetEntity(Action.Target.iid);
		}

		/// <summary>
		/// value0 on the action is the index into the actor's ability array. isEnergyAction is
		/// decided from that ability's cost before the history format is checked, so it can be true
		/// even when null is returned.
		/// </summary>
		public ISEntity GetActivateAbilityTarget(out bool isEnergyAction)
		{
			isEnergyAction = false;

			if (!XDebug.Verify(sgame != null && (Action.type == GameAction.Type.ActivateAbility || Action.type == GameAction.Type.ActivateTriggeredAbility)))
			{
				return null;
			}

			// Falls back to the entity passed to Init when the actor is no longer in the snapshot.
			ISEntity sentity = sgame.GetEntity(Action.actor.iid) ?? SActor;

			if (!XDebug.Verify(sentity != null))
			{
				return null;
			}

			SCardAbility[] scas = sentity.Abilities.GetAbilities(sentity.CardData);
			if (!XDebug.Verify(scas != null && Action.value0 < scas.Length))
			{
				return null;
			}

			SCardAbility sca = scas[Action.value0];

			if (!XDebug.Verify(sca != null))
			{
				return null;
			}

			CardAbilityData cad = scas[Action.value0].Data;

			if (!XDebug.Verify(cad != null))
			{
				return null;
			}

			SCardAbilityCost cost = sca.Cost;
			if (sca.Cost != null)
			{
				if (cost.costEnergyAction || cost.costEnergy != 0)
				{
					isEnergyAction = true;
				}
			}

			// Only act_avo and act_ao formats name a target; local_* and other formats return null
			// here.
			if (cad.HistoryFormat != HistoryFormat.act_avo && cad.HistoryFormat != HistoryFormat.act_ao)
			{
				return null;
			}

			if (Action.TargetCount <= 0)
			{
				return null;
			}

			ISEntity starget = sgame.GetEntity(Action.Target.iid);

			if (starget != null)
			{
				// Only cards, creatures, lane enchantments, players, player modifiers and brands
				// count as targets; lanes, slots, relics and other kinds are dropped.
				switch (starget.ActionTargetType)
				{
					case ActionTarget.Type.Card:
					case ActionTarget.Type.Creature:
					case ActionTarget.Type.LaneEnchantment:
					case ActionTarget.Type.Player:
					case ActionTarget.Type.PlayerModifier:
					case ActionTarget.Type.Brand:
						break;

					default:
						starget = null;
						break;
				}
			}

			return starget;
		}

		/// <summary>
		/// Returns null rather than an empty list when there are no defenders. A trident attack
		/// covers the opposing creatures in the attacker's lane and the two next to it. Other
		/// attacks use the single target, and the opposing player is added when the target is not a
		/// player and the player's health changes.
		/// </summary>
		public List<ISEntity> GetAttackDefenders()
		{
			if (!XDebug.Verify(sgame != null && Action.type == GameAction.Type.Attack))
			{
				return null;
			}

			SCreature attacker = sgame.GetEntity<SCreature>(Action.actor.iid);

			if (!XDebug.Verify(attacker != null && attacker.HasCard))
			{
				return null;
			}

			List<ISEntity> sdefenders = null;

			if (attacker.HasEffectFlag(CardEffectFlag.TridentAttack))
			{
				STeam opposingTeam = sgame.GetOpposingTeamFromPlayerIndex(PlayerIdx);

				if (!XDebug.Verify(opposingTeam != null))
				{
					return null;
				}

				// Scans Lane-1 through Lane+1. For an attacker in lane 0 the indices are -1, 0 and
				// 1, and IsValidIdx skips -1.
				for (int laneIdx = attacker.Lane - 1; laneIdx < attacker.Lane + 2; ++laneIdx)
				{
					if (opposingTeam.lanes.IsValidIdx(laneIdx))
					{
						SCreature sdefender = opposingTeam.GetCreatureFromLane(laneIdx);

						if (sdefender != null)
						{
							XList.GetAndCreateIfNull(ref sdefenders).Add(sdefender);
						}
					}
				}

				addDefendingPlayer(attacker, ref sdefenders);
			}
			else
			{
				ISEntity sdefender = sgame.GetEntity(Action.Target.iid);

				if (sdefender != null)
				{
					XList.GetAndCreateIfNull(ref sdefenders).Add(sdefender);

					if (sdefender.ActionTargetType != ActionTarget.Type.Player)
					{
						addDefendingPlayer(attacker, ref sdefenders);
					}
				}
			}

			return sdefenders != null && sdefenders.Count > 0 ? sdefenders : null;
		}

		/// <summary>
		/// Adds the opposing player only when simulating the action changes that player's health.
		/// The entry added is the player taken from the snapshot before the action.
		/// </summary>
		private void addDefendingPlayer(SCreature attacker, ref List<ISEntity> defenders)
		{
			SGame sgamePre = SGame;
			SGame sgamePost = GetResultingGame();

			if (!XDebug.Verify(sgamePre != null && sgamePost != null))
			{
				return;
			}

			SPlayer spre = sgamePre.GetOppositePlayer(PlayerIdx);
			SPlayer spost = sgamePost.GetOppositePlayer(PlayerIdx);

			if (!XDebug.Verify(spre != null && spost != null))
			{
				return;
			}

			if (spre.CurHealth != spost.CurHealth)
			{
				XList.GetAndCreateIfNull(ref defenders).Add(spre);
			}
		}

		/// <summary>
		/// Returns a new clone of the snapshot with the action applied, or null when there is no
		/// snapshot or ApplyAction returns an error string.
		/// </summary>
		public SGame GetResultingGame()
		{
			if (sgame == null)
			{
				return null;
			}

			SGame sgamePost = sgame.Clone(true, false, -1, true);

			if (GameSimulator.ApplyAction(sgamePost, PlayerIdx, Action, false, null) != null)
			{
				return null;
			}

			return sgamePost;
		}

		/// <summary>
		/// Chooses a localized caption key from the action type and fills it with player, card or
		/// target names. Any failed check returns the empty string, and action types not listed
		/// also give an empty caption.
		/// </summary>
		private string generateCaption()
		{
			string text = "";

			if (!XDebug.Verify(sgame != null))
			{
				return text;
			}

			SPlayer player = sgame.GetPlayer(PlayerIdx);

			if (!XDebug.Verify(player != null))
			{
				return text;
			}

			switch (Action.type)
			{
				case GameAction.Type.Burn:
				{
						SCard scard = player.GetCardFromIid(sgame, Action.actor.iid);
						if (!XDebug.Verify(scard != null && scard.HasCard))
						{
							return text;
						}
						text = Localization.GetFormatted("Burn_AV", player.Name, Localization.Get(scard.Name));
						break;
					}

				case GameAction.Type.CastSpell:
				case GameAction.Type.CastSpellOutOfTurn:
				{
						SCard scard = player.GetCardFromIid(sgame, Action.actor.iid);
						if (!XDebug.Verify(scard != null && scard.HasCard))
						{
							return text;
						}
						Trigger castSpellTrigger;
						if (!scard.CardData.TryGetCastSpellOrItemTrigger(out castSpellTrigger))
						{
							return text;
						}
						CardAbilityData cadata = SAbilities.GetFirstAbilityWithTrigger(scard, castSpellTrigger);
						if (!XDebug.Verify(cadata != null))
						{
							return text;
						}
						string name = Localization.Get(scard.Name);

						// A cast_avo spell with no target falls through to the plain Cast_AV
						// caption.
						if (cadata.HistoryFormat == HistoryFormat.cast_avo)
						{

							if (Action.TargetCount > 0)
							{
								string targetName = getDisplayNames(Action.Target)[0];
								text = Localization.GetFormatted("Cast_AVO", player.Name, name, targetName);
								break;
							}
						}
						text = Localization.GetFormatted("Cast_AV", player.Name, name);
						break;
					}

				case GameAction.Type.CastArtifact:
				case GameAction.Type.Summon:
				case GameAction.Type.EnchantLane:
				case GameAction.Type.CastArtifactOutOfTurn:
				case GameAction.Type.SummonOutOfTurn:
				case GameAction.Type.EnchantLaneOutOfTurn:
				{
					SCard scard = player.GetCardFromIid(sgame, Action.actor.iid);

					if (!XDebug.Verify(scard != null))
					{
						return text;
					}

					string cardDisplayName = scard.Name;

					// Play actions whose card stays hidden by stealth after the action show the
					// stealth creature's name instead of the real card.
					if (!isSActorPostRevealedStealthToLocalPlayer)
					{
						cardDisplayName = MTSingleton<CardDatabase>.Instance.StealthCreatureCardData.name;
					}

					text = Localization.GetFormatted("Play_AV", player.Name, Localization.Get(cardDisplayName));

					break;
				}

				case GameAction.Type.Attack:
				{
					List<string> names = getDisplayNames(Action.actor, Action.Target);

					SCreature creature = sgame.GetEntity<SCreature>(Action.actor.iid);
					// names[0] is null when the actor creature has no card. Trident attacks hit
					// several defenders, so their caption names only the attacker.
					if (names[0] == null || !XDebug.Verify(creature != null && creature.HasCard))
					{
						return text;
					}
					if (creature.HasEffectFlag(CardEffectFlag.TridentAttack))
					{
						text = Localization.GetFormatted("Attack_AV", names[0]);
					}
					else
					{
						text = Localization.GetFormatted("Attack_AVO", names[0], names[1]);
					}
					break;
				}

				case GameAction.Type.ActivateAbility:
				case GameAction.Type.ActivateTriggeredAbility:
				{
					ISEntity smgEntity = sgame.GetEntity(Action.actor.iid);
					if (smgEntity == null || !XDebug.Verify(smgEntity.HasCard))
					{
						return text;
					}

					SCardAbility[] scas = smgEntity.Abilities.GetAbilities(smgEntity.CardData);

					// Stays none when value0 is out of range, which leads to the warning below and
					// the plain Activate_AV key.
					HistoryFormat historyFormat = HistoryFormat.none;
					if (Action.value0 < scas.Length)
					{
						CardAbilityData cadata = scas[Action.value0].Data;
						if (XDebug.Verify(cadata != null))
						{
							historyFormat = cadata.HistoryFormat;
						}
					}

					switch (historyFormat)
					{
						case HistoryFormat.local_act_avo:
						case HistoryFormat.local_act_av:
						case HistoryFormat.local_act_ao:
						case HistoryFormat.local_act_ult:
						{
							int            localPlayerIdx = GameController.Instance.LocalPlayer.Index;
							Relation       relation       = GameController.Instance.GetRelation(localPlayerIdx, PlayerIdx);
							// local_* formats are captioned only for a player who is not a
							// spectator, and then only during a replay or when the acting player
							// is not hostile to the local player. Otherwise the caption is empty.
							if (!(!GameController.Instance.IsSpectator && (GameController.Instance.IsReplay || !relation.IsRelationHostile())))
							{
								return text;
							}

							break;
						}

						case HistoryFormat.act_avo:
						case HistoryFormat.act_av:
						case HistoryFormat.act_ao:
						case HistoryFormat.act_ult:
						case HistoryFormat.discard_voa:
							break;

						default:
							XDebug.LogWarning("Invalid format type: {0}. Expected act_av, act_avo, act_ult, act_ao or local_* variants", historyFormat);

							break;
					}

					List<string> names = getDisplayNames(Action.actor, Action.Target);

					// Defaults to Activate_AV. The target forms are only used when a second name
					// was produced, and all three arguments are always passed, so unused ones are
					// ignored by the format.
					string key = "Activate_AV";
					if ((historyFormat == HistoryFormat.act_avo || historyFormat == HistoryFormat.local_act_avo) && names[1] != null)
					{
						key = "Activate_AVO";
					}
					else if ((historyFormat == HistoryFormat.act_ao || historyFormat == HistoryFormat.local_act_ao) && names[1] != null)
					{
						key = "Activate_AO";
					}
					else if (historyFormat == HistoryFormat.act_ult || historyFormat == HistoryFormat.local_act_ult)
					{
						key = "Activate_ULT";
					}
					else if (historyFormat == HistoryFormat.discard_voa && names[1] != null)
					{
						key = "Discard_VOA";
					}

					text = Localization.GetFormatted(key, player.Name, names[0], names[1]);
					break;
				}

				case GameAction.Type.Move:
				{
					SCreature screature = sgame.GetEntity<SCreature>(Action.actor.iid);

					List<string> names = getDisplayNames(Action.actor);
					if (!XDebug.Verify(screature != null && screature.HasCard && names[0] != null))
					{
						return text;
					}

					text = Localization.GetFormatted("Move_AV", names[0]);
					break;
				}

				case GameAction.Type.SwapMove:
				{
					SCreature screature = sgame.GetEntity<SCreature>(Action.actor.iid);

					List<string> names = getDisplayNames(Action.actor, Action.Target);
					// A swap needs exactly one target as well as names for both creatures.
					if (!XDebug.Verify(screature != null && screature.HasCard && Action.TargetCount == 1 && names[0] != null && names[1] != null))
					{
						return text;
					}

					text = Localization.GetFormatted("Swap_AVO", names[0], names[1]);
					break;
				}

				case GameAction.Type.Event:
				{
					// Only a depletion card's event gets a caption. It shows the acting player's
					// name and the first value of that card's Depletion ability.
					SCard scardDepletion = Actor as SCard;
					if (!XDebug.Verify(scardDepletion != null))
					{
						return text;
					}

					if (!XDebug.Verify(scardDepletion.HasCard && scardDepletion.CardData == MTSingleton<CardDatabase>.Instance.DepletionCardData))
					{
						return text;
					}

					SPlayer splayer = sgame.GetPlayer(PlayerIdx);
					if (!XDebug.Verify(splayer != null))
					{
						return text;
					}

					string playerName = splayer.Name;

					int cardAbilityIdx = scardDepletion.abilities.GetFirstAbilityWithGuid(scardDepletion.CardData, MTSingleton<CardAbilityDatabase>.Instance.Depletion.guid);
					if (!XDebug.Verify(cardAbilityIdx >= 0))
					{
						return text;
					}

					SCardAbility[] scas = scardDepletion.GetAbilities();

					if (!XDebug.Verify(scas != null && cardAbilityIdx < scas.Length))
					{
						return text;
					}

					var sca = scas[cardAbilityIdx];
					if (!XDebug.Verify(sca != null && sca.Values != null))
					{
						return text;
					}

					text = Localization.GetFormatted("Depletion_AD", playerName, sca.Values[0].ToString());

					break;
				}
			}

			return text;
		}

		/// <summary>
		/// Turns an ActionTarget into the entity it points at in the given game. Lane, slot and
		/// library targets get new wrapper entities, and None, UntypedSource and unknown types give
		/// null.
		/// </summary>
		private ISEntity getEntityFromActionTarget(SGame sgame, ActionTarget actionTarget)
		{
			switch (actionTarget.type)
			{
				case ActionTarget.Type.None:
					return null;

				case ActionTarget.Type.Card:
					return sgame.GetPlayer(actionTarget.PlayerIdx).GetCardFromIid(sgame, actionTarget.iid);

				case ActionTarget.Type.LibraryCard:
				{
					SPlayer splayer = sgame.GetPlayer(actionTarget.PlayerIdx);

					var cardiid = actionTarget.iid;
					// Confirms a card with this iid is in the library, then builds the entity from
					// the entry at the target's stored index.
					if (splayer.library.FindIndex(ii => ii.iid == cardiid) < 0)
					{
						return null;
					}

					SLibCard slibCard = splayer.library[actionTarget.index];

					return new SLibCardEntity(actionTarget.PlayerIdx, cardiid, slibCard.Data);
				}

				case ActionTarget.Type.Creature:
					return sgame.GetPlayer(actionTarget.PlayerIdx).Team.GetCreatureFromLane(actionTarget.index);

				case ActionTarget.Type.LaneEnchantment:
					return sgame.GetPlayer(actionTarget.PlayerIdx).Team.GetEnchantmentFromLane(actionTarget.index);

				case ActionTarget.Type.Lane:
					return new SLaneEntity(sgame, actionTarget.TeamIdx, actionTarget.index);

				case ActionTarget.Type.Player:
					return sgame.GetPlayer(actionTarget.PlayerIdx);

				case ActionTarget.Type.PlayerModifier:
				case ActionTarget.Type.Brand:
					return sgame.GetPlayer(actionTarget.PlayerIdx).GetPlayerModifier(actionTarget.index);

				case ActionTarget.Type.PlayerModifierSlot:
					return new SPlayerModifierSlot(sgame, actionTarget.PlayerIdx, actionTarget.index);

				case ActionTarget.Type.Path:
					return sgame.GetPlayer(actionTarget.PlayerIdx)?.Path;

				case ActionTarget.Type.Power:
					return sgame.GetPlayer(actionTarget.PlayerIdx)?.Power;

				case ActionTarget.Type.UntypedSource:
					return null;

				default:
					return null;
			}
		}

		/// <summary>
		/// Returns one name per argument in the same order. Each target is resolved in both the
		/// snapshot and a clone before the clone is simulated, so the second entity of each pair
		/// reflects the state after the action.
		/// </summary>
		private List<string> getDisplayNames(params ActionTarget[] actionTargets)
		{
			List<STuple<ISEntity, ISEntity>> targetEntityPairs = new List<STuple<ISEntity, ISEntity>>();

			List<string> displayNames = new List<string>();

			SGame sgamePost = sgame.Clone(true, false, -1, true);

			foreach (ActionTarget actionTarget in actionTargets)
			{
				targetEntityPairs.Add(STuple.Create(getEntityFromActionTarget(sgame, actionTarget),
				                                    getEntityFromActionTarget(sgamePost, actionTarget)));
			}

			if (SimulateAction)
			{
				// A failed simulation is only logged; names are still built, with the post
				// entities left unsimulated.
				string error = GameSimulator.ApplyAction(sgamePost, PlayerIdx, Action, false, null);
				XDebug.Verify(error == null, "Failed to apply game action: " + error);
			}

			foreach (STuple<ISEntity, ISEntity> targetEntityPair in targetEntityPairs)
			{
				displayNames.Add(getDisplayName(targetEntityPair.Item1, targetEntityPair.Item2));
			}

			return displayNames;
		}

		/// <summary>
		/// Gives "" for a missing entity, null for None and for a creature without a card, and
		/// "unknown" when the entity's class does not match its reported target type. Cards and
		/// creatures that stay hidden after the action are shown with the stealth creature's name.
		/// </summary>
		private string getDisplayName(ISEntity sentity, ISEntity sentityPost)
		{
			if (sentity == null)
			{
				return "";
			}

			switch (sentity.ActionTargetType)
			{
				case ActionTarget.Type.None:
					return null;

				case ActionTarget.Type.Card:
				{
					SCard card = sentity as SCard;
					SCard cardPost = sentityPost as SCard;

					if (card == null)
					{
						return "unknown";
					}

					string textKey = card.Name;

					// Stealth is judged on the post-action card, so a card revealed by this very
					// action shows its real name.
					if (cardPost != null && !Player.IsRevealedToLocalPlayer(cardPost.revealedStealth))
					{
						textKey = MTSingleton<CardDatabase>.Instance.StealthCreatureCardData.name;
					}

					return Localization.Get(textKey);
				}

				case ActionTarget.Type.LibraryCard:
				{
					SLibCardEntity libCard = sentity as SLibCardEntity;

					if (libCard == null)
					{
						return "unknown";
					}
					return Localization.Get(libCard.CardData.name);
				}

				case ActionTarget.Type.Creature:
				{
					SCreature creature = sentity as SCreature;
					SCreature creaturePost = sentityPost as SCreature;

					if (creature == null)
					{
						return "unknown";
					}
					if (!creature.HasCard)
					{
						return null;
					}

					string textKey = creature.Name;

					if (creaturePost != null && !Player.IsRevealedToLocalPlayer(creaturePost.RevealedStealth))
					{
						textKey = MTSingleton<CardDatabase>.Instance.StealthCreatureCardData.name;
					}

					return Localization.Get(textKey);
				}

				case ActionTarget.Type.LaneEnchantment:
				{
					SLaneEnchantment enchantment = sentity as SLaneEnchantment;

					if (enchantment == null)
					{
						return "unknown";
					}
					return Localization.Get(enchantment.Name);
				}

				case ActionTarget.Type.Lane:
				{
					SLaneEntity lane = sentity as SLaneEntity;

					if (lane == null)
					{
						return "unknown";
					}
					return Localization.GetFormatted("LaneNumber", lane.Lane);
				}

				case ActionTarget.Type.Player:
				{
					SPlayer player = sentity as SPlayer;

					if (player == null)
					{
						return "unknown";
					}
					return player.Name;
				}

				case ActionTarget.Type.PlayerModifier:
				case ActionTarget.Type.Brand:
				{
					SPlayerModifier playerMod = sentity as SPlayerModifier;
					if (playerMod == null)
					{
						return "unknown";
					}
					return Localization.Get(playerMod.CardData.name);
				}

				case ActionTarget.Type.PlayerModifierSlot:
				{
					SPlayerModifierSlot playerModSlot = sentity as SPlayerModifierSlot;

					if (playerModSlot == null)
					{
						return "unknown";
					}

					return Localization.GetFormatted("SlotNumber", playerModSlot.Lane);
				}
				case ActionTarget.Type.Path:
				case ActionTarget.Type.Power:
				{
					SRelic relic = sentity as SRelic;

					if (relic == null)
					{
						return "unknown";
					}

					return relic.LocalizedName;
				}
				// Returned as a literal and not passed through Localization.
				case ActionTarget.Type.UntypedSource:
					return "untyped source";

				default:
					return null;
			}
		}
	}
}
