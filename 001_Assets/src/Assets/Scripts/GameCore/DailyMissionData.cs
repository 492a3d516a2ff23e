/*
 * Holds one mission definition as read from data. PostProcess turns the expression strings into
 * evaluators and must run before ValueEval or TriggerConditionEval are used.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using System;

namespace BrisaTec.Ccg
{
	public class DailyMissionData
	{
		public GUID Guid;
		public string Name;
		public string Instructions;
		public DailyMissionType Type;
		public string ConditionContext;
		public HashSet<string> ExclusiveTags;
		public int MinLevel;
		public int PickWeight;
		public GameScriptEventSet GameScriptEvent;
		public TargetFlagSet TargetFlags;
		public string TriggerConditionEvalStr;
		public string ValueEvalStr;
		public long Threshold;
		public int RewardGold;
		public HashSet<GUID> FollowedByGuid;

		public IEval<long> ValueEval;
		public IEval<long> TriggerConditionEval;

		/// <summary>
		/// An empty ValueEvalStr yields a constant evaluator of 1; a parse failure of either string
		/// only logs a warning.
		/// </summary>
		public void PostProcess()
		{
			string parseErrors;
			if (string.IsNullOrEmpty(ValueEvalStr))
			{
				ValueEval = new EvalConstant<long>(1);
			}
			else if (!EvalParser.TryParse(ValueEvalStr, out ValueEval, out parseErrors))
			{
				XDebug.LogWarning("{0} failed to parse TriggerCondition: {1}: {2}", this, ValueEvalStr, parseErrors);
			}
			if (!EvalParser.TryParse(TriggerConditionEvalStr, out TriggerConditionEval, out parseErrors))
			{
				XDebug.LogWarning("{0} failed to parse TriggerCondition: {1}: {2}", this, TriggerConditionEvalStr, parseErrors);
			}
		}

		public override string ToString()
		{
			return string.Format("DailyMissionData({0}[{1}])", Name, Guid);
		}
	}
}
