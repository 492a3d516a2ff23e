using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One node of the Crucible map: whether it is complete and reachable, its connections to other nodes, the chest
	/// it opens as a reward. Clicking it zooms the map onto it.
	/// </summary>
	public class CrucibleNode : MonoBehaviour, IPointerClickHandler
	{
		public TypogenicText NodeDescriptionText;
		public CrucibleChest ChestPrefab;

		private CrucibleController controller;
		private CrucibleChest chest;
		private CrucibleNodeState state;

		public int Id { get; private set; }
		public bool IsComplete { get; private set; }
		public bool IsExit { get; private set; }
		public bool IsReachable { get; set; }
		public List<CrucibleNodeConnection> Connections { get; } = new List<CrucibleNodeConnection>();

		public void Initialize(CrucibleController controller, int id, CrucibleNodeState state)
		{
			this.controller = controller;
			this.state = state;
			Id = id;
			if (XDebug.Verify(state != null))
			{
				IsComplete = state.IsComplete;
				IsExit = state.IsExit;
			}
			name = string.Format("CrucibleNode{0}", id);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (XDebug.Verify(controller != null))
			{
				controller.Zoom(this);
			}
		}

		/// <summary>Marks the node complete (in the run's state too): the nodes and connectors it links to become reachable.</summary>
		public void SetIsComplete(System.Action callback)
		{
			IsComplete = true;
			if (state != null)
			{
				state.IsComplete = true;
			}
			IsReachable = true;
			foreach (var connection in Connections)
			{
				connection.Connector.IsReachable = true;
				connection.Other.IsReachable = true;
			}

			if (callback != null)
			{
				callback();
			}
		}

		public void OpenChest(List<Item> items, System.Action callback)
		{
			if (XDebug.Verify(ChestPrefab != null))
			{
				DestroyChest();
				chest = Instantiate(ChestPrefab, transform, false);
				chest.Initialize(controller, this);
				chest.Open(items, callback);
			}
			else if (callback != null)
			{
				callback();
			}
		}

		public void DestroyChest()
		{
			if (chest != null)
			{
				Destroy(chest.gameObject);
				chest = null;
			}
		}

		/// <summary>Shows (true) or hides (false) the node, e.g. when it stands between the camera and a zoomed node.</summary>
		public void Occlude(bool visible)
		{
			foreach (var nodeRenderer in GetComponentsInChildren<Renderer>(true))
			{
				nodeRenderer.enabled = visible;
			}
		}
	}
}
