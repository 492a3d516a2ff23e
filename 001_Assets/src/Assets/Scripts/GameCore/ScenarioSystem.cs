/*
 * Kinds of value a scenario script variable can hold: boolean or integer.
 */
namespace BrisaTec.Ccg {
	using System;
	using UnityEngine;

	public enum ScenarioScriptVariableType {
		Boolean,
		Integer,
	}
}
