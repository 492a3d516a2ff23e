/*
 * Simulates a store purchase through an on-screen test form instead of a real payment provider.
 * PurchaseStoreItem shows the item's description and price and opens the form. A button press
 * sends a test purchase request to the server with the chosen outcome and delays, listens for the
 * fulfillment message and arms a timeout. formState drives the form's visibility and buttons and
 * also serves as the in-progress flag. An immediate non-success reply, the matching fulfillment
 * message, an abort or a timeout each end in endPurchase, which hides the form, releases the
 * listeners and reports the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
  public class TestPaymentHandler : BasePaymentHandler
  {
    public Canvas PaymentCanvas;
    public Text SkuText;
    public Text ResultText;
    public Button PaySuccessButton;
    public Button PayErrorButton;
    public Button PayRefundButton;
    public Button CancelButton;
    public InputField PayDelayInputField;
    public InputField RefundDelayInputField;

    public override PaymentProvider GetPaymentProvider()
    {
      return (PaymentProvider.Test);
    }

    //
    // MonoBehaviour callbacks
    //

    public void Awake()
    {
      // Starts hidden, so no purchase appears to be in progress until PurchaseStoreItem runs.
      updateFormState(FormStateT.Hidden);
    }

    //
    // Super class overrides
    //

    public override IEnumerable<string> GetPaymentEnabledErrors()
    {
      // The test provider has no preconditions, so the sequence is always empty.
      yield break;
    }

    public override bool IsPurchaseInProgress()
    {
      return (formState != FormStateT.Hidden);
    }

    public override void PurchaseStoreItem(
      GUID storeItemGuid,
      Action<PurchaseResult> resultHandler)
    {
      // For an unknown item this returns with the form still hidden, without calling
      // resultHandler.
      StoreSkuData skuData = StoreSkuDatabase.Instance.Get(storeItemGuid, "");
      if (!XDebug.Verify(skuData != null))
      {
        return;
      }

      this.storeItemGuid = storeItemGuid;
      this.resultHandler = resultHandler;

      // {1:C} formats PriceUsd as currency using the current culture.
      SkuText.text = String.Format("{0} - {1:C}",
         Localization.Get(skuData.Description), skuData.PriceUsd);

      // Ready shows the form with all buttons enabled; nothing goes to the server until one is
      // pressed.
      updateFormState(FormStateT.Ready);
    }

    public override void AbortPurchase(string reason)
    {
      if (IsPurchaseInProgress())
      {
        ClientController.LogToServer(
          LogLevel.Warning, "TestPaymentHandler.AbortPurchase: {0}", reason);
        endPurchase(PurchaseResult.Failed("PaymentGenericError", retryAllowed: false));
      }
    }

    //
    // Internal methods
    //

    private enum FormStateT
    {
      Hidden,
      Ready,
      Waiting
    }

    private enum PurchaseRequestT
    {
      PaySuccess,
      PayError,
      PayRefund
    }

    private void endPurchase(PurchaseResult result)
    {
      // Hiding first means IsPurchaseInProgress already reads false when resultHandler runs, so a
      // later AbortPurchase does nothing.
      updateFormState(FormStateT.Hidden);
      MonoBehaviourUtil.SafeStopCoroutine(this, ref timeoutCoroutine);

      // Both listeners removed here were registered by sendPurchaseRequest, so the fulfillment
      // listener lasts for a single purchase.
      ClientController.Instance.MessageHandler.Unregister(
        EMessage.FulfillExternalTxn, handleExternalTxnFulfilled);
      ClientController.Instance.UnregisterMessageHandler(purchaseToken);
      purchaseToken = 0;

      resultHandler(result);
    }

    //
    // UI callbacks
    //

    public void OnPressPaySuccess()
    {
      // Switching to Waiting disables every button, so only one request is sent per purchase.
      updateFormState(FormStateT.Waiting);
      sendPurchaseRequest(PurchaseRequestT.PaySuccess);
    }

    public void OnPressPayError()
    {
      updateFormState(FormStateT.Waiting);
      sendPurchaseRequest(PurchaseRequestT.PayError);
    }

    public void OnPressPayRefund()
    {
      updateFormState(FormStateT.Waiting);
      sendPurchaseRequest(PurchaseRequestT.PayRefund);
    }

    public void OnPressCancel()
    {
      // Cancel is clickable only in Ready, before any request, listener or timer exists, so
      // reporting the cancel directly skips endPurchase with nothing left to release.
      updateFormState(FormStateT.Hidden);
      resultHandler(PurchaseResult.Canceled);
    }

    //
    // UI helper methods
    //

    private void updateFormState(FormStateT formState)
    {
      // Only Ready leaves the buttons interactive; Waiting keeps the form visible but locked, with
      // a progress note.
      PaymentCanvas.gameObject.SetActive(formState != FormStateT.Hidden);

      ResultText.text = (formState == FormStateT.Waiting) ?
        "Payment in progress..." : "";

      bool buttonsInteractive = (formState == FormStateT.Ready);
      PaySuccessButton.interactable = buttonsInteractive;
      PayErrorButton.interactable = buttonsInteractive;
      PayRefundButton.interactable = buttonsInteractive;
      CancelButton.interactable = buttonsInteractive;

      this.formState = formState;
    }

    //
    // Internal methods
    //

    private void sendPurchaseRequest(PurchaseRequestT purchaseRequest)
    {
      float payDelay = 0f;
      // TryParse sets 0 when the field is empty or not a number, so a blank field means no delay.
      float.TryParse(PayDelayInputField.text, out payDelay);

      bool failPurchase = (purchaseRequest == PurchaseRequestT.PayError);

      bool doRefund = (purchaseRequest == PurchaseRequestT.PayRefund);
      float refundDelay = 0f;
      float.TryParse(RefundDelayInputField.text, out refundDelay);

      // Send message to server requesting a purchase.
      purchaseToken = ClientController.Instance.RegisterMessageHandler(
        this, handlePurchaseResponse);
      BuyStoreItemWithTestPayment_ClFe message = new BuyStoreItemWithTestPayment_ClFe(
        purchaseToken, storeItemGuid, payDelay, failPurchase, doRefund, refundDelay);
      ClientController.Instance.Send(message);

      // Listen for server message indicating the purchase was a success.
      ClientController.Instance.MessageHandler.Register(
        EMessage.FulfillExternalTxn, handleExternalTxnFulfilled);

      // Set up a timeout to abort the payment if we don't get the ExternalTxnFulfilled
      // message within a certain time.
      System.Action handleTimeout = new System.Action(() =>
      {
        AbortPurchase("purchase timeout");
      });
      // The timeout is truncated to whole seconds; for example, 90.9 seconds becomes 90.
      timeoutCoroutine = MonoBehaviourUtil.DoAfterDelay(
        this, (int) Globals.PaymentLongTimeout.TotalSeconds, handleTimeout);
    }

    private void handlePurchaseResponse(
      NetMessage untypedResponse,
      ResponseTable.CallbackContext callbackContext)
    {
      // Proceed with the payment only if the server accepts our request.
      BuyStoreItemPurchaseResponse_FeCl response =
        untypedResponse as BuyStoreItemPurchaseResponse_FeCl;

      // A reply of an unexpected type ends the purchase as a retryable generic failure, with the
      // message text localized here.
      if (XDebug.Verify(response != null))
      {
        // Succeeded only means the server accepted the request, and the purchase then waits for
        // handleExternalTxnFulfilled; any other resolution is final and ends it now.
        if (response.Result.Resolution != PurchaseResult.ResolutionT.Succeeded)
        {
          // Immediate success or failure (called once from here).
          endPurchase(response.Result);
          return;
        }
      }
      else
      {
        // Indistinct failure.
        endPurchase(PurchaseResult.Failed(Localization.Get("PaymentGenericError"), retryAllowed: true));
      }
    }

    private void handleExternalTxnFulfilled(NetMessage untypedMessage)
    {
      ExternalTxnFulfilledMessage_FeCl message =
        untypedMessage as ExternalTxnFulfilledMessage_FeCl;

      // Only a non-refund fulfillment for the item being bought completes the purchase.
      if (XDebug.Verify(message != null)
        && (message.Sku == storeItemGuid)
        && !message.IsRefund)
      {
        XDebug.Log("TestPaymentHandler.handleExternalTxnFulfilled: {0}", storeItemGuid);

        PurchaseResult result = new PurchaseResult(
          PurchaseResult.ResolutionT.Succeeded,
          message.Rewards);
        endPurchase(result);
      }
    }

    //
    // Private variables
    //

    private GUID storeItemGuid;
    private Action<PurchaseResult> resultHandler;
    private Coroutine timeoutCoroutine;
    private ulong purchaseToken;
    /// <summary>
    /// Hidden means no purchase is in progress; this is set only through updateFormState, so the
    /// form and the flag stay in step.
    /// </summary>
    private FormStateT formState;
  }
}
