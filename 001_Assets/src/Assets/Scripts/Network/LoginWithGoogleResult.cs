namespace BrisaTec.Ccg
{
	/// <summary>How a Google sign-in on the device ended: its error code, and on success the code to link the account with.</summary>
	public class LoginWithGoogleResult
	{
		public LoginWithGoogleResultErrorCode ErrorCode;
		public string Code;

		public LoginWithGoogleResult(LoginWithGoogleResultErrorCode errorCode, string code = null)
		{
			ErrorCode = errorCode;
			Code = code;
		}
	}
}
