using System;

namespace BrisaTec.Ccg
{
	/// <summary>How a purchase ended: bought (with the rewards it gave), failed (with the error's string table key) or canceled.</summary>
	[Serializable]
	public class PurchaseResult
	{
		public enum ResolutionT
		{
			Succeeded,
			Failed,
			Canceled,
		}

		public ResolutionT Resolution;
		public Rewards Rewards;
		public string Error;
		/// <summary>Whether the player may try the purchase again.</summary>
		public bool RetryAllowed;

		public PurchaseResult()
		{
		}

		public PurchaseResult(ResolutionT resolution, Rewards rewards)
		{
			Resolution = resolution;
			Rewards = rewards;
		}

		public static PurchaseResult Succeeded
		{
			get { return new PurchaseResult(ResolutionT.Succeeded, null); }
		}

		public static PurchaseResult Canceled
		{
			get { return new PurchaseResult(ResolutionT.Canceled, null); }
		}

		public static PurchaseResult Failed(string error, bool retryAllowed)
		{
			return new PurchaseResult(ResolutionT.Failed, null) { Error = error, RetryAllowed = retryAllowed };
		}
	}
}
