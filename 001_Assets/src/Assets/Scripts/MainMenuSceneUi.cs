/*
 * The main menu's scene controller: its public fields hold the panels, dropdowns, fields and
 * dialog set in the Unity inspector, and its public methods are the targets for UI events. Of
 * those handlers, only the four per-seat name handlers, the main-menu button and the quit button
 * do anything, and the name handlers forward to one shared routine. Navigation back to the main
 * menu goes through the global ClientController singleton.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using BrisaTec.Util;
using TMPro;
using InputFieldDialog = BrisaTec.Ccg.TextInputDialog;

namespace BrisaTec.Ccg
{
	public class MainMenuSceneUi : MonoBehaviour
	{
		public Camera myCamera;
		public GameObject gameSetupPanel;
		public GameObject editorPanel;
		public Dropdown playerDropdownField;
		public Dropdown deckDropdownField;
		public Button collectionButton;
		public InputField rngSeedField;
		public InputFieldDialog inputDialog;

		/// <summary>
		/// Groups one seat's setup widgets; Serializable lets Unity show and save these references
		/// in the inspector.
		/// </summary>
		[Serializable]
		public class PlayerSetupUi
		{
			public Dropdown nameDropdown;
			public Dropdown deckDropdown;
			public Dropdown handSizeDropdown;
			public InputField HandSizeMax;
			public InputField lifeField;
			public InputField initiativeField;
			public InputField TurnTimeField;
			public Toggle aiToggle;
		}

		/// <summary>
		/// One entry per seat, indexed 0 to 3 to match the Player1 to Player4 name handlers.
		/// </summary>
		public PlayerSetupUi[] playerSetup = new PlayerSetupUi[4];

		/// <summary>
		/// Wraps the name list in a class so it can be serialized as a single object.
		/// </summary>
		[Serializable]
		public class PlayerList
		{
			public List<string> names = new List<string>();
		}

		private string editPlayerOrMobName;
		private PlayerList playerList = new PlayerList();
		const string NewPlayerKey = "New Player";

		public void OnValueChangedGameSetupTab(bool value)
		{
		}

		public void OnValueChangedClickEditorTab(bool value)
		{
		}

		public void OnPlayerNamesSelectOption()
		{
		}

		void onPlayerSetupName(int playerIndex, int valueIndex)
		{
		}

		/// <summary>
		/// Each wrapper passes a zero-based seat index, so Player1 maps to 0 and Player4 to 3.
		/// </summary>
		public void OnPlayerSetupPlayer1Name(int value) => onPlayerSetupName(0, value);
		
		public void OnPlayerSetupPlayer2Name(int value) => onPlayerSetupName(1, value);
		
		public void OnPlayerSetupPlayer3Name(int value) => onPlayerSetupName(2, value);
		
		public void OnPlayerSetupPlayer4Name(int value) => onPlayerSetupName(3, value);
		
		public void OnDeckSelectOption()
		{
		}

		public void OnClickSinglePlayerButton()
		{
		}

		public void OnClickDeckEditorButton()
		{
		}

		public void OnClickCardCollectionButton()
		{
		}

		public void OnClickDraftButton()
		{
		}
		
		/// <summary>
		/// The scene change is handed to the ClientController singleton instead of being done here.
		/// </summary>
		public void OnClickLoadMainMenu()
		{
			GlobalSingleton<ClientController>.Instance.LoadMainMenu();
		}

		/// <summary>
		/// Application.Quit ends a built player but is ignored when running inside the Unity
		/// Editor.
		/// </summary>
		public void OnClickQuitButton()
		{
			Application.Quit();
		}
	}
}
