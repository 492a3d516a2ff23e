/*
 * The shown enchantment on a lane. Init records its iid, card and controller, registers it with
 * GameController, places it in the lane through the controller and hides the card object.
 * StartFadeAnimation sets where the fade starts, and Update moves the art's alpha frame by frame.
 * When it leaves play, the card goes to the graveyard, is banished or is returned to hand. The
 * enchantment then fades out, leaves its lane and is marked and scheduled for destruction. Its
 * IEntity answers come from the card when there is one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An enchantment shown on a lane: the card it came from, its art, and where it goes when it leaves play.</summary>
	public class LaneEnchantment : Entity, IEntity
	{
		public Renderer art;
		[Tooltip("Seconds the enchantment takes to fade in or out.")]
		public float FadeSec = 0.3f;

		[NonSerialized] public Lane lane;
		[NonSerialized] public Lane previousLane;

		private IID iid = IID.Invalid;
		private Card card;
		/// <summary>
		/// Alpha of the art, from 0 (hidden) to 1 (shown); Update moves it toward the end that
		/// fadingIn chooses.
		/// </summary>
		private float fade;
		private bool fadingIn;

		public Player Controller { get; private set; }

		public void Init(IID iid, Card card, Player controller, Lane lane)
		{
			this.iid = iid;
			this.card = card;
			Controller = controller;
			GameController.AddEntity(this);
			controller.AddEnchantmentToLane(this, lane);
			if (card != null)
			{
				card.SetContainerZoomAware(null, 0);
				// The card object stays hidden while the enchantment is on the board;
				// SendToGraveyard and ReturnFromPlay reactivate it.
				card.gameObject.SetActive(false);
			}
		}

		/// <summary>Fades the art in (true) or out.</summary>
		public void StartFadeAnimation(bool fadeIn)
		{
			fadingIn = fadeIn;
			fade = fadeIn ? 0f : 1f;
			applyFade();
		}

		private void Update()
		{
			if ((fadingIn && fade < 1f) || (!fadingIn && fade > 0f))
			{
				// The share of the fade done this frame. With FadeSec 0.3 and a 0.05 s frame, fade
				// moves by about 0.167, so a full fade takes six such frames. A FadeSec of 0 or
				// less finishes in one frame.
				float step = FadeSec > 0f ? Time.deltaTime / FadeSec : 1f;
				fade = Mathf.Clamp01(fade + (fadingIn ? step : -step));
				applyFade();
			}
		}

		private void applyFade()
		{
			if (art != null)
			{
				// Reading Renderer.material gives this renderer its own material instance, so the
				// alpha change does not reach other renderers that share the material.
				Color c = art.material.color;
				c.a = fade;
				art.material.color = c;
			}
		}

		public override IEntity IEntity { get { return this; } }
		public IID Iid { get { return iid; } }
		public string Desc { get { return String.Format("{0}[{1}]", CardData != null ? CardData.name : "", iid); } }
		public int PlayerIdx { get { return Controller != null ? Controller.Index : -1; } }
		public int Lane { get { return lane != null ? lane.Index : -1; } }
		public bool HasCard { get { return card != null; } }
		public BaseCard Card { get { return card; } }
		public GUID CardGuid { get { return card != null ? card.CardGuid : GUID.Invalid; } }
		public CardData CardData { get { return card != null ? card.CardData : null; } }
		public SAbilities Abilities { get { return card != null ? card.Abilities : default(SAbilities); } }
		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.LaneEnchantment; } }
		public ActionTarget BuildActionTarget() { return GameController.Instance.SGame.GetEntity<SEntity>(iid).ISEntity.BuildActionTarget(); }
		public Transform Transform { get { return transform; } }
		public MonoBehaviour ToMonoBehaviour() { return this; }

		public void OverwriteAbilities(SAbilities abilities)
		{
			if (card != null)
			{
				card.OverwriteAbilities(abilities);
			}
		}

		/// <summary>Takes the enchantment off the board; it is destroyed once the presentation is done.</summary>
		public void RemoveFromGame()
		{
			if (card != null)
			{
				card.RemoveFromGame();
			}
			StartFadeAnimation(false);
			if (Controller != null)
			{
				Controller.RemoveEnchantmentFromLane(this);
			}
			GameController.Instance.PendingDestruction.Add(iid);
			GameController.Instance.ScheduleForDestruction(gameObject);
		}

		public void SendToGraveyard()
		{
			if (card != null)
			{
				// The card is shown again at the enchantment's position so that its move to the
				// graveyard starts from the lane.
				card.gameObject.SetActive(true);
				card.SetPosition(transform.position);
				card.SendToGraveyard();
			}
			// After the card's own SendToGraveyard, this still calls the card's RemoveFromGame and
			// then fades out and destroys the enchantment.
			RemoveFromGame();
		}

		public void BanishFromGame()
		{
			if (card != null)
			{
				card.BanishFromGame();
			}
			RemoveFromGame();
		}

		/// <summary>The enchantment's card goes back to its owner's hand with the given abilities.</summary>
		public void ReturnFromPlay(SAbilities postReturnAbilities)
		{
			// Unlike RemoveFromGame, this leaves the card in the game. The card is shown again,
			// given the abilities it has after the return, and set up with no container.
			if (Controller != null)
			{
				Controller.RemoveEnchantmentFromLane(this);
			}
			if (card != null)
			{
				card.gameObject.SetActive(true);
				card.ShowCard();
				card.SetPosition(transform.position);
				card.OverwriteAbilities(postReturnAbilities);
				card.Setup(null);
				card.SetContainerZoomAware(null, 0);
			}
			StartFadeAnimation(false);
			GameController.Instance.PendingDestruction.Add(iid);
			GameController.Instance.ScheduleForDestruction(gameObject);
		}
	}
}
