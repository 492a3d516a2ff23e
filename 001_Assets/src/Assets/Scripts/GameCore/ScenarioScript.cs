using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The game script of a scenario (a tutorial, a story mission, a daily mission): its triggers, each run when one of its
	/// game events fires and its conditions hold. Session triggers are added for one game only (a daily mission's progress).
	/// </summary>
	[Serializable]
	public class ScenarioScript : IJsonSerializeReceiver
	{
		public List<GameScriptTrigger> Triggers = new List<GameScriptTrigger>();

		/// <summary>The script's variables in this game (what its triggers counted, such as a daily mission's progress).</summary>
		[NonSerialized]
		public Dictionary<string, object> KeyValueStore = new Dictionary<string, object>();

		/// <summary>Fires a game event on the script of the context's game: every trigger of that event is tried.</summary>
		public static void FireEvent( GameScriptContext context )
		{
			var script = context.SGame != null ? context.SGame.ScenarioScript : null;
			if ( script == null )
			{
				return;
			}
			context.KeyValueStore = script.KeyValueStore;
			foreach ( var trigger in script.Triggers.ToArray() )
			{
				if ( trigger.HandlesEvent( context.Event ) )
				{
					script.TryExecuteTrigger( trigger, ref context );
				}
			}
		}

		public bool TryExecuteTrigger( GameScriptTrigger trigger, ref GameScriptContext context )
		{
			return XDebug.Verify( trigger != null ) && trigger.TryExecute( ref context );
		}

		/// <summary>Adds the triggers of another script (a mission's script to the game's).</summary>
		public void Merge( ScenarioScript other )
		{
			if ( other == null || other.Triggers == null )
			{
				return;
			}
			foreach ( var trigger in other.Triggers )
			{
				trigger.Initialize( false );
				Triggers.Add( trigger );
			}
		}

		public void AddSessionTrigger( GameScriptTrigger trigger )
		{
			if ( XDebug.Verify( trigger != null ) )
			{
				trigger.Initialize( true );
				Triggers.Add( trigger );
			}
		}

		public ScenarioScript Clone()
		{
			return new ScenarioScript { Triggers = new List<GameScriptTrigger>( Triggers ), KeyValueStore = new Dictionary<string, object>( KeyValueStore ) };
		}

		public void OnBeforeJsonSerialize( Json.OptionFlags flags )
		{
		}

		public void OnAfterJsonDeserialize( Json.OptionFlags flags )
		{
			if ( Triggers == null )
			{
				Triggers = new List<GameScriptTrigger>();
			}
			foreach ( var trigger in Triggers )
			{
				trigger.Initialize( false );
			}
		}
	}
}
