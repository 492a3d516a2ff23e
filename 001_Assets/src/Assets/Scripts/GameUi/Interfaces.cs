/*
 * Interfaces for positioned objects, for fading tooltips with a settable fade callback and a bias,
 * and for a crucible context that gives gold, level, inventory, settings, player data and message
 * sending.
 */
namespace BrisaTec.Ccg {
	using System;
	using UnityEngine;

	public interface IPosition {
		Vector3 Position { get; set; }
		Transform Transform { get; }
	}

	public interface ITooltip {
		Action<bool> OnFade { get; set; }

		void FadeIn();

		void FadeOut();

		void Destroy();

		void SetBias(Vector3 bias);
	}

	public interface ISCrucibleContext {

		int Gold { get; set; }
		int Level { get; }

		Inventory Inventory { get; }
		void SendMessage(NetMessage message);
		IServerSettings IServerSettings { get; }
		IPlayerData IPlayerData { get; }
	}
}
