/*
 * Sign-in providers an account can use; None is zero, the default value.
 */
namespace BrisaTec.Ccg {
	public enum OAuthProvider {
		None,
		Rhino,
		Google,
		Facebook,
		Twitch,
	}
}
