/*
 * Signs a user in through Firebase email and password, Facebook or Google, and reports each
 * outcome to the web layer as a small JSON string. Facebook and Google first yield a provider
 * token, which is kept in mOrigProvider and mToken and then exchanged for a Firebase credential.
 * Every path that reaches Firebase ends in HandleResultFirebase, which sends Success, Error or
 * Cancelled through CloudRecoEventHandler.Instance.UserToWeb. Separately, AuthStateChanged pushes
 * SignedIn or SignedOut to JavaScript, with mAnswer holding the last signed-in JSON. Start must
 * have run and the Firebase dependency check must have finished before mAuth is usable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Google;
using Facebook.Unity;

namespace belvevik 
{
	public partial class AuthProvider : MonoBehaviour
	{
		FirebaseUser mUser;
		string mOrigProvider;
		string mToken;
		/// <summary>
		/// Starts as an empty object, so a SignedOut message sent before any sign-in still carries
		/// valid JSON.
		/// </summary>
		string mAnswer = "{}";

		private Google.GoogleSignInConfiguration mGoogleConfiguration;

		private Firebase.Auth.FirebaseAuth mAuth;

		/// <summary>
		/// Set in Awake, so the most recently awakened component is the one reachable here.
		/// </summary>
		public static AuthProvider instance = null;

		public enum Provider
		{
			FireBase,
			FB,
			Google
		}

		public AuthProvider()
		{
		}

		void Awake()
		{
			instance = this;
		}

		void Start() 
		{
			if (!FB.IsInitialized) {
				FB.Init(() => {

					if (FB.IsInitialized) {
						FB.ActivateApp();
					} else {
						UnityEngine.Debug.LogError("Couldn't initialize");
					}
				},
					(isGameShown) => {
						// While the game is hidden, Facebook's callback stops game time, and it
						// restores normal speed when the game is shown again.
						if (!isGameShown) {
							Time.timeScale = 0;
						} else {
							Time.timeScale = 1;
						}
					}
				);

			} else {
				FB.ActivateApp();
			}

			//FirebaseInit
			Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith (task => {
				var dependencyStatus = task.Result;
				if (dependencyStatus == Firebase.DependencyStatus.Available) {
					mAuth = Firebase.Auth.FirebaseAuth.DefaultInstance;
					mUser = mAuth.CurrentUser;
					
					try {
						Firebase.Auth.FirebaseAuth.DefaultInstance.StateChanged += AuthStateChanged;
					}
					catch (Exception e) {
						BelvevikDebug.LogLine ("AuthStateChanged Error: " + e.Message);
					}
						
				} else {
					BelvevikDebug.LogLine(String.Format(
						"Could not resolve all Firebase dependencies: {0}", dependencyStatus));
				}
			});

			// Only built here, and applied to GoogleSignIn inside Login, so a Google login needs
			// Start to have run first.
			mGoogleConfiguration = new Google.GoogleSignInConfiguration{
				WebClientId = Constants.WEB_CLIENT_ID,
				RequestIdToken = true
			};
		}

		/// <summary>
		/// A true result only means the request was started, because the outcome arrives later
		/// through UserToWeb. Only a synchronous exception on the Firebase path, such as a null
		/// mAuth, or an undefined enum value makes it false.
		/// </summary>
		public bool Login( Provider provider, 
			string login = "",string password = "", bool newUser = false)
		{
			bool result = true;

			switch (provider) {
			case Provider.FireBase:
					
					try {
						if (newUser) {
							mAuth.CreateUserWithEmailAndPasswordAsync (login, password).ContinueWith (task => {
								HandleResultFirebase (task);
							});
						} else {
							// The login type is stored before the attempt, so FireBaseUserToJson
							// can fall back to it when mOrigProvider is empty.
							Persistent.SetStringValue (Persistent.LOGIN_TYPE, "firebase");
							mAuth.SignInWithEmailAndPasswordAsync (login, password).ContinueWith (task => {
								HandleResultFirebase (task);
							});
						}
					}
					catch (Exception e) {
						BelvevikDebug.LogLine ("case Provider.FireBase: " + e.Message);	
						CloudRecoEventHandler.Instance.UserToWeb (SingleFieldJson ("Error", e.Message));
						result = false;
					}

			break;

			case Provider.FB:

					FB.LogInWithReadPermissions(new List<string> { "public_profile", "email" },
					task => {
						OnAuthenticationFinishedFB(task);
					});
			break;

			case Provider.Google:

				Google.GoogleSignIn.Configuration = mGoogleConfiguration;
				Google.GoogleSignIn.Configuration.UseGameSignIn = false;
				Google.GoogleSignIn.Configuration.RequestEmail = true;
				Google.GoogleSignIn.Configuration.RequestIdToken = true;


				Google.GoogleSignIn.DefaultInstance.SignIn().ContinueWith(task => {
					OnAuthenticationFinishedGoogle(task);
				});
			break;

			default:
				
				result = false;
				break;
			}

			return result;
		}

		/// <summary>
		/// Each sign-out step is guarded on its own, so a failure in one is only logged, the other
		/// still runs, and the method still returns true.
		/// </summary>
		public bool Logout()
		{
			try {
				// Facebook is only logged out when a current token exists.
				if (Facebook.Unity.AccessToken.CurrentAccessToken != null &&
						!string.IsNullOrEmpty (Facebook.Unity.AccessToken.CurrentAccessToken.ToString ())) {
					FB.LogOut ();	
				}
			}
			catch (Exception e) {
				BelvevikDebug.LogLine ("GoogleSignIn Logout: " + e.Message);	
			}

			try {
				if (mAuth.CurrentUser != null) {
					mAuth.SignOut ();
				}
			}
			catch (Exception e) {
				BelvevikDebug.LogLine ("Firebase Logout:", e.Message);
			}

			return true;
		}

		public void GetState()
		{
			string result_json = String.Empty;
			try
			{
				// Three outcomes: auth not initialised gives an error object, no user gives
				// SignedOut, and a user gives SignedIn once a fresh token arrives.
				if (mAuth == null) {
					result_json = "{\"error\": \"Auth not ready\"}";
				} 
				else if (mAuth.CurrentUser == null) {
					mAnswer = "{}";
					result_json = "{\"SignedOut\": " + mAnswer + "}";
				}

				else 
				{
					mAuth.CurrentUser.TokenAsync(true).ContinueWith(token =>  {

						mAnswer = FireBaseUserToJson (mAuth.CurrentUser, String.Empty, token.Result);
						result_json = "{\"SignedIn\": " + mAnswer + "}";
						BelvevikDebug.LogLine ("GetState UserToWeb");
						CloudRecoEventHandler.Instance.UserToWeb (result_json);
					});
					// The signed-in reply is sent from the token continuation, so this return
					// skips the synchronous send below.
					return;
				}
			}
			catch (Exception e) {
				BelvevikDebug.LogLine ("GetState firebase error: " + e.Message);
			}
			
			// If an exception was caught, result_json is still empty and an empty string is sent.
			BelvevikDebug.LogLine ("GetState UserToWeb");
			CloudRecoEventHandler.Instance.UserToWeb (result_json);
		}

		void HandleResultFirebase (Task<FirebaseUser> task) {
			string result_json = String.Empty;
			if (task.IsCanceled) {
				result_json = SingleFieldJson ("Cancelled", GetFireBaseError (task.Exception));
			} else if (task.IsFaulted) {
				result_json = SingleFieldJson ("Error", GetFireBaseError (task.Exception));

			} else {
				// With an empty mOrigProvider, as after an email sign-in following a sign-out, the
				// provider name comes from the persisted login type instead.
				result_json = "{\"Success\": " + FireBaseUserToJson (task.Result, mOrigProvider, mToken) + "}";
			}

			BelvevikDebug.LogLine ("HandleResultFirebase UserToWeb");
			CloudRecoEventHandler.Instance.UserToWeb (result_json);
		}
						
		void OnAuthenticationFinishedGoogle(Task<GoogleSignInUser> task) {
			string result_json = String.Empty;
			if (task.IsCanceled) {
				result_json = SingleFieldJson ("Cancelled", GetFireBaseError (task.Exception));
			} else if (task.IsFaulted) {
				// The message of the first inner exception is what gets reported.
				result_json = SingleFieldJson ("Error", task.Exception.InnerExceptions[0].Message);
			} else {
				Credential credential = GoogleAuthProvider.GetCredential (task.Result.IdToken, null);
				mOrigProvider = "google";
				mToken = task.Result.IdToken;
				// The provider name and token are recorded before the Firebase exchange, so
				// HandleResultFirebase can include them in the Success JSON.
				Persistent.SetStringValue (Persistent.LOGIN_TYPE, mOrigProvider);

				mAuth.SignInWithCredentialAsync (credential).ContinueWith (new_task => {
					HandleResultFirebase (new_task);		
				});
				return;
			}

			BelvevikDebug.LogLine ("OnAuthenticationFinishedGoogle UserToWeb");
			CloudRecoEventHandler.Instance.UserToWeb (result_json);
		}

		void OnAuthenticationFinishedFB(IResult result) {
			string result_json = String.Empty;
			try {
				// The checks run in order: cancellation, then an error text, then a non-empty raw
				// result. A result with none of these leaves result_json empty, and an empty
				// string is sent.
				if (result.Cancelled) {
					result_json = SingleFieldJson ("Cancelled", result.Error);
				} else if (!string.IsNullOrEmpty(result.Error)) {
					result_json = SingleFieldJson ("Error", result.Error);
				} else if (!string.IsNullOrEmpty(result.RawResult)) {
					mOrigProvider = "fb";
					Persistent.SetStringValue(Persistent.LOGIN_TYPE, "fb");
					mToken = AccessToken.CurrentAccessToken.TokenString;
					Credential credential = Firebase.Auth.FacebookAuthProvider.GetCredential (mToken);
					mAuth.SignInWithCredentialAsync (credential).ContinueWith (task => {
						HandleResultFirebase (task);
					});
					return;
				}
			}
			catch (Exception e) {
				BelvevikDebug.LogLine ("OnAuthenticationFinishedFB: " + e.Message);	
			}

			BelvevikDebug.LogLine ("OnAuthenticationFinishedFB UserToWeb");
			CloudRecoEventHandler.Instance.UserToWeb (result_json);
		}

		// Track ID token changes.
		void AuthStateChanged(object sender, System.EventArgs eventArgs) {

			// On sign-out, mAnswer still holds the last signed-in JSON, so the message carries it
			// before it is reset.
			if (mAuth.CurrentUser == null) {
				string result_json = "{\"SignedOut\": " + mAnswer + "}";

				BelvevikDebug.LogLine ("AuthStateChanged 1");
				// The log is cut to 90 characters: a 200-character message logs its first 90, and
				// a 40-character one logs whole.
				BelvevikDebug.LogLine (result_json.Substring (0, result_json.Length < 90 ? result_json.Length : 90));
				AppManager.SendJSCallBack("_auth_callback('" + Helper.escape_json(result_json) + "')", true, true);
				mAnswer = "{}";
				// Clearing these means a later email sign-in reports the persisted login type
				// instead of the previous provider's token.
				mToken = string.Empty;
				mOrigProvider = String.Empty;
			} else {
				mAuth.CurrentUser.TokenAsync (true).ContinueWith (token => {

					mAnswer = FireBaseUserToJson (mAuth.CurrentUser, String.Empty, token.Result);
					string result_json = "{\"SignedIn\": " + mAnswer + "}";

					BelvevikDebug.LogLine ("AuthStateChanged 2");
					BelvevikDebug.LogLine (result_json.Substring (0, result_json.Length < 90 ? result_json.Length : 90));
					AppManager.SendJSCallBack("_auth_callback('" + Helper.escape_json(result_json) + "')", true, true);
				});
			}
		}

		private string FireBaseUserToJson(FirebaseUser user, 
			string origProvider = "", string token = "")
		{
			// Only an empty string triggers the fallback, so a null origProvider is written out as
			// an empty value.
			if (origProvider == String.Empty) {
				origProvider = Persistent.GetStringValue (Persistent.LOGIN_TYPE);
			}

			Dictionary<string, object> fields = new Dictionary<string, object>();
			// Concatenating with an empty string turns null values into empty strings and bools
			// into "True" or "False", so every field serialises as a string.
			fields.Add ("DisplayName", "" + user.DisplayName);
			fields.Add ("Email", "" + user.Email);
			fields.Add ("IsAnonymous", "" + user.IsAnonymous);
			fields.Add ("IsEmailVerified", "" + user.IsEmailVerified);
			fields.Add ("PhoneNumber", "" + user.PhoneNumber);
			fields.Add ("PhotoUrl", "" + user.PhotoUrl);
			fields.Add ("ProviderId", "" + user.ProviderId);
			fields.Add ("UserId", "" + user.UserId);
			fields.Add ("OrigProviderId", "" + origProvider);
			fields.Add ("Token", "" + token);

			return MiniJSON.Json.Serialize (fields);
		}

		private static string SingleFieldJson(string key, string value)
		{
			Dictionary<string, object> fields = new Dictionary<string, object>();
			// A null value becomes an empty string, so the key always maps to a string.
			fields.Add (key, value ?? String.Empty);
			return MiniJSON.Json.Serialize (fields);
		}
	}
}
