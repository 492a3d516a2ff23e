using System;
using System.Collections.Generic;
using System.Reflection;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Holds the game settings that the server sent (or the defaults in stand-alone play), applies the server's changes
	/// to them and tells listeners what changed. A new settings object counts as a reset of every setting (empty path).
	/// </summary>
	public class GameSettingsHandleSimple
	{
		private readonly ILog log;
		private GameSettings gameSettings;

		public event EventHandler<SettingsChangedArgs> OnGameSettingsChanged;

		public GameSettingsHandleSimple(ILog log)
		{
			this.log = log;
		}

		public GameSettings GameSettings
		{
			get { return gameSettings; }
			set
			{
				gameSettings = value;
				raise(new List<SettingChanged> { new SettingChanged { Path = string.Empty, ChangeType = SettingChangedType.Reset } });
			}
		}

		/// <summary>Sets each changed setting (a field of GameSettings named by the path) to its new value or its default.</summary>
		public void ApplyChanges(List<SettingChanged> changes)
		{
			if (!XDebug.Verify(changes != null))
			{
				return;
			}
			if (gameSettings == null)
			{
				gameSettings = new GameSettings();
			}
			var defaults = new GameSettings();
			foreach (var change in changes)
			{
				if (change.ChangeType == SettingChangedType.Reset && string.IsNullOrEmpty(change.Path))
				{
					gameSettings = defaults;
					defaults = new GameSettings();
					continue;
				}
				FieldInfo field = typeof(GameSettings).GetField(change.Path ?? string.Empty, BindingFlags.Instance | BindingFlags.Public);
				if (field == null)
				{
					log.Log(LogLevel.Warning, string.Format("GameSettings has no setting {0}", change.Path));
					continue;
				}
				if (change.ChangeType == SettingChangedType.Reset)
				{
					field.SetValue(gameSettings, field.GetValue(defaults));
					continue;
				}
				try
				{
					field.SetValue(gameSettings, Newtonsoft.Json.JsonConvert.DeserializeObject(change.Value ?? "null", field.FieldType));
				}
				catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is ArgumentException)
				{
					log.Log(LogLevel.Warning, string.Format("Bad value for setting {0}: {1}", change.Path, e.Message));
				}
			}
			raise(changes);
		}

		private void raise(List<SettingChanged> changes)
		{
			OnGameSettingsChanged?.Invoke(this, new SettingsChangedArgs(changes));
		}
	}
}
