namespace BrisaTec.Ccg {
	using System;
	using BrisaTec.Ccg.Card;
	using BrisaTec.Ccg.Client;
	using UnityEngine;

	public enum ScenarioScriptVariableType {
		Boolean,
		Integer,
	}
}
