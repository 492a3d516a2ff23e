/*
 * Holds a player's two yes/no survey answers about other card games they have played.
 */
namespace BrisaTec.Ccg {
	using System.IO.Compression;
	using BrisaTec;
	using BrisaTec.Ccg;
	using BrisaTec.Util;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using UnityEngine;

	public struct PlayerSurvey {
		public bool PlayedHearthstone;
		public bool PlayedMagicTheGathering;
	}
}
