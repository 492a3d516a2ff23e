/*
 * Picks attack animation timings for a given attack power and turns them into timed motion paths
 * for creature-versus-creature attacks, creature-versus-player attacks and the matching defend
 * motion. GetAttackAnimationSpec starts from the base spec in the game database's UI data and
 * replaces it with the highest-threshold override the power reaches. Each Begin method reads that
 * spec and sums its segment durations into cumulative node times. It hands the nodes to the
 * creature, then queues contact effects on the GameController at the moment of impact.
 * CreatureAttackCreatureContact supplies the strike geometry used by BeginAttackCreature.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Ccg;
using BrisaTec.Util;

#nullable enable

namespace BrisaTec.Ccg
{
	// Represents a single node in a contact spline so that we can represent it as a ring buffer.
	public class ContactNode
	{
		/// <summary>
		/// One sample of a timed path; rotation starts as identity in both constructors and is set
		/// later by the caller if needed.
		/// </summary>
		public Vector3 position;
		public Quaternion rotation;
		public float time;

		/// <summary>
		/// Time defaults to 0, so a node built this way sits at the start of the path until its
		/// time is assigned.
		/// </summary>
		public ContactNode( Vector3 position )
		{
			this.position = position;
			this.rotation = Quaternion.identity;
			this.time = 0.0f;
		}

		public ContactNode( Vector3 position, float time )
		{
			this.position = position;
			this.rotation = Quaternion.identity;
			this.time = time;
		}
	}

	/// <summary>
	/// Serializable so Unity can edit it in the inspector. Each duration is one segment, and the
	/// callers below add segments together to get absolute node times.
	/// </summary>
	[System.Serializable]
	public class AttackAnimationSpec
	{
		/// <summary>
		/// Covers only wind-up, strike and release, matching GetAttackCreatureTime; the unwind time
		/// is not included.
		/// </summary>
		public float TotalTime
		{
			get { return AttackWindUpTime + AttackStrikeTime + AttackReleaseTime; }
		}

		/// <summary>
		/// Compared with the attack power using &gt;=, so a spec with threshold 0 matches any
		/// non-negative power.
		/// </summary>
		[Tooltip( "Minimum damage before displaying this animation spec" )]
		public int MinDamageThreshold;

		[Tooltip( "Time to wind up prior to attack" )]
		public float AttackWindUpTime = 1.0f; // wind up time to strike, allow targeting

		[Tooltip( "Time to strike on attack" )]
		public float AttackStrikeTime = 0.04f; // time to strike

		[Tooltip( "Time before playing unwind" )]
		public float AttackReleaseTime = 0.04f; // release wind up momentum

		[Tooltip( "Time settle back into being idle" )]
		public float AttackUnwindTime = 1.0f; // settle back into being idle

		[Tooltip( "Time to wind up prior to attack" )]
		public float AttackPlayerWindUpTime = 1.0f; // wind up time to strike, allow targeting

		[Tooltip( "Time to strike on attack" )]
		public float AttackPlayerStrikeLaneTime = 0.04f; // time to get to the player

		[Tooltip( "Time to strike on attack" )]
		public float AttackPlayerStrikeTime = 0.04f; // time to strike

		[Tooltip( "Time before playing unwind" )]
		public float AttackPlayerReleaseTime = 0.04f; // release wind up momentum

		[Tooltip( "Time settle back into being idle" )]
		public float AttackPlayerUnwindTime = 1.0f; // settle back into being idle

		[Tooltip( "Time to setup defending" )]
		public float DefendWindUpTime = 0.5f;

		[Tooltip( "Time handle the attack impact defending" )]
		public float DefendHandleImpactTime = 0.2f;

		[Tooltip( "Time handle the attack impact defending" )]
		public float DefendHandleImpactPauseTime = 0.4f;

		[Tooltip( "Time to reset after handling an attack impact combat" )]
		public float DefendHandleImpactUnwindTime = 0.8f;

		[Tooltip( "How far to push back the defender." )]
		public float DefenderImpactDistance = 1.1f;

		/// <summary>
		/// Rotated by the attacker's facing before being added to its lane position, so the default
		/// (0, -1, 0) is a pull back along the facing's local down axis.
		/// </summary>
		[Tooltip( "How far to pull back before attacking" )]
		public Vector3 PullbackVector = new Vector3( 0.0f, -1.0f, 0.0f );

		/// <summary>
		/// Null leaves the effect out; the Begin methods check the contact and overrun prefabs
		/// before instantiating them.
		/// </summary>
		public FxRoot? AttackCreatureFx;
		public FxRoot? AttackCreatureUnwindFx;
		public FxRoot? AttackCreatureContactFx;

		public FxRoot? CreatureDefendFx;
		public FxRoot? CreatureDefendUnwindFx;

		public FxRoot? AttackPlayerFx;
		public FxRoot? AttackPlayerUnwindFx;
		public FxRoot? AttackPlayerContactFx;

		/// <summary>
		/// Only queued when BeginAttackCreature is told overrun damage is being dealt, at the same
		/// strike time as the contact effect.
		/// </summary>
		public FxRoot? AttackCreatureOverrunFx = null;
	}

	/// Core combat functionality.
	/// Only utility functions for now.
	public class Combat
	{
		/// <summary>
		/// Time from the start of the attack to the end of release; with the default values this is
		/// 1.0 + 0.04 + 0.04 = 1.08 seconds.
		/// </summary>
		public static float GetAttackCreatureTime( int animationAttackPower )
		{
			AttackAnimationSpec animationSpec = GetAttackAnimationSpec( animationAttackPower );
			return animationSpec.AttackWindUpTime + animationSpec.AttackStrikeTime + animationSpec.AttackReleaseTime;
		}


		/// <summary>
		/// Defend duration is the attacker's duration, so defender and attacker paths end together.
		/// </summary>
		public static float GetDefendCreatureTime( int animationAttackPower )
		{
			return GetAttackCreatureTime( animationAttackPower );
		}


		/// <summary>
		/// Adds the extra lane-travel segment used when attacking a player; the defaults give 1.0 +
		/// 0.04 + 0.04 + 0.04 = 1.12 seconds.
		/// </summary>
		public static float GetAttackPlayerTime( int animationAttackPower )
		{
			AttackAnimationSpec animationSpec = GetAttackAnimationSpec( animationAttackPower );
			return animationSpec.AttackPlayerWindUpTime + animationSpec.AttackPlayerStrikeLaneTime + animationSpec.AttackPlayerStrikeTime + animationSpec.AttackPlayerReleaseTime;
		}

		/// Returns the attack animation spec based on the given attack damage amount.
		public static AttackAnimationSpec GetAttackAnimationSpec( int attack )
		{
			// The base spec is the fallback when no override threshold is reached or no override
			// list exists.
			GameDatabase.UIData uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
			AttackAnimationSpec? attackSpec = uiData.CombatAnimationBase;
			XDebug.Verify( attackSpec != null );

			// check to see if there are any overrides based on the given attack amount
			if( uiData.CombatAttackSpecs != null )
			{
				// Sorting a copy keeps the database's own list order unchanged.
				List<AttackAnimationSpec> attackSpecs = new List<AttackAnimationSpec>( uiData.CombatAttackSpecs );
				// Ascending threshold order means the loop's last match is the highest threshold
				// not above the attack; thresholds 0, 3 and 6 with attack 5 select the threshold-3
				// spec.
				attackSpecs.Sort( AttackAnimationSpec );

				foreach( AttackAnimationSpec? curSpec in attackSpecs )
				{
					if( !XDebug.Verify( curSpec != null ) )
						continue;

					// Any power below every threshold keeps the base spec.
					if( attack >= curSpec!.MinDamageThreshold )
					{
						attackSpec = curSpec;
					}
				}
			}

			return attackSpec!;
		}


		/// <summary>
		/// Comparison for List.Sort ordering specs by ascending MinDamageThreshold; a negative
		/// result places a first.
		/// </summary>
		private static int AttackAnimationSpec( AttackAnimationSpec a, AttackAnimationSpec b )
		{
			return a.MinDamageThreshold - b.MinDamageThreshold;
		}

		/// <summary>
		/// Slayer is always added and Focused only when the creature stands in the attacked lane.
		/// For example, Attack 3, Slayer 1 and Focused 2 give 6 in its own lane and 4 elsewhere.
		/// </summary>
		static int GetAttackerAnimationPower( Creature creature, int attackedLane )
		{
			int focus = 0;
			if( creature.Lane == attackedLane )
				focus = creature.GetCachedValue( CardEffect.EffectCache.Focused );

			return creature.Attack + creature.GetCachedValue( CardEffect.EffectCache.Slayer ) + focus;
		}

		/// <summary>
		/// Same formula as the Creature overload, applied to SCreature.
		/// </summary>
		public static int GetAttackerAnimationPower( SCreature creature, int attackedLane )
		{
			int focus = 0;
			if( creature.Lane == attackedLane )
				focus = creature.GetCachedValue( CardEffect.EffectCache.Focused );

			return creature.Attack + creature.GetCachedValue( CardEffect.EffectCache.Slayer ) + focus;
		}

		/// <summary>
		/// Builds the four-node path from the attacker's lane spot to the player target in the
		/// defender's given lane. It queues the contact effect at impact and returns the length the
		/// creature reports for the path.
		/// </summary>
		public static float BeginAttackPlayer( Creature attacker, Player defender, int animationAttackPower, int lane )
		{
			float animationLength = 0.0f;

			AttackAnimationSpec attackAnimationSpec = GetAttackAnimationSpec( animationAttackPower );
			if( Creature.IsValid( attacker ) && XDebug.Verify( defender != null ) )
			{
				attacker.SetIsPendingAttack( false );

				Vector3 startingPosition;
				Vector3 startingScale;

				attacker.lane.GetCreaturePosition( out startingPosition, out _, out startingScale, attacker.GetLaneLine() );
				// The attacker lane's facing; every later rotation on this path is composed onto
				// it.
				Quaternion startingRotation = Quaternion.LookRotation( attacker.lane.transform.forward, attacker.lane.transform.up );

				Vector3 attackLanePosition;
				Quaternion attackLaneRotation;
				Vector3 scale;

				Lane defenderLane = defender!.Team.Lanes.Get( lane );
				defenderLane.GetCreaturePosition( out attackLanePosition, out attackLaneRotation, out scale );

				Vector3 lanePath = attackLanePosition - startingPosition;
				float lanePositiionTime = attackAnimationSpec.AttackPlayerWindUpTime;
				// Faces the attacker along the line toward the defender's lane creature position,
				// on top of its lane facing.
				Quaternion lanePositionRotation = Quaternion.LookRotation( lanePath, Vector3.up ) * startingRotation;

				Vector3 pullbackPosition = startingPosition + lanePositionRotation * attackAnimationSpec.PullbackVector;

				float strikePositionTime = lanePositiionTime + attackAnimationSpec.AttackPlayerStrikeLaneTime;

				float attackTime = strikePositionTime + attackAnimationSpec.AttackPlayerStrikeTime;

				Vector3 targetPosition = defenderLane.PlayerAttackTarget.position;
				Quaternion targetRotation = defenderLane.PlayerAttackTarget.rotation;

				// The blend factor equals StrikeLaneTime / (StrikeLaneTime + StrikeTime); with the
				// defaults 0.04 / 0.08 = 0.5, so the lane node faces halfway toward the target.
				Quaternion attackRotation = Quaternion.Slerp( lanePositionRotation, targetRotation, ( strikePositionTime - lanePositiionTime ) / ( attackTime - lanePositiionTime ) );

				float releaseTime = attackTime + attackAnimationSpec.AttackPlayerReleaseTime;

				// The nodes run pull back, move to the defender's lane, strike the target, then
				// hold at the target until release.
				AnimPath.Node[] nodes = new AnimPath.Node[] { new AnimPath.Node( pullbackPosition, lanePositionRotation, startingScale, lanePositiionTime ),
															  new AnimPath.Node( attackLanePosition, attackRotation, startingScale, strikePositionTime ),
															  new AnimPath.Node( defenderLane.PlayerAttackTarget.position, targetRotation, startingScale, attackTime ),
															  new AnimPath.Node( defenderLane.PlayerAttackTarget.position, targetRotation, startingScale, releaseTime ) };

				animationLength = attacker.BeginAttackAnimation( nodes );
				attacker.PlayFxFromPrefab( attackAnimationSpec.AttackPlayerFx, defender );

				FxRoot? fxRoot = attackAnimationSpec.AttackPlayerContactFx;
				if( fxRoot != null )
				{
					FxRoot instantiated = FxRoot.CreateFromPrefab( fxRoot );
					FxEntity? to = new FxEntity( defender.PlayerIdx, defenderLane.PlayerAttackTarget );
					FxParams fxParams = new FxParams( null, to );
					// Queued at attackTime, the moment the path reaches the target, not at the
					// start of the animation.
					BrisaTec.Util.SceneSingleton<GameController>.Instance.EnqueueCombatFx( attackTime, instantiated, fxParams );
				}

				TutorialController.OnAttack( attacker, defender );
				BrisaTec.Util.SceneSingleton<GameController>.Instance.Hints.OnAttack( attacker, defender );
			}
			else
			{
				// If the attacker is invalid or the defender null, nothing is animated, but the
				// wind-up plus lane-travel time is still returned so callers keep their timing;
				// the defaults give 1.04.
				animationLength += attackAnimationSpec.AttackPlayerWindUpTime + attackAnimationSpec.AttackPlayerStrikeLaneTime;
			}
			return animationLength;
		}


		/// <summary>
		/// Returns 0 when either creature is null. Otherwise it animates pull back, strike and hold
		/// using the contact geometry, and queues the contact effect, plus the overrun effect when
		/// flagged, at strike time.
		/// </summary>
		public static float BeginAttackCreature( Creature? attacker, Creature? defender, int attackerLaneIdx, int defenderLaneIdx, int animationAttackPower, bool isDealingOverrunDamage )
		{
			float animationLength = 0.0f;

			if( XDebug.Verify( attacker != null ) && XDebug.Verify( defender != null ) )
			{
				attacker!.SetIsPendingAttack( false );

				CreatureAttackCreatureContact stars = new CreatureAttackCreatureContact();
				// Computes the wind-up, strike and contact positions from both lanes and both
				// creatures' TokenNose values.
				stars.Calculate( attacker, defender, attackerLaneIdx, defenderLaneIdx, animationAttackPower );

				AttackAnimationSpec attackAnimationSpec = GetAttackAnimationSpec( animationAttackPower );

				// Absolute node times: with the defaults the strike lands at 1.04 and release ends
				// at 1.08.
				float strikeTime = attackAnimationSpec.AttackWindUpTime + attackAnimationSpec.AttackStrikeTime;
				float releaseTime = strikeTime + attackAnimationSpec.AttackReleaseTime;

				AnimPath.Node[] nodes = new AnimPath.Node[] { new AnimPath.Node( stars.AttackerWindUpPosition, stars.AttackerRotation, stars.AttackerScale, attackAnimationSpec.AttackWindUpTime ),
															  new AnimPath.Node( stars.AttackerPosition, stars.AttackerRotation, stars.AttackerScale, strikeTime ),
															  new AnimPath.Node( stars.AttackerPosition, stars.AttackerRotation, stars.AttackerScale, releaseTime ) };

				animationLength = attacker.BeginAttackAnimation( nodes );
				attacker.PlayFxFromPrefab( attackAnimationSpec.AttackCreatureFx, defender );

				FxRoot? fxRoot = attackAnimationSpec.AttackCreatureContactFx;
				if( fxRoot != null )
				{
					FxRoot instantiated = FxRoot.CreateFromPrefab( fxRoot );
					FxEntity? to = new FxEntity( defender!.PlayerIdx, stars.ContactPoint, Vector3.zero, Vector3.one );
					FxParams fxParams = new FxParams( attacker, to );
					// Scheduled at strikeTime so the effect lines up with the second node, where
					// the attacker reaches the defender.
					BrisaTec.Util.SceneSingleton<GameController>.Instance.EnqueueCombatFx( strikeTime, instantiated, fxParams );
				}

				// The overrun effect goes to the same contact point and time as the contact
				// effect.
				if( isDealingOverrunDamage )
				{
					fxRoot = attackAnimationSpec.AttackCreatureOverrunFx;

					if( fxRoot != null )
					{
						FxRoot instantiated = FxRoot.CreateFromPrefab( fxRoot );
						FxEntity? to = new FxEntity( defender!.PlayerIdx, stars.ContactPoint, Vector3.zero, Vector3.one );
						FxParams fxParams = new FxParams( attacker, to );
						BrisaTec.Util.SceneSingleton<GameController>.Instance.EnqueueCombatFx( strikeTime, instantiated, fxParams );
					}
				}

				TutorialController.OnAttack( attacker, defender );
				BrisaTec.Util.SceneSingleton<GameController>.Instance.Hints.OnAttack( attacker, defender );
			}

			return animationLength;
		}

		// Returns (wind up time + defend hit time ).
		public static float BeginDefend( Creature defender, Creature attacker, int defenderLaneIdx, int attackerLaneIdx, int animationAttackPower )
		{
			// Returns 0 when either creature or either controller is null. Otherwise it holds the
			// defender at its lane spot, facing the attacker, until the attack's total time.
			// Timing uses the attacker's current animation power in the defender's lane, while the
			// wind-up value comes from the spec for animationAttackPower.
			if( !XDebug.Verify( defender != null ) ||
				!XDebug.Verify( attacker != null ) )
			{
				return 0.0f;
			}

			if( !XDebug.Verify( defender.Controller != null ) ||
				!XDebug.Verify( attacker.Controller != null ) )
			{
				return 0.0f;
			}

			AttackAnimationSpec attackAnimationSpec = GetAttackAnimationSpec( animationAttackPower );

			Lane attackerLane = attacker.Controller.GetLaneByIndex( attackerLaneIdx );
			Lane defenderLane = defender.Controller.GetLaneByIndex( defenderLaneIdx );

			Vector3 attackerPosition = attackerLane.GetCreaturePosition( attacker.GetLaneLine() );
			Vector3 defenderPosition = defenderLane.GetCreaturePosition( defender.GetLaneLine() );

			Quaternion attackerLaneRotation = Quaternion.LookRotation( attackerLane.transform.forward, attackerLane.transform.up );
			// Turns the defender toward the attacker's lane position, composed onto the attacker
			// lane's facing.
			Quaternion defenderLaneRotation = Quaternion.LookRotation( attackerPosition - defenderPosition, Vector3.up ) * attackerLaneRotation;

			// Get the timing (must be <= attack time) as we ned to calculate when this defend event applies.
			float actualAttackTimeFloat = GetAttackCreatureTime( GetAttackerAnimationPower( attacker, defender.Lane ) );
			float defendWindupTimeFloat = attackAnimationSpec.DefendWindUpTime;

			// This can happen for player confirm type overruns.
			// Generally, we need to force a hit happening after windup if it's too quick.
			if( actualAttackTimeFloat < attackAnimationSpec.DefendWindUpTime )
			{
				XDebug.LogWarning( "GameDatabase.AttackAnimationSpec AttackWindUpTime: {0} {1} {2} total time {3} is less than the defender wind up time: {4}. Defender wind up time should be less.",
					attackAnimationSpec.AttackWindUpTime, attackAnimationSpec.AttackStrikeTime, attackAnimationSpec.AttackReleaseTime, actualAttackTimeFloat, attackAnimationSpec.DefendWindUpTime );

				// Clamping keeps node times non-decreasing. An attack total of 0.3 against a 0.5
				// wind-up puts both nodes at 0.3.
				defendWindupTimeFloat = actualAttackTimeFloat;
			}


			// Wind up time must be < (attack time) so that we have adhere to pre-determined animations and such times.
			// The rest of the time is spent actually hitting.

			AnimPath.Node[] nodes = new AnimPath.Node[] { new AnimPath.Node( defenderPosition, defenderLaneRotation, defendWindupTimeFloat ),
														  new AnimPath.Node( defenderPosition, defenderLaneRotation, actualAttackTimeFloat ) };

			// The returned value is the attack total, not a sum of defend segments, so callers can
			// align the defend end with the strike.
			defender.DefendAnimation( nodes, animationAttackPower );

			// Don't let attack time wrap around behind defend wind-up time just because player confirmation was too quick.
			// This was causing issues with animations and the combat log.
			return actualAttackTimeFloat;
		}

		/// <summary>
		/// Strike geometry filled in by Calculate. If Calculate returns early, the fields keep
		/// their default values.
		/// </summary>
		public struct CreatureAttackCreatureContact
		{
			public Vector3 AttackerWindUpPosition;
			public Vector3 AttackerPosition;
			public Quaternion AttackerRotation;
			public Vector3 AttackerScale;
			public Vector3 ContactPoint;
			public Vector3 DefenderPosition;

			public void Calculate( Creature? attacker, Creature? defender, int attackerLaneIdx, int defenderLaneIdx, int animationAttackPower )
			{
				if( !XDebug.Verify( attacker != null ) ||
					!XDebug.Verify( defender != null ) )
				{
					return;
				}

				if( !XDebug.Verify( attacker!.Controller != null ) ||
					!XDebug.Verify( defender!.Controller != null ) )
				{
					return;
				}

				AttackAnimationSpec attackAnimationSpec = Combat.GetAttackAnimationSpec( animationAttackPower );

				Lane attackerLane = attacker.Controller!.GetLaneByIndex( attackerLaneIdx );
				Lane defenderLane = defender!.Controller!.GetLaneByIndex( defenderLaneIdx );

				Vector3 attackerLanePosition;
				// The rotation written by GetCreaturePosition is replaced straight away by the
				// lane's own facing.
				attackerLane.GetCreaturePosition( out attackerLanePosition, out AttackerRotation, out AttackerScale, attacker.GetLaneLine() );
				AttackerRotation = Quaternion.LookRotation( attackerLane.transform.forward, attackerLane.transform.up );

				defenderLane.GetCreaturePosition( out DefenderPosition, out _, out _, defender.GetLaneLine() );

				Vector3 direction = attackerLanePosition - DefenderPosition;

				Vector3 toAttacker = DefenderPosition - attackerLanePosition;

				// Unity normalizes the ray direction, so GetPoint distances are in world units
				// from the defender toward the attacker's lane spot.
				Ray contactRay = new Ray( DefenderPosition, direction );
				// The attacker stops one nose length from each creature's centre. Noses of 0.5 and
				// 0.7 put it 1.2 units from the defender.
				AttackerPosition = contactRay.GetPoint( attacker.TokenNose + defender.TokenNose );
				AttackerRotation = Quaternion.LookRotation( toAttacker, Vector3.up ) * AttackerRotation;
				// Wind-up is measured from the lane spot, not the strike spot, using the final
				// attack facing.
				AttackerWindUpPosition = attackerLanePosition + AttackerRotation * attackAnimationSpec.PullbackVector;

				// Lies on the defender's surface along the same ray, a defender nose length from
				// its centre (0.7 in the example above).
				ContactPoint = contactRay.GetPoint( defender.TokenNose );
			}
		}
	}
} // namespace BrisaTec.Ccg
