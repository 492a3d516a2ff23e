using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>What one player has selected on the board (a card, a creature, a relic, ...), and zooming it.</summary>
	public class SelectionController
	{
		private static readonly List<SelectionController> all = new List<SelectionController>();

		private float lastClickTime = float.NegativeInfinity;
		private object lastClicked;
		private int clickCount;

		public SelectionController(Player player)
		{
			Player = player;
			all.Add(this);
		}

		/// <summary>The selection of the player in front of the screen (the local front player).</summary>
		public static SelectionController FrontPlayer
		{
			get
			{
				all.RemoveAll(x => x.Player == null);
				return all.Find(x => x.Player.IsFrontPlayer);
			}
		}

		/// <summary>Takes the object out of every player's selection (it leaves the board).</summary>
		public static void AllPlayersUnselect(ISelectableObject obj)
		{
			foreach (SelectionController controller in all.ToArray())
			{
				controller.Unselect(obj);
			}
		}

		public Player Player { get; private set; }
		public ISelectableObject SelectedObject { get; private set; }
		/// <summary>The object that will be selected once the current one lets go.</summary>
		public ISelectableObject PendingSelectObject { get; private set; }

		public bool IsSelected(ISelectableObject obj)
		{
			return obj != null && SelectedObject == obj;
		}

		public bool TrySelect(ISelectableObject obj)
		{
			if (obj == null || !obj.IsSelectable(this))
			{
				return false;
			}
			Select(obj, false);
			return true;
		}

		public void Select(ISelectableObject obj, bool zoom)
		{
			if (SelectedObject != obj)
			{
				PendingSelectObject = obj;
				Clear();
				PendingSelectObject = null;
				SelectedObject = obj;
				if (obj != null)
				{
					obj.OnSelected(this);
				}
			}
			if (zoom && CanBeZoomed())
			{
				Zoom();
			}
		}

		public void Unselect(ISelectableObject obj)
		{
			if (obj != null && SelectedObject == obj)
			{
				Clear();
			}
		}

		public void Clear()
		{
			ISelectableObject old = SelectedObject;
			SelectedObject = null;
			if (old != null)
			{
				if (old.IsZoomed && old.CanBeUnzoomed())
				{
					old.Unzoom();
				}
				old.OnUnselected(this);
			}
		}

		public bool CanBeZoomed() { return SelectedObject != null && !SelectedObject.IsZoomed && SelectedObject.CanBeZoomed(); }
		public bool CanBeUnzoomed() { return SelectedObject != null && SelectedObject.IsZoomed && SelectedObject.CanBeUnzoomed(); }

		public void Zoom()
		{
			if (SelectedObject != null)
			{
				SelectedObject.Zoom();
			}
		}

		public void Unzoom()
		{
			if (SelectedObject != null)
			{
				SelectedObject.Unzoom();
			}
		}

		/// <summary>Counts clicks on the same object within the double-click time: 1 for a single, 2 for a double click.</summary>
		public int CheckDoubleClick(object clicked, float doubleClickTime)
		{
			float now = Time.time;
			clickCount = (clicked != null && clicked == lastClicked && now - lastClickTime <= doubleClickTime) ? clickCount + 1 : 1;
			lastClicked = clicked;
			lastClickTime = now;
			return clickCount;
		}

		/// <summary>Forgets the last click, so the next one counts as a single click.</summary>
		public void ClearDoubleClick()
		{
			lastClicked = null;
			clickCount = 0;
		}
	}
}
