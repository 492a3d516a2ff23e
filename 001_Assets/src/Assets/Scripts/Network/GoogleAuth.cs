/*
 * Google sign-in completion callback and error codes; every code has an explicit value, so member
 * order does not affect the values.
 */
namespace BrisaTec.Ccg {
	public delegate void LoginWithGoogleCompleted(LoginWithGoogleResult loginResult);

	public enum LoginWithGoogleResultErrorCode {
		Success = 0,

		SignInCancelled = 12501,
		SignInCurrentlyInProgress = 12502,
		SignInFailed = 12500,
		CcgInternalError = 12601,

		InternalError = 8,
		NetworkError = 7,
		Timeout = 15,

		NotSupported = -1,
	}
}
