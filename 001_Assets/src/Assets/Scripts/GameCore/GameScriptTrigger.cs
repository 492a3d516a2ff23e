using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A named rule of a game script: on any of its events, when all its conditions hold, it runs its actions in order.
	/// </summary>
	public class GameScriptTrigger
	{
		public string Name;
		public GameScriptEventSet Events;
		public List<IGameScriptCondition> Conditions;
		public List<IGameScriptAction> Actions;

		public void AddCondition(IGameScriptCondition condition)
		{
			if (XDebug.Verify(condition != null))
			{
				if (Conditions == null)
					Conditions = new List<IGameScriptCondition>();
				Conditions.Add(condition);
			}
		}

		public void AddAction(IGameScriptAction action)
		{
			if (XDebug.Verify(action != null))
			{
				if (Actions == null)
					Actions = new List<IGameScriptAction>();
				Actions.Add(action);
			}
		}

		/// <summary>Lets each condition and action parse its settings once, before the trigger first runs.</summary>
		public void Initialize(bool isSessionTrigger)
		{
			if (Conditions != null)
			{
				foreach (var condition in Conditions)
					condition.Initialize(this);
			}

			if (Actions != null)
			{
				foreach (var action in Actions)
					action.Initialize(this, isSessionTrigger);
			}
		}

		public bool HandlesEvent(GameScriptEvent gameEvent)
		{
			return Events.HasFlags(gameEvent);
		}

		/// <summary>Runs the actions if every condition holds; returns whether they ran.</summary>
		public bool TryExecute(ref GameScriptContext context)
		{
			if (Conditions != null)
			{
				foreach (var condition in Conditions)
				{
					if (!condition.Evaluate(ref context))
						return false;
				}
			}

			if (Actions != null)
			{
				foreach (var action in Actions)
					action.Execute(ref context);
			}

			return true;
		}
	}
}
