/*
 * Panel that offers to turn every copy of a card above its rarity's deck limit into essence. Show
 * opens it under the Crafting modal state and starts retrieveUnmakeInfo, which works out the
 * surplus card count and essence locally in standalone mode, or asks the server for them with an
 * info-only request. Update animates placeholder dots until those numbers arrive. OK starts
 * autoUnmakeClient, which sends the real request, applies the returned essence and card counts
 * locally, and plays an effect for each card. Show passes Hide to ModalStates.Set, and the panel's
 * exit paths clear the Crafting state instead of calling Hide directly.
 */
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg {
	public class AutoUnmakePanel : XPanel {
		public Text CardCount;
		public Text Essence;
		public ProxyButton OKButton;
		public ProxyButton CancelButton;
		/// <summary>
		/// Seconds to wait after each effect that is played, so effects start one after another.
		/// </summary>
		public float PerTime = 0.1f;
		/// <summary>
		/// How many effects may play for cards outside the view; cards beyond this limit are
		/// updated without an effect.
		/// </summary>
		public int MaxOffScreenFx = 20;

		private CardCollectionUi collection = null;
		private Coroutine retrieveInfo = null;
		private Coroutine unmakeCoroutine;
		private float lastUpdate;

		/// <summary>
		/// The labels show dot placeholders and OK stays disabled until retrieveUnmakeInfo fills in
		/// real values.
		/// </summary>
		public void Show(CardCollectionUi collection, bool immediate = false) {
			if (!XDebug.Verify(collection != null)) {
				return;
			}

			this.collection = collection;

			if (XDebug.Verify(CardCount != null)) {
				CardCount.text = "...";
			}
			if (XDebug.Verify(Essence != null)) {
				Essence.text = "...";
			}
			ProxyButton.VerifySetButtonInteractable(OKButton, false);
			ProxyButton.VerifySetButtonClickHandler(CancelButton, clickCancel);
			ProxyButton.VerifySetButtonInteractable(CancelButton, true);
			this.collection = collection;

			ModalStates.Instance.Set(ModalState.Crafting, null, () => Hide(false));

			base.Show(immediate);
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref retrieveInfo, retrieveUnmakeInfo());
		}

		/// <summary>
		/// Once a second the labels go from "..." to "." to ".." and back to "...". When real
		/// numbers replace the dots, no case matches and the animation stops.
		/// </summary>
		public void Update() {

			if(Time.time - lastUpdate < 1.0f){
				return;
			}
			if (XDebug.Verify(CardCount != null && Essence != null)) {
				if(CardCount.text == "..."){
					CardCount.text = ".";
					Essence.text = ".";
				}else if(CardCount.text == ".."){
					CardCount.text = "...";
					Essence.text = "...";
				}else if(CardCount.text == "."){
					CardCount.text = "..";
					Essence.text = "..";
				}
			}
			lastUpdate = Time.time;
		}


		/// <summary>
		/// Turns the top bar back on, since autoUnmakeClient turns it off, and refreshes the
		/// collection's card count.
		/// </summary>
		public override void Hide(bool immediate = false) {
			MonoBehaviourUtil.SafeStopCoroutine(this, ref retrieveInfo);
			base.Hide(immediate);
			TopBar.Instance.SetInteractable(true);

			collection?.UpdateCardCount(null);
		}

		/// <summary>
		/// The server callback sets gotResponse for any message type, so an unexpected reply still
		/// ends the wait with cards and essence at 0. On the server path, 0 cards closes the panel
		/// without showing any numbers.
		/// </summary>
		private IEnumerator retrieveUnmakeInfo() {

			int cards = 0;
			int essence = 0;
			if(ClientController.Instance.IsStandAlone){
				getValues(out cards, out essence);
			}else{
				bool gotResponse = false;

				ulong tok = ClientController.Instance.RegisterMessageHandler(this, delegate (NetMessage umsg, ResponseTable.CallbackContext ctx) {
					switch (umsg.EMessage) {
						case EMessage.AutoUnmake: {
							AutoUnmake_FeCl msg = umsg as AutoUnmake_FeCl;
							if (XDebug.Verify(msg != null)) {
								cards = msg.Count;
								essence = msg.Essence;

							}
							break;
						}
						default:
							break;
					}
					gotResponse = true;
				});

				ClientController.Instance.Send(new AutoUnmake_ClFe(tok, sendInfoOnly: true));

				yield return new WaitUntil(() => gotResponse);
				if(cards == 0){

					ModalStates.Instance.Clear(ModalState.Crafting, null);
				 	yield break;
				}
			}

			if (XDebug.Verify(CardCount != null)) {
				CardCount.text = cards.ToString();
			}
			if (XDebug.Verify(Essence != null)) {
				// Formats with group separators, so 12500 shows as "12,500" under an en-US
				// culture.
				Essence.text = string.Format("{0:n0}", essence);
			}
			// OK only gets its handler once the numbers are known.
			ProxyButton.VerifySetButtonClickHandler(OKButton, clickOk);
			ProxyButton.VerifySetButtonInteractable(OKButton, true);

			yield return null;
		}


		private void clickCancel()
		{
			ModalStates.Instance.Clear(ModalState.Crafting, null);
		}

		private void clickOk() {
			MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref unmakeCoroutine, autoUnmakeClient());
		}

		/// <summary>
		/// Disables both buttons and the top bar while waiting. A reply of the wrong type, or one
		/// without a card list, closes the panel.
		/// </summary>
		private IEnumerator autoUnmakeClient() {
			if (!XDebug.Verify(collection != null)) {
				yield break;
			}

			ProxyButton.VerifySetButtonInteractable(OKButton, false);
			ProxyButton.VerifySetButtonInteractable(CancelButton, false);
			TopBar.Instance.SetInteractable(false);
			NetMessage response = null;
			ulong tok = ClientController.Instance.RegisterMessageHandler(this, delegate (NetMessage umsg, ResponseTable.CallbackContext ctx) {
				response = umsg;

			});

			ClientController.Instance.Send(new AutoUnmake_ClFe(tok));

			yield return new WaitUntil(() => response != null);

			if (!XDebug.Verify(response.EMessage == EMessage.AutoUnmake)) {
				ModalStates.Instance.Clear(ModalState.Crafting, null);
				yield break;
			}

			AutoUnmake_FeCl msg = response as AutoUnmake_FeCl;
			if (!XDebug.Verify(msg != null && msg.Cards != null)) {
				ModalStates.Instance.Clear(ModalState.Crafting, null);
				yield break;
			}

			int offScreenFxCount = 0;
			// Starts from msg.Essence and adds each card's essence, so the top bar counts up as
			// the effects play: 100, then 120 and 170 for cards worth 20 and 50.
			int essence = msg.Essence;
			ClientController.Instance.LocalUpdateEssence(essence);
			foreach (var card in msg.Cards) {
				GUID guid = card.guid;
				CardData data = CardDatabase.Instance.GetCardData(guid);
				if(XDebug.Verify(data != null)){
					uint maxInDeck = GameDatabase.GetMaxCountInDeckByRarity(data.rarity);
					essence += card.essence;
					ClientController.Instance.LocalUpdateEssence(essence);
					// Each card is set to exactly its rarity's deck limit in both the client
					// collection and the list shown, and is marked as no longer new.
					ClientController.Instance.Collection.SetCardCount(guid, maxInDeck);
					//update the collection locally:
					collection.Cards.SetCardCount(guid, maxInDeck);
					ClientController.Instance.Collection.SetCardIsNew(guid, false);
					//check if the card is on screen (or at least close to it):
					EditorCard ecard = collection.FindCard(guid) as EditorCard;
					if(ecard != null ){
						bool isInView = collection.IsInView(ecard);
						// Cards in view always get an effect; off-screen ones get one only until
						// MaxOffScreenFx is reached. With 20, the 21st off-screen card is updated
						// at once with no effect.
						if(isInView || offScreenFxCount < MaxOffScreenFx){
							FxParams fxp = new FxParams(ecard.gameObject, TopBar.Instance.EssenceIcon);
							FxRoot fxroot = FxRoot.PlayFromPrefab(GameDatabase.Instance.prefabs.UnmakeFx, fxp);
							StartCoroutine(delayedUpdateCardAfterUnmake(ecard, fxroot.ContactTime));
							
							if(!isInView){
								offScreenFxCount++;

							}
							yield return new WaitForSeconds(PerTime);

						}else{
							StartCoroutine(delayedUpdateCardAfterUnmake(ecard, 0.0f));

						}
					}
				}
			}
			//Wait for both unmake and save fx: 
			yield return new WaitForSeconds(2.0f);

			ModalStates.Instance.Clear(ModalState.Crafting, null);
		}

		/// <summary>
		/// Splits the wait in half: with a contact time of 0.8, the count updates at 0.4s, and the
		/// new, owned and gallery state update at 0.8s.
		/// </summary>
		private IEnumerator delayedUpdateCardAfterUnmake(EditorCard card, float wait) {
			yield return new WaitForSeconds(wait/2.0f);
			bool isNew; 
			uint count;
			ClientController.Instance.Collection.GetCardInfo(card.Guid, out count, out isNew);
			card.SetupCount(count);
			yield return new WaitForSeconds(wait/2.0f);
			card.IsNew = isNew;
			card.SetupNewVfx();
			card.IsOwned = count > 0;
			card.AllowGallery = card.IsOwned;
			card.SetupGalleryButton();

		}

		/// <summary>
		/// Adds up the copies above the deck limit and their unmake value. With a limit of 3 and 5
		/// copies, it adds 2 cards and twice GetUnmakeAmount. Both outputs stay 0 if the collection
		/// is missing.
		/// </summary>
		private void getValues(out int cards, out int essence) {
			cards = 0;
			essence = 0;
			if (!XDebug.Verify(collection != null && collection.Cards != null)) {
				return;
			}

			foreach (var pair in collection.Cards) {
				CardList.CardInfo ci = pair.Value;
				CardData data = CardDatabase.Instance.GetCardData(ci.CardGuid);
				if(XDebug.Verify(data != null)){
					uint maxInDeck = GameDatabase.GetMaxCountInDeckByRarity(data.rarity);
					if (ci.Count > maxInDeck) {
						int uncommons = (int)(ci.Count - maxInDeck);
						cards += uncommons;
						essence += (ClientController.Instance.GetUnmakeAmount(data)) * uncommons;
					}
				}
			}
		}
	}
}
