using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A board object that the simulation knows by iid (the shown counterpart of ISEntity): creatures, lane
	/// enchantments, lanes, players, libraries, graveyards, player modifiers and relics.</summary>
	public interface IEntity
	{
		IID Iid { get; }
		string Desc { get; }
		int PlayerIdx { get; }
		int Lane { get; }
		GUID CardGuid { get; }
		CardData CardData { get; }
		SAbilities Abilities { get; }
		ActionTarget.Type ActionTargetType { get; }
		ActionTarget BuildActionTarget();
		Transform Transform { get; }
		/// <summary>The component that shows the entity.</summary>
		MonoBehaviour ToMonoBehaviour();
	}
}
