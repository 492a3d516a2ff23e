/*
 * Scene for the Twitch overlay game state: main menu is 0 and combat is 1.
 */
namespace BrisaTec.Ccg {
	internal enum TwitchOverlayGameStateScene {
		MainMenu = 0,
		Combat = 1
	}
}
