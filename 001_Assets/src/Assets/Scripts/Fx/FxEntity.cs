using System;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>What an fx plays from or at: a board entity, a game object, a transform, or a fixed place, with the
	/// index of the player it belongs to (-1 when none).</summary>
	public class FxEntity
	{
		private readonly IID iid = IID.Invalid;
		private readonly Entity entity;
		private readonly GameObject gameObject;
		private readonly Transform transform;
		private readonly int playerIdx = -1;
		private readonly bool hasFixedPlace;
		private readonly Vector3 position;
		private readonly Quaternion rotation = Quaternion.identity;
		private readonly Vector3 scale = Vector3.one;

		public FxEntity(Entity entity)
		{
			this.entity = entity;
			if (entity != null)
			{
				gameObject = entity.gameObject;
				if (entity.IEntity != null)
				{
					iid = entity.IEntity.Iid;
					playerIdx = entity.IEntity.PlayerIdx;
				}
			}
		}

		/// <summary>The entity of this iid, looked up on the board each time it is asked for.</summary>
		public FxEntity(IID iid)
		{
			this.iid = iid;
			Entity found = Entity;
			if (found != null && found.IEntity != null)
			{
				playerIdx = found.IEntity.PlayerIdx;
			}
		}

		public FxEntity(GameObject gameObject)
		{
			this.gameObject = gameObject;
			entity = gameObject != null ? gameObject.GetComponent<Entity>() : null;
			if (entity != null && entity.IEntity != null)
			{
				iid = entity.IEntity.Iid;
				playerIdx = entity.IEntity.PlayerIdx;
			}
		}

		public FxEntity(int playerIdx, Transform transform)
		{
			this.playerIdx = playerIdx;
			this.transform = transform;
		}

		public FxEntity(int playerIdx, Vector3 position, Vector3 eulerAngles, Vector3 scale)
		{
			this.playerIdx = playerIdx;
			hasFixedPlace = true;
			this.position = position;
			rotation = Quaternion.Euler(eulerAngles);
			this.scale = scale;
		}

		public static implicit operator FxEntity(Entity entity)
		{
			return entity != null ? new FxEntity(entity) : null;
		}

		public static implicit operator FxEntity(GameObject gameObject)
		{
			return gameObject != null ? new FxEntity(gameObject) : null;
		}

		public Entity Entity
		{
			get
			{
				if (entity != null)
				{
					return entity;
				}
				if (iid != IID.Invalid && GameController.IsInstantiated)
				{
					return GameController.Instance.TryGetObject<Entity>(iid);
				}
				return null;
			}
		}

		public int PlayerIdx { get { return playerIdx; } }

		/// <summary>The transform the fx follows, or null for a fixed place.</summary>
		public Transform Transform
		{
			get
			{
				if (transform != null)
				{
					return transform;
				}
				Entity e = Entity;
				if (e != null)
				{
					return e.IEntity != null && e.IEntity.Transform != null ? e.IEntity.Transform : e.transform;
				}
				return gameObject != null ? gameObject.transform : null;
			}
		}

		/// <summary>Where the fx plays: the world position, rotation and scale of this entity.</summary>
		public void GetPlace(out Vector3 pos, out Quaternion rot, out Vector3 sca)
		{
			Transform t = hasFixedPlace ? null : Transform;
			if (t != null)
			{
				pos = t.position;
				rot = t.rotation;
				sca = t.lossyScale;
			}
			else
			{
				pos = position;
				rot = rotation;
				sca = scale;
			}
		}
	}
}
