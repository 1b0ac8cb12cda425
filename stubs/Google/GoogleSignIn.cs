// Stand-in for the Google Sign-In plugin for Unity (namespace Google; sign-in, not rebuilt): SignIn() completes
// on another thread with the one Google user of this device and a new ID token each time
// ("google:<user id>:<random>", which the Firebase stand-in reads). It needs GoogleSignIn.Configuration set.
// Hook (not Google's): CancelNextSignIn, the user closes the next sign-in; its task ends cancelled.
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Google
{
	public class GoogleSignInConfiguration
	{
		public string WebClientId { get; set; }
		public bool RequestIdToken { get; set; }
		public bool UseGameSignIn { get; set; }
		public bool RequestEmail { get; set; }
	}

	public class GoogleSignInUser
	{
		internal GoogleSignInUser(string userId, string idToken, string email, string displayName)
		{
			UserId = userId;
			IdToken = idToken;
			Email = email;
			DisplayName = displayName;
		}

		public string UserId { get; private set; }
		public string IdToken { get; private set; }
		public string Email { get; private set; }
		public string DisplayName { get; private set; }
	}

	public class GoogleSignIn
	{
		// The one Google account of this device.
		const string DEVICE_USER_ID = "100000000000000000001";
		const string DEVICE_USER_EMAIL = "device.user@example.com";
		const string DEVICE_USER_NAME = "Device User";

		static readonly object s_lock = new object();
		static readonly GoogleSignIn s_instance = new GoogleSignIn();
		static GoogleSignInConfiguration s_configuration;
		public static bool CancelNextSignIn;

		public static GoogleSignInConfiguration Configuration
		{
			get { lock (s_lock) { return s_configuration; } }
			set { lock (s_lock) { s_configuration = value; } }
		}

		public static GoogleSignIn DefaultInstance
		{
			get { return s_instance; }
		}

		// The ID token and email are given only when the configuration asks for them.
		public Task<GoogleSignInUser> SignIn()
		{
			GoogleSignInConfiguration config = Configuration;
			if (CancelNextSignIn) {
				CancelNextSignIn = false;
				return Task.FromCanceled<GoogleSignInUser>(new CancellationToken(true));
			}
			return Task.Run(() => {
				if (config == null)
					throw new InvalidOperationException("GoogleSignIn.Configuration must be set before signing in");
				string idToken = null;
				if (config.RequestIdToken)
					idToken = "google:" + DEVICE_USER_ID + ":" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
				// A fixed account here; the plugin returns the account the user signs in with.
				return new GoogleSignInUser(DEVICE_USER_ID, idToken, config.RequestEmail ? DEVICE_USER_EMAIL : null, DEVICE_USER_NAME);
			});
		}
	}
}
