/*
 * Plays a Moona sound either at this transform or as 2D and keeps its handle, so that stopping the
 * fx also stops the sound.
 */
using UnityEngine;
using Moona;


namespace BrisaTec.Ccg
{
	public class MoonaAudioFx : FxNode
	{
		[Space(10)]
		[Header("Moona Audio Object")]
		public MObject Sound;
		public bool Play2D = false;
		MHandle _handle = null;

		protected override bool OnInitializeNode()
		{
			// Only playable objects supply a length; otherwise IntrinsicDuration keeps its
			// inherited value.
			if ( Sound != null && Sound is MPlayable )
			{
				IntrinsicDuration = (Sound as MPlayable).Length;
			}
			return true;
		}

		protected override void OnStartFx()
		{
			_handle = !Play2D ? Sound?.Play (transform) : Sound?.Play2D ();
		}

		protected override bool OnStopFx(bool hardStop)
		{
			if ( MManager.Instance != null )
			{
				_handle?.Stop(hardStop ? 0 : -1);
			}
			_handle = null;
			return true;
		}
	}
}
