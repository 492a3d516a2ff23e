/*
 * Sets up one team's side of the board for a one-on-one or two-on-two game. Init picks the lanes
 * zone for the mode, turns off the other zone, finds the Lanes component inside the chosen zone,
 * adds it to Links and initialises it, then shows the hand buttons when both teammates are local.
 * Lane, creature and enchantment lookups, the per-creature updates and Validate all go through
 * that Lanes object, so Init must run before them.
 */
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class Team : MonoBehaviour, ILinkedChildren
	{
		public List<GameObject> Links { get { return links; } }
		public GameObject lanesZone1v1;
		public GameObject lanesZone2v2;

		private int teamIndex;
		private Lanes lanes;
		private List<GameObject> links = new List<GameObject>();

		public int TeamIndex { get { return teamIndex; } }
		public Lanes Lanes { get { return lanes; } }
		/// <summary>
		/// In a four-player game each team holds two consecutive player indices, so team 1 maps to
		/// players 2 and 3. Otherwise the team index is the player index, and the secondary index
		/// is -1.
		/// </summary>
		public int PrimaryPlayerIndex { get { return SceneSingleton<GameController>.Instance.IsFourPlayer ? teamIndex * 2 : teamIndex; } }
		public int SecondaryPlayerIndex { get { return SceneSingleton<GameController>.Instance.IsFourPlayer ? teamIndex * 2 + 1 : -1; } }

		public void Init(GameSetup gameSetup, int teamIndex, int laneCount)
		{
			this.teamIndex = teamIndex;
			bool isFourPlayer = gameSetup.IsFourPlayer;

			GameObject lanesZone = null;
			if(isFourPlayer)
			{
				lanesZone = this.lanesZone2v2;
				// The unused zone is turned off only when it exists and is not the same object as
				// the chosen zone, so one object set in both fields stays active.
				if(XDebug.Verify(this.lanesZone1v1 != null && this.lanesZone1v1 != lanesZone))
				{
					this.lanesZone1v1.gameObject.SetActive(false);
				}
			}
			else
			{
				lanesZone = this.lanesZone1v1;
				if(XDebug.Verify(this.lanesZone2v2 != null && this.lanesZone2v2 != lanesZone))
				{
					this.lanesZone2v2.gameObject.SetActive(false);
				}
			}

			if(XDebug.Verify(lanesZone != null))
			{
				lanesZone.gameObject.SetActive(true);
				// Inactive children are searched too. The found lanes object is then switched on
				// and added to Links before Lanes.Init receives this team and the lane count.
				if(XDebug.Verify((this.lanes = lanesZone.GetComponentInChildren<Lanes>(true)) != null))
				{
					this.lanes.gameObject.SetActive(true);
					this.links.Add(this.lanes.gameObject);
					this.lanes.Init(this, laneCount);
				}
			}

			if(isFourPlayer)
			{
				Player playerFront = GameController.GetPlayer(PrimaryPlayerIndex);
				Player playerBack = GameController.GetPlayer(SecondaryPlayerIndex);
				if(XDebug.Verify(playerFront != null && playerBack != null))
				{
					// Hand buttons are shown only when both teammates are local players.
					if(playerFront.IsLocal && playerBack.IsLocal)
					{
						if(playerFront.HandButton != null) playerFront.HandButton.gameObject.SetActive(true);
						if(playerBack.HandButton != null) playerBack.HandButton.gameObject.SetActive(true);
					}
				}
			}
		}

		public bool IsSharedLane(int laneIndex)
		{
			// Lane index 6 counts as shared only in a four-player game, so in one-on-one no lane
			// is shared.
			return SceneSingleton<GameController>.Instance.IsFourPlayer && laneIndex == 6;
		}

		public Creature GetCreatureInLaneByIndex(int index)
		{
			return lanes.GetCreature(index);
		}

		public LaneEnchantment GetEnchantmentInLaneByIndex(int index)
		{
			return lanes.GetEnchantment(index);
		}

		public Lane GetLaneByIndex(int index)
		{
			return lanes.Get(index);
		}

		public void UpdateCreatureActionIndicators()
		{
			foreach(Creature creature in Lanes.Creatures)
			{
				creature.UpdateActionIndicators();
			}
		}

		public void ChangedShadowQuality()
		{
			foreach(Creature creature in Lanes.Creatures)
			{
				creature.ChangedShadowQuality();
			}
		}

		public bool Validate(STeam steam)
		{
			return this.lanes.Validate(steam.lanes);
		}

		public override string ToString()
		{
			return string.Format("Team {0}", teamIndex);
		}
	}
}
