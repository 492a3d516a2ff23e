/*
 * Cycles localized loading tips between two text boxes while a loading screen is up.
 * ShowLoadingTips prepares the tip picker with a context built from a throwaway game and the
 * client's player data. It then starts a coroutine that, every configured number of seconds, swaps
 * which text and toggle pair is current, writes the new tip into it, switches it on and switches
 * the other off. HideLoadingTips stops that coroutine and switches both toggles off, and isShowing
 * keeps either call from repeating its work.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Show rotating loading hint text in a LoadingScreen.
    /// </summary>
	public class LoadingTipsController : MonoBehaviour
	{
		public Text LoadingTipText0;
		public Text LoadingTipText1;
		public LerpToggleBase LoadingTipLerpToggle0;
		public LerpToggleBase LoadingTipLerpToggle1;

		public bool IsShowing
		{
			get { return isShowing; }
		}

		void Awake()
		{
			// Text 0 and toggle 0 start as the current pair, but the first tick swaps them, so the
			// first tip actually appears in pair 1.
			LoadingTipTextCurrent = LoadingTipText0;
			LoadingTipTextOff = LoadingTipText1;
			LoadingTipLerpToggleCurrent = LoadingTipLerpToggle0;
			LoadingTipLerpToggleOff = LoadingTipLerpToggle1;
		}

        /// <summary>
        /// Shows rotating loading tips in short intervals.
        /// </summary>
		public void ShowLoadingTips()
		{
			if ( !isShowing )
			{
				// The picker is initialized again on every show, using the player data held by the
				// client at that moment.
				SGame game = new SGame( GameSetup.CreateDummy(), true );
				SActivationContext context = new SActivationContext( game, new PlayerDataSEntityAdapter( GlobalSingleton< ClientController >.Instance.PlayerData ), null );
				LoadingTipsPicker.Instance.Initialize( ref context );

				// The coroutine handle is kept in ShowLoadingTipsCoroutine so HideLoadingTips can
				// stop it.
				this.SafeStartSingleCoroutine( ref ShowLoadingTipsCoroutine, DoShowLoadingTips() );
				isShowing = true;
			}
		}

        /// <summary>
        /// Hides the rotating loading tips.
        /// </summary>
		public void HideLoadingTips()
		{
			if ( isShowing )
			{
				this.SafeStopCoroutine( ref ShowLoadingTipsCoroutine );

				if ( LoadingTipLerpToggle0 != null )
				{
					LoadingTipLerpToggle0.IsOn = false;
				}

				if ( LoadingTipLerpToggle1 )
				{
					LoadingTipLerpToggle1.IsOn = false;
				}

				isShowing = false;
			}
		}

		// --------------------------------------------------------------------------------
		// Private.

		Text LoadingTipTextCurrent;
		Text LoadingTipTextOff;
		LerpToggleBase LoadingTipLerpToggleCurrent;
		LerpToggleBase LoadingTipLerpToggleOff;

		Coroutine ShowLoadingTipsCoroutine;
		bool isShowing;

		System.Collections.IEnumerator DoShowLoadingTips()
		{
			while ( true )
			{
                // Pick a new loading tip
				LoadingTipData loadingTipData = LoadingTipsPicker.Instance.Pick();
				// A null pick changes nothing on screen, but the loop still waits the full
				// interval before trying again.
				if ( loadingTipData != null )
				{
					if ( XDebug.Verify( LoadingTipTextCurrent != null )
						&& XDebug.Verify( LoadingTipTextOff != null )
						&& XDebug.Verify( LoadingTipLerpToggleCurrent != null )
						&& XDebug.Verify( LoadingTipLerpToggleOff != null ) )
					{
						// Animate toggling between two text boxes
						Algorithm.Swap( ref LoadingTipTextCurrent, ref LoadingTipTextOff );
						Algorithm.Swap( ref LoadingTipLerpToggleCurrent, ref LoadingTipLerpToggleOff );

						LoadingTipTextCurrent.text = Localization.Get( loadingTipData.StringKey );
						LoadingTipLerpToggleCurrent.IsOn = true;
						LoadingTipLerpToggleOff.IsOn = false;
					}
				}

				yield return new WaitForSeconds( GlobalSingleton< GameDatabase >.Instance.uiData.LoadingTipDisplaySeconds );
			}
		}
	}
}
