/*
 * Runs a purchase through Steam using one set of fields that describe the current purchase.
 * PurchaseStoreItem records the item and callback, asks the server to start a Steam purchase and
 * arms a timeout. The server's reply supplies the order id. Steam's authorization callback then
 * says whether the user approved that order, and on approval the client asks the server to
 * finalize it under a longer timeout. Success arrives separately as a FulfillExternalTxn server
 * message for the item. Every failure, cancel and timeout path goes through endPurchase, which
 * reports once and clears the state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
  public class SteamPaymentHandler : BasePaymentHandler
  {
    public override PaymentProvider GetPaymentProvider()
    {
      return (PaymentProvider.Steam);
    }

    //
    // MonoBehaviour callbacks
    //

    public void Start()
    {
      // Listen for server message indicating the purchase was a success.
      GlobalSingleton<ClientController>.Instance.MessageHandler.Register(
        EMessage.FulfillExternalTxn,
        handleExternalTxnFulfilled);

      // The returned handles are kept in fields for the handler's lifetime, since Steamworks.NET
      // dispatches only to Callback objects that stay referenced.
      microTxnAuthCallback = Callback<MicroTxnAuthorizationResponse_t>.Create(
        onMicroTxnAuthorization);

      gameOverlayCallback = Callback<GameOverlayActivated_t>.Create(
        onGameOverlayActivated);
    }

    public void OnDestroy()
    {
      // Checked first so that destruction does not go through Instance when no controller exists.
      if (GlobalSingleton<ClientController>.IsInstantiated)
      {
        GlobalSingleton<ClientController>.Instance
          .MessageHandler.Unregister(
            EMessage.FulfillExternalTxn,
            handleExternalTxnFulfilled);
      }
    }

    //
    // Super class overrides
    //

    public override bool IsPurchaseInProgress()
    {
      // storeItemGuid doubles as the in-progress flag: PurchaseStoreItem sets it and endPurchase
      // resets it to GUID.Invalid.
      return (storeItemGuid != GUID.Invalid);
    }

    /// <summary>
    /// Yields at most one error key, checked in order: Steam not initialized, then user not logged
    /// on, then overlay disabled; an empty sequence means payment can proceed.
    /// </summary>
    public override IEnumerable<string> GetPaymentEnabledErrors()
    {
      if (!SteamManager.Initialized)
      {
        yield return ("ErrorPaymentSteamInitializing");
      }
      else if (!SteamUser.BLoggedOn())
      {
        yield return ("ErrorPaymentSteamNotLoggedIn");
      }
      else if (!SteamUtils.IsOverlayEnabled())
      {
        yield return ("ErrorPaymentSteamOverlayDisabled");
      }
    }

    public override void PurchaseStoreItem(
      GUID storeItemGuid,
      Action<PurchaseResult> resultHandler)
    {
      // Overlapping purchases, a logged-out game client and an invalid item are rejected before
      // any state is touched, each as a non-retryable failure.
      if (IsPurchaseInProgress()
        || !ClientController.Instance.IsLoggedIn
        || (storeItemGuid == GUID.Invalid))
      {
        resultHandler(
          PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
        return;
      }

      if (!SteamManager.Initialized)
      {
        XDebug.LogError("SteamManager is not initialized");
        resultHandler(
          PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
        return;
      }

      if (!SteamUser.BLoggedOn())
      {
        XDebug.LogError("Steam user is not logged on");
        resultHandler(
          PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
        return;
      }

      // Set before the request is sent, so that IsPurchaseInProgress is already true when any
      // reply or Steam callback arrives.
      this.storeItemGuid = storeItemGuid;
      this.resultHandler = resultHandler;

      CSteamID steamId = SteamUser.GetSteamID();
      string language = SteamApps.GetCurrentGameLanguage();

      // Send message to server requesting a Steam payment.
      purchaseToken = ClientController.Instance.RegisterMessageHandler(
        this, handleBuyStoreItemWithSteamResponse);
      // The token registered just above routes the server's reply to
      // handleBuyStoreItemWithSteamResponse; the Steam id and game language identify the Steam
      // user and language for the request.
      BuyStoreItemWithSteam_ClFe request = new BuyStoreItemWithSteam_ClFe(
        purchaseToken, storeItemGuid, steamId.m_SteamID, language);
      ClientController.Instance.Send(request);

      System.Action handleTimeout = new System.Action(() => {
        AbortPurchase("initiate purchase timeout");
      });
      // This first timeout covers only the wait for Steam to react: onGameOverlayActivated stops
      // it, and onMicroTxnAuthorization replaces it with a longer one.
      timeoutCoroutine = MonoBehaviourUtil.DoAfterDelay(
        this, Globals.PaymentTimeout, handleTimeout);
    }

    public override void AbortPurchase(string reason)
    {
      if (IsPurchaseInProgress())
      {
        ClientController.LogToServer(
          LogLevel.Warning, "SteamPaymentHandler.AbortPurchase: {0}", reason);
        endPurchase(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
      }
    }

    //
    // Internal methods
    //

    private void endPurchase(PurchaseResult result)
    {
      // The guard makes a late timeout, reply or message after the purchase has ended do nothing,
      // so resultHandler runs at most once per purchase.
      if (IsPurchaseInProgress())
      {
        if (resultHandler != null)
        {
          resultHandler(result);
          resultHandler = null;
        }

        // Resetting storeItemGuid ends the purchase as far as IsPurchaseInProgress is concerned;
        // unregistering the token drops any reply still pending for it.
        storeItemGuid = GUID.Invalid;
        OrderId = 0;
        ClientController.Instance.UnregisterMessageHandler(purchaseToken);
        purchaseToken = 0;

        MonoBehaviourUtil.SafeStopCoroutine(this, ref timeoutCoroutine);
      }
    }

    //
    // Message handlers
    //

    private void handleBuyStoreItemWithSteamResponse(
      NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
    {
      // If the request as timed already then don't do anything.
      if (!IsPurchaseInProgress())
      {
        return;
      }

      BuyStoreItemWithSteamResponse_FeCl response =
        untypedResponse as BuyStoreItemWithSteamResponse_FeCl;

      if (!XDebug.Verify(response != null))
      {
        endPurchase(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
      }
      else if (!String.IsNullOrEmpty(response.Error))
      {
        // An error reported by the server is passed on as is and marked retryable, unlike the
        // local failures.
        endPurchase(PurchaseResult.Failed(response.Error, retryAllowed: true));
      }
      else
      {
        // A successful reply does not end the purchase; the order id is kept so that
        // onMicroTxnAuthorization can match Steam's callback to this purchase.
        OrderId = response.OrderId;
      }
    }

    private void onGameOverlayActivated(GameOverlayActivated_t gameOverlayActivated)
    {
      if (IsPurchaseInProgress())
      {
        // Once the overlay activates, the initial timeout is stopped, and no timer runs again
        // until the authorization callback arrives.
        MonoBehaviourUtil.SafeStopCoroutine(this, ref timeoutCoroutine);
      }
    }

    private void onMicroTxnAuthorization(
      MicroTxnAuthorizationResponse_t response)
    {
      // Callbacks for another order id, or arriving after the purchase ended, are ignored.
      if (!IsPurchaseInProgress() || (response.m_ulOrderID != OrderId))
      {
        return;
      }

      // A zero m_bAuthorized is reported as a cancel rather than a failure.
      if (response.m_bAuthorized == 0)
      {
        ClientController.LogToServer(
          LogLevel.Info, "SteamPaymentHandler payment not authorized.");
        endPurchase(PurchaseResult.Canceled);
        return;
      }

      // Ask the server to get the final result of the transaction so we
      // can get the initial rewards right away.
      ClientController.Instance.UnregisterMessageHandler(purchaseToken);

      // The old token was dropped first, so a late reply to the initial request is not delivered;
      // the new token ties the finalize reply to handleSteamFinalizePurchaseResponse.
      purchaseToken = ClientController.Instance.RegisterMessageHandler(
        this, handleSteamFinalizePurchaseResponse);
      SteamFinalizePurchase_ClFe request = new SteamFinalizePurchase_ClFe(
        purchaseToken, response.m_ulOrderID);
      ClientController.Instance.Send(request);

      // Cancel previous timeout and set up a longer timeout, allowing for the
      // server to get the FinalizeTxn result from Steam.
      MonoBehaviourUtil.SafeStopCoroutine(this, ref timeoutCoroutine);
      timeoutCoroutine = MonoBehaviourUtil.DoAfterDelay(
        this, Globals.PaymentLongTimeout, timeoutFinalizeTxn);
    }

    private void timeoutFinalizeTxn()
    {
      if (IsPurchaseInProgress())
      {
        // Reached only if neither the fulfillment message nor a finalize error ended the purchase
        // within PaymentLongTimeout; the order id is logged with the warning.
        ClientController.LogToServer(
          LogLevel.Warning, "Steam purchase timedout during FinalizeTxn phase. {0}", OrderId);
        endPurchase(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
      }
    }

    private void handleSteamFinalizePurchaseResponse(
      NetMessage untypedResponse,
      ResponseTable.CallbackContext callbackContext)
    {
      if (!IsPurchaseInProgress())
      {
        return;
      }

      SteamFinalizePurchaseResponse_FeCl response =
        untypedResponse as SteamFinalizePurchaseResponse_FeCl;

      // A finalize reply without an error ends nothing; the purchase completes when
      // handleExternalTxnFulfilled receives the matching message.
      if (!XDebug.Verify(response != null))
      {
        endPurchase(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
      }
      else if (!String.IsNullOrEmpty(response.Error))
      {
        endPurchase(PurchaseResult.Failed(response.Error, retryAllowed: true));
      }
    }

    private void handleExternalTxnFulfilled(NetMessage untypedMessage)
    {
      ExternalTxnFulfilledMessage_FeCl message =
        untypedMessage as ExternalTxnFulfilledMessage_FeCl;

      // This listener stays registered from Start for the handler's whole lifetime, so it filters
      // by item: messages for another SKU and refunds are ignored, and endPurchase does nothing
      // when no purchase is in progress.
      if (XDebug.Verify(message != null)
        && (message.Sku == storeItemGuid)
        && !message.IsRefund)
      {
        XDebug.Log(
          "SteamPaymentHandler.handleExternalTxnFulfilled: {0}", storeItemGuid);

        PurchaseResult result = new PurchaseResult(
          PurchaseResult.ResolutionT.Succeeded,
          message.Rewards);
        endPurchase(result);
      }
    }

    //
    // Private variables
    //

    private Callback<MicroTxnAuthorizationResponse_t> microTxnAuthCallback;
    private Callback<GameOverlayActivated_t> gameOverlayCallback;

    /// <summary>
    /// These fields describe one purchase at a time, and endPurchase clears them together.
    /// </summary>
    private Action<PurchaseResult> resultHandler;
    /// <summary>
    /// Token of the outstanding server request, or 0 when there is none.
    /// </summary>
    private ulong purchaseToken;

    private GUID storeItemGuid;
    /// <summary>
    /// Steam order id from the server's first reply; 0 until then.
    /// </summary>
    private UInt64 OrderId;

    private Coroutine timeoutCoroutine;
  }
}
