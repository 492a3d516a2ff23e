/*
 * Declares four string keys for ways a code redemption can fail, and a plain data record for one
 * redemption code's availability window, enable and delete state, redeem limit and count, and
 * reward loot table.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class SRedemptionCode
    {
        public const string KeyCodeInvalid = "RedemptionCodeInvalid";
        public const string KeyCodeInactive = "RedemptionCodeInactive";
        public const string KeyCodeExpired = "RedemptionCodeExpired";
        public const string KeyAlreadyRedeemed = "RedemptionCodeAlreadyRedeemed";
    }

	public class RedemptionCodeData
	{
        public int Id;
        public string Name;
        public bool IsEnabled;
        /// <summary>
        /// Null when the code has no delete time.
        /// </summary>
        public DateTime? DeleteTimestamp;
        public DateTime AvailableStart;
        public DateTime AvailableEnd;
        public long RedeemCountLimit;
		public GUID RewardLootTable;
        public bool IsMultipleRedeemsPerGroupEnabled;
		public int CodeId;
		public long RedeemCount;
	}
}
