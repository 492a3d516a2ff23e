/*
 * Shows a player's mana as a row of gem objects, one instantiated into each socket by Init, which
 * must run before the other methods. UpdateMana reassigns every gem from scratch, in display order
 * and per mana type: unused mana, temporary mana, spent gems, then empty sockets. InitGlows loads
 * a card's casting cost into a per-type pip count, and updateGlows highlights matching gems from
 * the right. UpdateMana calls updateGlows again, so pips still pending can land on newly filled
 * gems.
 */
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class ManaBar : ManaBarBase
	{
		public RectTransform[] gemSockets;

		private ManaBarGem[] manaGems;
		
		public override void Init(Player player)
		{
			base.Init(player);

			// Slots stay null when the prefab is missing or instantiation fails.
			manaGems = new ManaBarGem[gemSockets.Length];
			if (XDebug.Verify(GemPrefab != null))
			{
				for (int i = 0; i < gemSockets.Length; ++i)
				{
					manaGems[i] = Object.Instantiate(GemPrefab, gemSockets[i]);
					if (XDebug.Verify(manaGems[i] != null))
					{
						manaGems[i].Init(this, i);
					}
				}
			}
		}

		/// <summary>
		/// Pips per mana type still waiting for a gem to glow, indexed by the ManaType value cast
		/// to int.
		/// </summary>
		private readonly int[] glowsRemaining = new int[7];

		/// <summary>
		/// Returns the first gem whose type comes later in display order than manaType, which is
		/// the slot just past that type's block; for example, gems [A, A, B] with A before B give 2
		/// for A. With no later type it returns the last index.
		/// </summary>
		public int GetBurnGemSocket(ManaType manaType)
		{
			int manaTypeOrderIndex = GetManaDisplayOrder(manaType);
			for (int gemsIndex = 0; gemsIndex < manaGems.Length; ++gemsIndex)
			{
				if (manaTypeOrderIndex < GetManaDisplayOrder(manaGems[gemsIndex].ManaType))
					return gemsIndex;
			}

			return manaGems.Length - 1;
		}

		public override void UpdateMana(RefreshCause refreshCause, int[] gems, int[] mana, int[] temp)
		{
			base.UpdateMana(refreshCause, gems, mana, temp);
			if (manaGems == null) { return; }
			int gemIndex = 0;
			// Walks the display-order positions below the integer value of Mental; the gem count
			// placed over all types must not exceed the socket count, or indexing throws.
			for (int i = 0; i < (int) ManaType.Mental; ++i)
			{
				int manaTypeIndex = (int) GameDatabase.UiData.ManaDisplayOrder[i];
				int manaRemain = mana[manaTypeIndex];
				int manaTotal = this.mana[manaTypeIndex];
				// Only mana beyond the stored count gets a true last argument, and only when the
				// refresh is not a burn.
				while (manaRemain > 0 && manaTotal > 0)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Unused, false);
					--manaRemain;
					--manaTotal;
				}
				while (manaRemain > 0)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Unused, refreshCause != RefreshCause.Burn);
					--manaRemain;
				}

				// A null temp array counts as zero temporary mana for every type.
				int tempRemain = temp == null ? 0 : temp[manaTypeIndex];
				int tempTotal = this.temp[manaTypeIndex];
				while (tempRemain > 0 && tempTotal > 0)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Temp, false);
					--tempRemain;
					--tempTotal;
				}
				while (tempRemain > 0)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Temp, false);
					--tempRemain;
				}
				
				// Spent gems are total gems minus available mana, clamped at zero; for example, 3
				// gems with 1 mana give 2 spent.
				int gemsRemain = XMath.Max(0, gems[manaTypeIndex] - mana[manaTypeIndex]);
				int gemsTotal = XMath.Max(0, this.gems[manaTypeIndex] - this.mana[manaTypeIndex]);
				// The first loop lowers gemsRemain to gemsTotal, and the second counts both to
				// zero, so together they place exactly gemsRemain spent gems.
				while (gemsRemain > 0 && gemsRemain > gemsTotal)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Used, false);
					--gemsRemain;
				}
				while (gemsRemain > 0 && gemsTotal > 0)
				{
					manaGems[gemIndex++].Set(refreshCause, (ManaType) manaTypeIndex, ManaBarGem.GemState.Used, false);
					--gemsRemain;
					--gemsTotal;
				}
			}
			for (; gemIndex < manaGems.Length; ++gemIndex)
			{
				manaGems[gemIndex].Set(refreshCause, ManaType.Clear, ManaBarGem.GemState.Empty, false);
			}
			// Reapplies outstanding pips to the freshly assigned gems.
			updateGlows();
		}

		public override void InitGlows(Card card)
		{
			ClearGlows();
			// Both returns leave every glow cleared; a failed entity lookup also leaves all counts
			// at zero.
			if (!player.Hand.IsVisible() && !card.IsVisible) return;
			if (!player.CanPayCastingCost(card)) return;
			SCard cardInstance = GameController.Instance.SGame.GetEntity<SCard>(card.Iid);
			if (cardInstance != null)
			{
				for (int i = 0; i < 7; ++i)
				{
					glowsRemaining[i] = cardInstance.GetCastingCost((ManaType) i);
				}
			}
			updateGlows();
		}
		
		public override void ClearGlows()
		{
			foreach (var manaGem in manaGems)
			{
				if (manaGem != null)
				{
					manaGem.Threaten(false);
				}
			}
			for (int i = 0; i < 7; ++i)
			{
				glowsRemaining[i] = 0;
			}
		}

		/// <summary>
		/// Stops a type at its first failure and keeps the rest of its pips for a later update.
		/// </summary>
		void updateGlows()
		{
			for (int manaTypeIndex = 0; manaTypeIndex < 7; ++manaTypeIndex)
			{
				while (glowsRemaining[manaTypeIndex] > 0 &&
					   initGlow((ManaType) manaTypeIndex))
				{
					--glowsRemaining[manaTypeIndex];
				}
			}

		}

		bool initGlow(ManaType manaType)
		{
			// Equivalency will be handled at activation time.
			if (manaType == ManaType.Clear)
			{
				return true;
			}
			// Always start with the furthest mana gems to the right first for maximum
			// visibility especially since we glow the "next gem to be used" first.
			// Do not ignore the gems on the left if needed to complete a pip.
			for (int gemIndex = manaGems.Length - 1; gemIndex >= 0; --gemIndex)
			{
				if (manaGems[gemIndex].ManaType == manaType &&
				    (manaGems[gemIndex].State == ManaBarGem.GemState.Unused
				     || manaGems[gemIndex].State == ManaBarGem.GemState.Temp))
				{
					// Skipping gems that already glow makes each gem cover one pip; false means
					// every matching gem is already glowing.
					if (manaGems[gemIndex].displayState != ManaBarGem.DisplayState.Threaten)
					{
						manaGems[gemIndex].Threaten(true);
						return true;
					}
				}
			}

			return false;
		}
	}
}
