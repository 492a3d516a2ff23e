/*
 * Provides one shared entity that stands for no target. It answers every query with an invalid id
 * or GUID, an index of -1 or null, so callers can pass it wherever an entity is expected.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The target "nothing" (an ability activated with no target, targeting cancelled): the shown counterpart of NullSEntity.</summary>
	public class NullEntity : IEntity
	{
		public static readonly IEntity Instance = new NullEntity();

		private NullEntity()
		{
		}

		public IID Iid { get { return IID.Invalid; } }
		public string Desc { get { return "NullEntity"; } }
		public int PlayerIdx { get { return -1; } }
		public int Lane { get { return -1; } }
		public GUID CardGuid { get { return GUID.Invalid; } }
		public CardData CardData { get { return null; } }
		public SAbilities Abilities { get { return default(SAbilities); } }
		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Null; } }
		/// <summary>
		/// Delegates to the null server entity, so both sides build the same action target.
		/// </summary>
		public ActionTarget BuildActionTarget() { return NullSEntity.Instance.BuildActionTarget(); }
		public Transform Transform { get { return null; } }
		public MonoBehaviour ToMonoBehaviour() { return null; }
	}
}
