/*
 * Removes game entities from play and resolves creature attacks. Lane enchantments, player
 * modifiers, cards and library cards can be destroyed or banished. Most destroy and banish paths
 * first change the SGame state: they fire LeavePlay abilities, adding Death unless banishing,
 * detach the entity, and send its card to the owner's graveyard or remove it outright. When
 * sgame.IsPresentation is set, a Presentation is then built and timed sequences are queued. Those
 * callbacks use IIDs and values read beforehand and look up scene objects only when they run. When
 * IsPopulateOnReload is set, GameController.TrackCard records each card's final zone; failures
 * come back as error strings and null means success.
 */
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public partial class GameSimulator
	{
		/// <summary>
		/// Changes game state only. The enchantment's abilities are triggered before
		/// RemoveEnchantmentFromLane, so they run while it is still in its lane; an error from them
		/// aborts before anything is removed.
		/// </summary>
		static string SimulateDestroyEnchantment( SGame sgame, SLaneEnchantment slaneEnchantment, bool banish = false )
		{
			SPlayer controller = sgame.players[ slaneEnchantment.GetPlayerIdx(sgame) ];
			if ( controller == null )
			{
				return "destroyEnchantment null controller";
			}
			STeam team                = sgame.GetTeam( controller.TeamIndex );
			if ( team.lanes.IsValidIdx( slaneEnchantment.lane ) == false )
			{
				return "destroyEnchantment lane invalid.";
			}

			// LeavePlay always fires and Death is added only when not banishing. The braced block
			// below is not the body of the if, because only the OR-assignment is conditional, so
			// abilities are triggered in both cases.
			TriggerSet trigSet = new TriggerSet( Trigger.LeavePlay );
			if ( !banish )
					 trigSet |= Trigger.Death;
			{
				string err = SAbilities.TriggerAbilities( new SActivationContext( sgame, slaneEnchantment, trigSet, slaneEnchantment ) );
				if ( err != null )
				{
					return "invalid OnDeath action: " + err;
				}
			}

			team.RemoveEnchantmentFromLane( slaneEnchantment );

			// serialize off to the graveyard.
			bool ephemeral = banish || slaneEnchantment.IsEphemeral;

			// An ephemeral card (banished, or flagged IsEphemeral) has its card entity deleted
			// outright. Otherwise the card goes to the graveyard of OwnerIndex, which can differ
			// from the controller looked up above.
			if ( ephemeral )
			{
				sgame.RemoveEntity( slaneEnchantment.SCard.Iid );
			}
			else
			{
				sgame.GetPlayer( slaneEnchantment.OwnerIndex ).SendCardToGraveyard( sgame, slaneEnchantment.SCard );
			}
			// The lane entity is a separate entity from its card and is removed on both paths.
			sgame.RemoveEntity( slaneEnchantment.Iid );

			// reload

			if ( sgame.IsPopulateOnReload )
			{
				// On reload, the tracker is told the card's destination using the same ephemeral
				// decision that chose graveyard or removal above.
				SCard scard = slaneEnchantment.SCard;
				if ( scard != null )
					GameController.TrackCard( scard.owner, scard.owner, scard.iid, scard.cardguid, scard.BurnState, scard.Flags, sgame.AllPlayersRevealedFlags, ephemeral ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Graveyard );
			}

			return null;
		}

		/// <summary>
		/// Runs the state change first and schedules visuals only if it succeeded. The scheduled
		/// callback relies solely on values captured here, because by then the simulated
		/// enchantment is already out of its lane.
		/// </summary>
		static string destroyEnchantment( SGame sgame, SLaneEnchantment slaneEnchantment, bool banish = false )
		{
			string err = SimulateDestroyEnchantment( sgame, slaneEnchantment, banish );
			if ( err != null )
			{
				return err;
			}

			if ( sgame.IsPresentation )
			{
				using( Presentation presentation=Presentation.Build(sgame,"GameSimulator.destroyEnchantment") )
				{
					SPlayer controller = sgame.players[slaneEnchantment.GetPlayerIdx(sgame)];
					bool removeFromPlay = banish || slaneEnchantment.IsEphemeral;
					int controllerIdx = controller.Index;
					IID echantmentIid = slaneEnchantment.Iid;
					// Abilities are cloned now, so the visual enchantment sent to the graveyard
					// gets them as they stood at destruction, unaffected by later simulation
					// changes.
					SAbilities abilities = slaneEnchantment.Abilities.Clone();

					// Fade period, plus graveyard-add time only when the card goes to the
					// graveyard, plus 0.1 s. For example, a 0.5 s fade and 0.4 s add give 1.0 s,
					// while a banish gives 0.6 s.
					float seq_length = GlobalSingleton<GameDatabase>.Instance.uiData.LaneEnchFadePeriod
						+ (removeFromPlay ? 0f : GlobalSingleton<GameDatabase>.Instance.uiData.GraveyardAddTimeSec)
						+ 0.1f;

					presentation.Sequence( echantmentIid, PresentationChannel.Position, 0f, seq_length, () => {
							Player c = GameController.GetPlayer(controllerIdx);
							LaneEnchantment enchantment = SceneSingleton<GameController>.Instance.GetObject<LaneEnchantment>( echantmentIid );
							if ( enchantment != null && c != null ) // may have been destroyed.
							{
								if ( removeFromPlay )
								{
									enchantment.BanishFromGame();
								}
								else
								{
									c.RemoveEnchantmentFromLane( enchantment );
									enchantment.OverwriteAbilities( abilities );
									enchantment.SendToGraveyard();
								}
							}
					} );
				}
			}

			return null;
		}


		/// <summary>
		/// Player modifiers stack in slots, and SubEntity is the one beneath. This removes the top
		/// modifier and appends its Iid and cloned abilities to toDestroy for the presentation. The
		/// lower modifier is then put back in the slot, and with destroyStack the call recurses
		/// down the stack. A null modifier returns null and does nothing.
		/// </summary>
		public static string SimulateDestroyPlayerModifier( SGame sgame, SPlayerModifier splayerModifier, bool banish, bool destroyStack, ref List<SPlayerModifier.PlayerModifierToDestroy> toDestroy )
		{
			if ( splayerModifier != null )
			{
				SPlayerModifier lowerPlayerModifier = splayerModifier.SubEntity as SPlayerModifier;

				int slotIndex = splayerModifier.SlotIndex;
				SPlayer controller = sgame.players[splayerModifier.GetPlayerIdx(sgame)];
				if ( controller == null )
				{
					return "SimulateDestroyPlayerModifier() null controller";
				}
				// Only the modifier currently occupying the slot (the top of its stack) may be
				// destroyed, and the slot index must be valid in both slot lists.
				if (Verify( controller.PlayerModifierSlots.IsValidIdx(slotIndex) && controller.PlayerModifiers.IsValidIdx(slotIndex), guard ) == false )
				{
					return "SimulateDestroyPlayerModifier() slot index invalid.";
				}
				if ( !Verify( controller.PlayerModifiers[slotIndex] == splayerModifier, guard ) )
				{
					return "SimulateDestroyPlayerModifier() player modifier was not top of stack";
				}
				if ( splayerModifier.ActionTargetType != ActionTarget.Type.PlayerModifier ) // no global player modifiers should get transferred
				{
					// The forced banish also removes the Death trigger and sends the card out of
					// the game instead of to the graveyard. Because the parameter itself is
					// reassigned, it is passed down to the recursive call too.
					banish = true;
				}

				TriggerSet trigSet = new TriggerSet( Trigger.LeavePlay );
				if ( !banish )
				trigSet |= Trigger.Death;
				{
				string err = SAbilities.TriggerAbilities( new SActivationContext( sgame, splayerModifier, trigSet, splayerModifier ) );
				if ( err != null )
				{
					return "invalid OnDeath action: " + err;
				}
				}
				// The list is created on first use, so callers may pass null. Each recursion level
				// appends its entry, topmost modifier first.
				toDestroy = XList.GetAndCreateIfNull( ref toDestroy );
					toDestroy.Add( new SPlayerModifier.PlayerModifierToDestroy( splayerModifier.Iid, splayerModifier.Abilities.Clone() ) );

				// The slot is emptied before the card is disposed of and refilled with the lower
				// modifier afterwards.
				controller.SetPlayerModifier( sgame, null, slotIndex );

				bool ephemeral = banish || splayerModifier.IsEphemeral;

				// reload..
				if ( sgame.IsPopulateOnReload )
				{
					SCard scard = splayerModifier.SCard;
					if ( scard != null )
						GameController.TrackCard( scard.owner, scard.owner, scard.iid, scard.cardguid, scard.BurnState, scard.Flags, sgame.AllPlayersRevealedFlags, ephemeral ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Graveyard );
				}


				// serialize off to the graveyard.
				if ( ephemeral )
				{
					sgame.RemoveEntity( splayerModifier.SCard.Iid );
				}
				else
				{
					sgame.GetPlayer( splayerModifier.OwnerIndex ).SendCardToGraveyard( sgame, splayerModifier.SCard );
				}
				sgame.RemoveEntity( splayerModifier.Iid );

				if ( lowerPlayerModifier != null )
				{
					controller.SetPlayerModifier( sgame, lowerPlayerModifier, slotIndex );
				}

				// Example: with stack A over B over C and destroyStack set, A is removed and B
				// placed, then B is removed and C placed, then C is removed. With no lower
				// modifier left, ShiftPlayerModifiers runs. Without destroyStack, only A is
				// removed, B is placed, and ShiftPlayerModifiers still runs.
				if ( lowerPlayerModifier != null && destroyStack )
				{
				{
					string err = SimulateDestroyPlayerModifier( sgame, lowerPlayerModifier, banish, destroyStack, ref toDestroy );
					if ( err != null )
					{
						return err;
					}
				}
				}
				else 
				{
					controller.ShiftPlayerModifiers();
				}
			}
			return null;
		}

		/// <summary>
		/// Removes only the top modifier (destroyStack false). The player index is read before the
		/// simulation clears the slot, and it is passed to the sequence so the visual stack of the
		/// right player is updated.
		/// </summary>
		static string destroyPlayerModifier( SGame sgame, SPlayerModifier splayerModifier, bool banish = false )
		{
			if ( !Verify( splayerModifier != null, guard ) )
			{
				return "destroyPlayerModifier - null player modifier";
			}
			int playerIndex = splayerModifier.GetPlayerIdx(sgame);
			List<SPlayerModifier.PlayerModifierToDestroy> toDestroy = null;

			{
				string err = SimulateDestroyPlayerModifier( sgame, splayerModifier, banish, false, ref toDestroy );
				if ( err != null )
				{
					return err;
				}
			}

			if ( sgame.IsPresentation )
			{
				using( Presentation presentation=Presentation.Build(sgame,"destroyPlayerModifier") )
				{
				PlayerModifier.SequenceDestroyPlayerModifier(sgame, playerIndex, toDestroy, banish, presentation);
				}
			}

			return null;
		}

		/// <summary>
		/// A read-only check that returns the first failing message. It requires a modifier with a
		/// card, a card owner within the player list, a resolvable controller and a valid slot
		/// index.
		/// </summary>
		public static string ValidateDestroyPlayerModifier( SGame sgame, SPlayerModifier splayerModifier )
		{
			if ( splayerModifier == null )
			{
				return "invalid player modifier";
			}
			if ( splayerModifier.SCard == null )
			{
				return "player modifier null card";
			}
			if ( splayerModifier.SCard.owner < 0 || splayerModifier.SCard.owner >= sgame.players.Count )
			{
				return "player modifier card invalid owner";
			}
			SPlayer splayer                  = sgame.GetPlayer( splayerModifier.GetPlayerIdx(sgame) );
			if ( splayer == null )
			{
				return "invalid splayer";
			}
			if ( !splayer.PlayerModifiers.IsValidIdx( splayerModifier.SlotIndex ) )
			{
				return "invalid player modifier slot index";
			}

			return null;
		}

		/// <summary>
		/// Validates first, then removes the modifier through RemovePlayerModifier rather than by
		/// editing slots. Here reload tracking happens before abilities trigger. The card goes to
		/// the graveyard of SCard.owner unless banished or ephemeral.
		/// </summary>
		static string SimulateDestroyArtifact( SGame sgame, SPlayerModifier sartifact, bool banish = false )
		{
			string error = ValidateDestroyPlayerModifier( sgame, sartifact );
			if ( error != null )
			{
				return error;
			}

			SPlayer controller = sgame.players[sartifact.GetPlayerIdx(sgame)];
			if ( controller == null )
			{
				return "SimulateDestroyArtifact null controller";
			}
			TriggerSet trigSet = new TriggerSet( Trigger.LeavePlay );
			if ( !banish )
				 trigSet |= Trigger.Death;

			if ( sgame.IsPopulateOnReload )
			{
				SCard scard = sartifact.SCard;
				if ( scard != null )
					GameController.TrackCard( scard.owner, scard.owner, scard.iid, scard.cardguid, scard.BurnState, scard.Flags, sgame.AllPlayersRevealedFlags, banish || sartifact.IsEphemeral ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Graveyard );
			}

			error = SAbilities.TriggerAbilities( new SActivationContext( sgame, sartifact, trigSet, sartifact ) );
			if ( error != null )
			{
				return "invalid OnDeath action: " + error;
			}


			controller.RemovePlayerModifier(sgame, sartifact);

			if ( banish || sartifact.IsEphemeral )
			{
				sgame.RemoveEntity( sartifact.SCard.Iid );
			}
			else
			{
				sgame.players[sartifact.SCard.owner].SendCardToGraveyard( sgame, sartifact.SCard );
			}

			return null;
		}

		/// <summary>
		/// An ephemeral modifier is always treated as banished, so the presentation shows a banish.
		/// A null modifier yields owner index -1, and validation inside SimulateDestroyArtifact
		/// then returns an error, so the toDestroy lines are never reached with null.
		/// </summary>
		public static string DestroyPlayerModifier( SGame sgame, SPlayerModifier sartifact, bool banish = false, bool playGenericDestroyFx = false )
		{
			if ( sartifact != null && sartifact.IsEphemeral )
			{
				banish = true;
			}

			int sartifactOwnerIndex = sartifact != null ? sartifact.GetPlayerIdx(sgame) : -1;
			{
				string err = SimulateDestroyArtifact( sgame, sartifact, banish );
				if ( err != null )
				{
					return err;
				}
			}

			// Holds a single entry, unlike SimulateDestroyPlayerModifier, which can collect a
			// whole stack.
			List<SPlayerModifier.PlayerModifierToDestroy> toDestroy = new List<SPlayerModifier.PlayerModifierToDestroy>();
			toDestroy.Add( new SPlayerModifier.PlayerModifierToDestroy( sartifact.Iid, sartifact.Abilities.Clone() ) );
			if ( sgame.IsPresentation )
			{
				using( Presentation presentation=Presentation.Build(sgame,"DestroyPlayerModifier") )
				{
					if ( presentation.IsActive )
					{
						PlayerModifier.SequenceDestroyPlayerModifier(sgame, sartifactOwnerIndex, toDestroy, banish, presentation, playGenericDestroyFx);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Banishes a card held in hand or, failing that, in the graveyard. The presentation is
		/// built in either mode, but sequences are queued only when presenting; otherwise the
		/// reload tracker is updated.
		/// </summary>
		static string banishCard( SGame sgame, SCard scard )
		{
			if ( !Verify( scard.owner >= 0 && scard.owner < sgame.players.Count, guard ) )
			{
				return "banishCard invalid owner.";
			}
			if ( !Verify( scard.CanBeBanished, guard ) )
			{
				return "banishCard invalid card type";
			}

			SPlayer controller = sgame.players[scard.owner];
			// TryRemoveCardFromHand returning false is taken to mean the card is in the graveyard.
			if ( !controller.TryRemoveCardFromHand( scard.Iid ) )
			{
				controller.graveyard.Remove( sgame, scard );
			}

			using( Presentation presentation=Presentation.Build(sgame,"GameSimulator.banishCard") )
			{
				if(sgame.IsPresentation)
				{
					GameDatabase.UIData uiData = GlobalSingleton<GameDatabase>.Instance.uiData;

					IID cardIid = scard.Iid;
					// Example: a 0.5 s show time plus a 0.5 s banish time gives 1.1 s. The
					// FocusCard block on the controller spans the same period as the card's
					// sequence.
					float seq_length = uiData.ShowPlayedCardTime + uiData.CardBanishTime + 0.1f; // add slight delay for polish.

					// generic fake zoom into card->banish pile.

					presentation.Block( controller.Iid, PresentationChannel.FocusCard, 0f, seq_length );
					presentation.Sequence( cardIid, PresentationChannel.Position|PresentationChannel.Property, 0f, seq_length, () => {
							Card card = SceneSingleton<GameController>.Instance.GetObject<Card>( cardIid );
							if ( card != null ) // may have been destroyed.
							{
								// A zoom-locked card is banished at once. Any other card is
								// detached from its container and animated over ShowPlayedCardTime
								// to the owner's BanishTarget, then banished when the path
								// completes. Without a target it animates to its own transform,
								// which leaves it in place.
								if ( card.ZoomLocked )
						{
							card.BanishFromGame();
						}
						else
						{
							card.SetActive( true );
								card.BeginAnimating();
									card.SetContainer( null );

									Transform target = card.Owner != null ? card.Owner.BanishTarget : null;
									if ( !Verify( target!=null, guard ) )
										target = card.transform;
								
								AnimPath.Animate( card.gameObject, new AnimPath.Node[] { new AnimPath.Node(target.position, target.rotation, uiData.ShowPlayedCardTime) }, () => {
									card.BanishFromGame();
								} );
							}
							}
					} );
				}
				else
				{
					if ( sgame.IsPopulateOnReload )
					GameController.TrackCard( scard.owner, scard.owner, scard.iid, scard.Guid, scard.BurnState, scard.Flags, sgame.AllPlayersRevealedFlags, CardTracker.TrackedZone.Banished );
				}

				// The entity is removed after the sequence is queued; the callback needs only
				// cardIid.
				sgame.RemoveEntity( scard.Iid );
			}

			return null;
		}

		/// <summary>
		/// The library-card overload searches the controller's library linearly by Iid and removes
		/// the first match, returning an error if none is found. Since a library entry has no scene
		/// card, the presentation draws one from the visual library and then animates it to
		/// BanishLibraryCardTarget.
		/// </summary>
		static string banishCard( SGame sgame, SLibCardEntity libcard )
		{
			int playerIdx = libcard.GetPlayerIdx(sgame);
			if ( !Verify( playerIdx >= 0 && playerIdx < sgame.players.Count, guard ) )
			{
				return "banishLibCard invalid owner.";
			}

			SPlayer controller = sgame.players[playerIdx];

			SLibCard slibcard = default(SLibCard);
			SCardAbility[] abilities = null;
			bool found = false;
			for ( int i=0; i<controller.library.Count; i++ )
			{
				slibcard = controller.library[i];
				if ( slibcard.iid == libcard.Iid )
				{
					// The recalled abilities are read before the entry is removed, so the drawn
					// visual card can be given them.
					abilities = controller.library.Recall(slibcard.iid);
					controller.library.RemoveAt(i);
					found = true;
					break;
				}
			}

			if ( !found )
			{
				return "banishLibCard not found.";
			}


			using( Presentation presentation=Presentation.Build(sgame,"GameSimulator.banishLibCard") )
			{
			if(sgame.IsPresentation)
				{
					// Refreshes the visual list of known library cards at the start of the
					// sequence.
					Library.PresentKnownList( presentation, controller, 0f );

					GameDatabase.UIData uiData = GlobalSingleton<GameDatabase>.Instance.uiData;

					IID cardIid = libcard.Iid;
					// Revealed flags and card flags are copied now so the callback uses the
					// simulation-time values.
					uint revealedFlags = sgame.AllPlayersRevealedFlags;
					CardFlags flags = slibcard.Flags;
					float seq_length = uiData.ShowPlayedCardTime + uiData.CardBanishTime;

					// generic fake zoom into card->banish pile.

					presentation.Block( controller.Iid, PresentationChannel.FocusCard, 0f, seq_length );
					presentation.Sequence( cardIid, PresentationChannel.Position|PresentationChannel.Property, 0f, seq_length, () => {
							Player p = GameController.GetPlayer(playerIdx);
							if ( Verify( p != null, guard ) )
							{
							// Creates the visual card from the captured guid, burn state and
							// flags, passing the revealed flags for both reveal parameters.
							Card card = p.Library.DrawCard(cardIid, slibcard.Data.guid, slibcard.BurnState, revealedFlags, revealedFlags, flags);
							if (card != null)
							{
								card.SetActive(true);
								card.BeginAnimating();
								card.SetContainer(null);

								card.AddAbilities( abilities );

								Transform target = card.Owner != null ? card.Owner.BanishLibraryCardTarget : null;
								if ( !Verify( target!=null, guard ) )
									target = card.transform;
								
								AnimPath.Animate( card.gameObject, new AnimPath.Node[] { new AnimPath.Node(target.position, target.rotation, uiData.ShowPlayedCardTime) }, () => {
									card.BanishFromGame();
								} );
							}
							}
					} );
				}
			else 
				{
					if ( sgame.IsPopulateOnReload )
						GameController.TrackCard( playerIdx, playerIdx, slibcard.iid, slibcard.Guid, slibcard.BurnState, slibcard.Flags, sgame.AllPlayersRevealedFlags, CardTracker.TrackedZone.Banished );
				}
			}
			return null;
		}

		/// <summary>
		/// Convenience overload that discards killCreature's success flag.
		/// </summary>
		public static string KillCreature( SGame sgame, SCreature creature, bool banish = false )
		{
			bool success;
			return killCreature( sgame, creature, banish, out success );
		}

		public static string KillCreature( SGame sgame, SCreature creature, out bool success, bool banish = false )
		{
			return killCreature( sgame, creature, banish, out success );
		}

		public static string DestroyEnchantment( SGame sgame, SLaneEnchantment laneEnchantment, bool banish = false )
		{
			return destroyEnchantment( sgame, laneEnchantment, banish );
		}

		/// <summary>
		/// Dispatches on runtime type, checked in this order: creature, lane enchantment, player
		/// modifier, card, library card entity. With perform false, a supported type returns null
		/// and changes nothing, so the call works as a capability check. An unsupported type
		/// returns an error whatever perform is.
		/// </summary>
		public static string Banish( SGame sgame, ISEntity entity, bool perform )
		{
			SCreature       screature;
			SLaneEnchantment slaneEnchantment;
			SCard sbanishCard;
			SLibCardEntity sbanishLibCard;
			SPlayerModifier splayerModifier;

			if ( (screature = entity as SCreature) != null )
			{
				if ( !perform )
				{
					return null;
				}
				bool success;
				{
					string err = killCreature( sgame, screature, true, out success );
					if ( err != null )
					{
						return err;
					}
				}
			}
			else if ( (slaneEnchantment = entity as SLaneEnchantment) != null )
			{
				if ( !perform )
				{
					return null;
				}

				string err = destroyEnchantment( sgame, slaneEnchantment, true );
				if ( err != null )
					return err;
			}
			else if ( (splayerModifier = entity as SPlayerModifier) != null )
			{
				if ( !perform )
				{
					return null;
				}

				{
					// Passes banish true with destroyStack false, so only the top modifier of its
					// stack is banished.
					string err = destroyPlayerModifier( sgame, splayerModifier, true );
					if ( err != null )
						return err;
				}
			}
			else if ( (sbanishCard = entity as SCard) != null )
			{
				if ( !perform )
				{
					return null;
				}
				{
					string err = banishCard( sgame, sbanishCard );
					if ( err != null )
						return err;
				}
			}
			else if ( (sbanishLibCard = entity as SLibCardEntity) != null )
			{
				if ( !perform )
				{
					return null;
				}
				{
					string err = banishCard( sgame, sbanishLibCard );
					if ( err != null )
						return err;
				}
			}
			else 
			{
				return "Banish() - unhandled entity type";
			}

			return null;
		}


		/// <summary>
		/// Queues at most one Property sequence at sequenceTime, and only for a creature still in
		/// play whose health changed or whose damage was reduced. It returns the time added, either
		/// CreatureHealthModifySec or 0, which callers use to place later sequences.
		/// </summary>
		static float dealCombatDamageToCreature( SGame sgame, Presentation presentation, SCreature screature, SCreature sattacker, int newHealth, int healthDelta, int damageTaken, int damageReduced, int lifeStolen, float sequenceTime )
		{
			IID creatureIid = screature.Iid;
			// The attacker may be absent; its IID is then Invalid, so it is fetched with
			// TryGetObject and the life-steal FX is skipped.
			IID attackerIid = sattacker!=null ? sattacker.Iid : IID.Invalid;
			IID cardIid = IID.Invalid;

			if ( screature.HasCard )
			{
				cardIid = screature.SCard.Iid;
			}

			float healthUpdateLength = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureHealthModifySec;
			float totalLength = 0f;
			if ( screature.IsInPlay(sgame) )
			{
				if ( healthDelta != 0 || damageReduced > 0 )
				{
					presentation.Sequence( creatureIid, PresentationChannel.Property, sequenceTime, healthUpdateLength, () => {
						Creature c = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( attackerIid );
						Creature d = SceneSingleton<GameController>.Instance.GetObject<Creature>( creatureIid );

						if ( Verify( d!=null, guard ) )
						{
							if ( healthDelta != 0 )
							{
								d.ModifyHealth( newHealth, healthUpdateLength );
							}

							if ( lifeStolen > 0 && c != null )
							{
								// Life-steal FX plays from the attacker onto the damaged creature,
								// and the reduced-damage FX plays on the damaged creature, scaled
								// by each amount.
								c.PlayFxFromPrefab( GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureLifeStealFxDefault, d, lifeStolen );
							}

							if ( damageReduced > 0 )
							{
								d.PlayFxFromPrefab( GlobalSingleton<GameDatabase>.Instance.prefabs.ThickSkinnedFx, c, damageReduced );
							}
						}

						// The creature's card view keeps its own health display and is updated
						// separately.
						if ( cardIid.IsValid && healthDelta != 0 )
						{
							Card card = SceneSingleton<GameController>.Instance.GetObject<Card>( cardIid );
							card.SetHealth( newHealth );
						}
					} );
					totalLength += healthUpdateLength;
					sequenceTime += healthUpdateLength;
				}
			}
			return totalLength;
		}

		/// <summary>
		/// Queues a fixed 0.5 s PlayerHealth sequence when health changed or saving abilities are
		/// listed, and returns 0.5, or 0 when nothing was queued. The saving abilities are
		/// presented even when health did not change.
		/// </summary>
		static float dealCombatDamageToPlayer( Presentation presentation, SPlayer splayer, int newHealth, int healthDelta,
			List<SCardAbility> savingAbilities, float sequenceTime, bool overrun=false )
		{
			int playerIndex = splayer.Index;
			float totalLength = 0f;
			if ( healthDelta != 0 || (savingAbilities!=null && savingAbilities.Count>0) )
			{
				presentation.Sequence( splayer.Iid, PresentationChannel.PlayerHealth, sequenceTime, 0.5f, () => {
					Player player = GameController.GetPlayer(playerIndex);
					if ( Verify( player != null, guard ) )
					{
						if ( healthDelta != 0 )
						{
							player.ModifyHealth( newHealth, healthDelta );
						}
						player.PresentSavedByCantTakeDamageBelowOne( savingAbilities );
					}
				} );
				totalLength += 0.5f;
			}

			return totalLength;
		}

		/// <summary>
		/// With TridentAttack, the lanes are the attacker's own lane and its two neighbours,
		/// clipped to the defending team's valid lanes; the lane argument is ignored. Example with
		/// three lanes: an attacker in lane 0 gives [0,1] and one in lane 1 gives [0,1,2].
		/// Otherwise the result is just the given lane.
		/// </summary>
		public static List<int> GetAttackLanes( SCreature attacker, STeam defendingTeam, int lane )
		{
			List<int> lanes = new List<int>();
			if ( attacker.HasEffectFlag(CardEffectFlag.TridentAttack) )
			{
				for ( int i=attacker.Lane-1; i<attacker.Lane+2; i++ )
				{
					if ( defendingTeam.lanes.IsValidIdx(i) )
						lanes.Add(i);
				}
			}
			else
			{
				lanes.Add(lane);
			}

			return lanes;
		}

		/// <summary>
		/// Validates the target, spends the attack action and builds the combat context. It then
		/// reveals stealth and prepares defenders, resolves pre-combat effects, queues the engage
		/// animations and resolves combat. Each step feeds the next through the shared context.
		/// </summary>
		static string ResolveAttack( SGame sgame, SPlayer attPlayer, SCreature attacker, ActionTarget target, Presentation presentation, bool isLocalUIAction )
		{
			SCreature defender = GetTargetCreature(sgame,target);
			if ( defender == null )
			{
				return "invalid Attack action: invalid creature defender";
			}
			// The defender must still occupy the lane that the target names.
			if ( defender.lane != target.index )
			{
				return "invalid Attack action: defender wasn't in expected lane";
			}
			STeam defTeam = defender.Team;
			if ( defTeam == null )
			{
				return "invalid Attack action: invalid defender team";
			}

			if ( !attacker.CanAttackLane( sgame, defTeam.TeamIndex, defender.lane ) )
			{
				return "invalid Attack action: attacker cannot target defender";
			}

			// The action is spent only after all validation passes, so a rejected attack leaves it
			// unspent.
			attacker.ConsumeAttackAction();
			CombatContext context = new CombatContext(sgame, attPlayer,attacker,defTeam,defender.lane, GetAttackLanes(attacker,defTeam,defender.lane));

			List<SCreature> stealthedCreatures = null;
			tryRevealCreatureStealth( sgame, attacker, ref stealthedCreatures );
			resolveCombatPrepareDefenders(sgame, ref context, ref stealthedCreatures);

			if ( presentation.IsActive && stealthedCreatures != null )
			{
				float stealthRevealPadding = 0f;	// there may be some padding needed between stealth FX sequences, based on local UI flow
				                                    // problem here is that total padding must be calculated before presenting any sequences
				                                    // because of dependent sequences, so just tag total padding time into current time
				foreach( SCreature stealthedCreature in stealthedCreatures )
				{
					// The padding is the longest single reveal, not the sum. For example, reveals
					// of 0.4 s and 0.7 s advance the current time by 0.7 s.
					stealthRevealPadding = XMath.Max( stealthRevealPadding, Creature.PresentStealthCreatureReveal(sgame, stealthedCreature, presentation) );
				}

				presentation.IncrementCurrentTime( stealthRevealPadding );
			}

			// These are recorded before pre-combat resolution, so the animations start from the
			// lanes held when the attack was declared.
			int preCombatAttackerLane = attacker.Lane;
			int preCombatDefenderLane = defender.Lane;

			// Pre-combat effects resolve and their child presentations are merged before the
			// presentation attack buffs are computed, so the buffs reflect pre-combat changes.
			context.ResolvePreCombatAttack();
			presentation.MergeChildren();
			context.CalculatePresentationAtackBuffs();

			if ( presentation.IsActive )
			{
				IID attackerIid = attacker.Iid;
				IID defenderIid = defender.Iid;

				// Flags and action counts are snapshotted here because ResolveCombat runs later in
				// the simulation, while the callback runs during playback. The visual attacker
				// must show this earlier state.
				SCreature.CreatureFlags attackerFlags = attacker.flags;
				Creature.PresentationFlag animFlags = attacker.GetPresentationFlags(sgame);

				ushort saved_StandardActions = attacker.StandardActions;
				ushort saved_MoveActions = attacker.MoveActions;

				// The animated power is the presentation attack plus its modifier, and the bonus
				// shows only for a positive modifier. For example, 3 plus 2 gives power 5 with a
				// bonus.
				int animationAttackPower = context.PresentationAttack + context.PresentationAttackModifier;
				bool attackBonus = context.PresentationAttackModifier > 0;

				// The duration derived from power must match what BeginAttackCreature returns; the
				// Verify inside the callback checks this.
				float beginAttackLength = Combat.GetAttackCreatureTime(animationAttackPower);

				presentation.Sequence(attackerIid, PresentationChannel.All, 0f, beginAttackLength, () => {
					Creature attacking = SceneSingleton<GameController>.Instance.GetObject<Creature>( attackerIid );
					Creature defending = SceneSingleton<GameController>.Instance.GetObject<Creature>( defenderIid );
					
					if ( Verify( attacking!=null && defending!=null, "ResolveAttack() either attacking or defending creature were null prior to BeginAttackCreature()", guard ) )
					{
						// Apply flags and actions to animate an engaging attack.
						Verify( XMath.Approximately( Combat.BeginAttackCreature( attacking, defending, preCombatAttackerLane, preCombatDefenderLane, animationAttackPower, context.overrunDamage > 0 ), beginAttackLength), "ResolveAttack() animLength != beginAttackLength", guard );

						attacking.Flags = attackerFlags;
						attacking.PresentationFlags = animFlags;

						attacking.StandardActions = saved_StandardActions;
						attacking.MoveActions = saved_MoveActions;
						attacking.Controller?.UpdateCreatureActionIndicators();

						attacking.SetAttackBuff( animationAttackPower, attackBonus );

						string attackFx = attacking?.CardData?.AttackFx;
						if ( !string.IsNullOrEmpty( attackFx ) )
						{
							FxRoot.PlayFromResource( attackFx, new FxParams(attacking, defending, animationAttackPower) );
						}
					}
				} );

				float beginDefendLength = Combat.GetDefendCreatureTime( animationAttackPower ); // deliberately passing attack score here to simulate uncanceled attack to compute beginDefendLength consistent with beginAttackLength

				// Defenders.
				if ( context.defenders.Length > 0 )
				{
					for ( int i=0; i<context.defenders.Length; i++ )
					{
						SCreature d = context.defenders[i].Defender;
						if ( d != null )
						{
							IID defid = d.Iid;
							int defatk = context.defenders[i].PresentationAttack + context.defenders[i].PresentationAttackModifier;
							bool defatkmod = context.defenders[i].PresentationAttackModifier > 0;
							int deflane = context.defenders[i].LaneIndex;

							// For local UI actions, the visual defender's PendingDefendCount is
							// raised now and lowered when its defend sequence runs, so it stays
							// above zero in between.
							if ( isLocalUIAction )
							{
								Creature d1 = SceneSingleton<GameController>.Instance.GetObject<Creature>( defid );
								if ( d1 != null ) { d1.PendingDefendCount ++; }
							}

							presentation.Sequence( defid, PresentationChannel.All, 0f, beginDefendLength, () => {
								Creature attacking = SceneSingleton<GameController>.Instance.GetObject<Creature>( attackerIid );
								Creature defending = SceneSingleton<GameController>.Instance.GetObject<Creature>( defid );

								if ( Verify( attacking!=null && defending!=null, "ResolveAttack() either attacking or defending creature were null prior to BeginDefend()", guard ) )
								{
									if ( isLocalUIAction )
									{
										defending.PendingDefendCount --;
									}

									defending.SetAttackBuff( defatk, defatkmod );
									Verify( XMath.Approximately( Combat.BeginDefend( defending, attacking, deflane, preCombatAttackerLane, animationAttackPower ), beginDefendLength ), guard );

									string defendFx = defending?.CardData?.DefendFx;
									if ( !string.IsNullOrEmpty( defendFx ) )
									{
										FxRoot.PlayFromResource( defendFx, new FxParams(defending,attacking,animationAttackPower) );
									}
								}
							} );
						}
					}
				}

				// Later combat sequences start after the opening attack animation; the defend
				// sequences, which start at 0, overlap it.
				presentation.SetCurrentTime( beginAttackLength );
			}


			// Resolve the combat
			context.ResolveCombat();

			// Once combat resolves, cancelSoftEndTurn is applied for the attacking player.
			cancelSoftEndTurn(sgame,attPlayer,presentation);

			return null;
		}
	}
}
