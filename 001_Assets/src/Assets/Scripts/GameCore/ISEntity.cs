/*
 * Common surface of game-state entities: identity, owning player and team looked up in a given
 * SGame, card data, abilities, lane, action targeting and a checksum; sub-entities add two
 * post-deserialize hooks with bool results and cloning into a target SGame.
 */
namespace BrisaTec.Ccg {
	using System;
	using BrisaTec;
	using UnityEngine;

	public interface ISEntity {
		IID Iid { get; }
		string Desc { get; }
		int GetPlayerIdx(SGame sgame);
		int GetTeamIndex(SGame sgame);
		bool HasCard { get; }
		SCard SCard { get; }
		GUID CardGuid { get; }
		CardData CardData { get; }
		SAbilities Abilities { get; }
		int Lane { get; }
		ActionTarget.Type ActionTargetType { get; }
		ActionTarget BuildActionTarget();
		void OnAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context);
		uint Checksum(uint cur, ChecksumFlags checksumFlags);
	}

	public interface ISubSEntity : ISEntity {
		bool OnAfterJsonDeserialize1Self(SGame sgame, SPlayer splayer);
		bool OnAfterJsonDeserialize2Post(SGame sgame, SPlayer splayer);
		ISubSEntity Clone(SGame sgame);
	}
}
