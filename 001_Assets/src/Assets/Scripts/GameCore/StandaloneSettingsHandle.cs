/*
 * Singleton handle whose constructor creates a StandaloneServerSettings, and Init returns the
 * handle itself.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{	
	public class StandaloneSettingsHandle : MTSingleton<StandaloneSettingsHandle>,IServerSettingsHandle, ISingleton
	{
		public StandaloneSettingsHandle()
		{
			ServerSettings = new StandaloneServerSettings();
		}


		public IServerSettings ServerSettings { get; private set; }


		public ISingleton Init() { return this; }
	}
}
