/*
 * Keeps a caller-owned list of looping fx in line with an entity's card abilities. Hover and
 * persistent fx share one routine, which differs only in the delegate that picks the prefab name
 * from each ability. The routine maps expected prefab names to source entities, stops and drops
 * listed fx that left the scene or are no longer expected, then creates the missing ones. Fx are
 * matched by GameObject name, which AddFx sets to the prefab name. A null list stands for an empty
 * one.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public static class FxUtil
	{
		#region Common Hover State Management

		public static void UpdateHoverFx(Entity entity, SCardAbility[] abilities, ref List<FxRoot> fxs)
		{
			UpdatePersistenceFxInternal(entity, abilities, ref fxs, GetHoverFx);
		}

		public static void UpdatePersistentFx(Entity entity, SCardAbility[] abilities, ref List<FxRoot> persistentFxs)
		{
			UpdatePersistenceFxInternal(entity, abilities, ref persistentFxs, GetPersistentFx);
		}

		private static string GetHoverFx(SCardAbility ability)
		{
			return ability.Data.HoverFx;
		}

		private static string GetPersistentFx(SCardAbility ability)
		{
			return ability.Data.PersistentFx;
		}

		// The hover and persistent statuses use the same logic to manage their state, so we lump them here with a delegate
		//	for how to get the relevant fx (or lack thereof)
		private static void UpdatePersistenceFxInternal(Entity entity, SCardAbility[] abilities, ref List<FxRoot> fxs, Func<SCardAbility, string> getFxPrefab)
		{
			// Keyed by prefab name, so two living abilities naming the same fx yield one entry
			// (the later ability's source wins) and only one fx instance.
			var expectedFxsToPlay = new Dictionary<string, Entity>();

			foreach (var ability in abilities)
			{
				if (!ability.IsAlive)
					continue;
				string fxPrefab = getFxPrefab(ability);
				var sourceEntity = BrisaTec.Util.SceneSingleton<GameController>.Instance.TryGetObject<Entity>(ability.Source);
				if (!string.IsNullOrEmpty(fxPrefab))
				{
					expectedFxsToPlay[fxPrefab] = sourceEntity;
				}
			}

			// kill ones that are either dead or the ability has gone away or changed
			if (fxs != null)
			{
				// The index advances only when an fx is kept, because RemoveAt shifts the next fx
				// into slot i.
				for (int i = 0; i < fxs.Count; )
				{
					if (!fxs[i].ExistsInScene() || !expectedFxsToPlay.ContainsKey(fxs[i].gameObject.name))
					{
						fxs[i].StopFx(false);
						fxs.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}

				// The list goes back to null only when nothing remains and nothing is expected;
				// otherwise it is kept, even if empty, for the adds below.
				if (fxs.Count == 0 && expectedFxsToPlay.Count == 0)
				{
					fxs = null;
				}
			}

			bool isLaneHover = entity is LaneEnchantment;
			// Creatures and lane enchantments get fx only when they sit in a lane (Lane != -1);
			// other entity types are never filtered.
			if(!((entity is Creature) || isLaneHover) || (entity.IEntity.Lane != -1) )
			{
				foreach (var kvp in expectedFxsToPlay)
				{
					if (!HasFx(fxs, kvp.Key))
					{
						AddFx(entity, ref fxs, kvp.Key, kvp.Value);
					}
				}
			}
		}

		#endregion

		public static void AddFx(Entity entity, ref List<FxRoot> fxs, string name, Entity source)
		{
			FxRoot newFx = FxRoot.CreateFromResource(name);
			if (XDebug.Verify(newFx != null))
			{
				var fxParams = new FxParams(source, entity);
				newFx.Initialize(fxParams);
				// The name is overwritten with the prefab name so that HasFx, RemoveFx and the
				// update loop can match the instance by name.
				newFx.gameObject.name = name;
				newFx.transform.SetParent(GameController.Instance.CreaturePersistentFxParent,
					worldPositionStays: true);
				newFx.StartFx();

				XList.GetAndCreateIfNull(ref fxs).Add(newFx);
			}
		}

		public static void RemoveAllFxs(ref List<FxRoot> fxs)
		{
			if (fxs != null)
			{
				foreach (var fx in fxs)
				{
					fx.StopFx(false);
				}
				fxs = null;
			}
		}

		public static bool HasFx(List<FxRoot> fxs, string name)
		{
			if (fxs != null)
			{
				foreach (var fx in fxs)
				{
					if (fx.gameObject.name == name)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Stops and removes only the first fx with the given name.
		/// </summary>
		public static bool RemoveFx(List<FxRoot> fxs, string name, bool hardStop = false)
		{
			if (fxs != null)
			{
				for (int i = 0; i < fxs.Count; i++)
				{
					if (fxs[i].gameObject.name == name)
					{
						fxs[i].StopFx(hardStop);
						fxs.RemoveAt(i);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Taken by ref so the caller's field is cleared after stopping.
		/// </summary>
		public static void SafeStopFx(ref FxRoot fx)
		{
			if (fx != null)
			{
				fx.StopFx();
				fx = null;
			}
		}
	}
}
