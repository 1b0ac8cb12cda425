// Stand-in for Google's Firebase Auth SDK (sign-in service, not rebuilt): users are kept in memory for the
// life of the process. Email/password accounts are created and checked here; a Google or Facebook credential
// carries its provider's user id in its token ("google:<id>:<random>", "fb:<id>:<random>", as the Google and
// Facebook stand-ins issue them), so the same provider user always gets the same Firebase account.
// Hook (not Firebase's): FirebaseAuth.Reset() forgets every user, the signed-in one and the StateChanged subscribers.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
	public sealed class FirebaseAuth
	{
		// Error codes of the faults below (the SDK's AuthError numbering is not reproduced).
		const int ERROR_INVALID_CREDENTIAL = 1;
		const int ERROR_MISSING_EMAIL = 2;
		const int ERROR_MISSING_PASSWORD = 3;
		const int ERROR_INVALID_EMAIL = 4;
		const int ERROR_WEAK_PASSWORD = 5;
		const int ERROR_EMAIL_ALREADY_IN_USE = 6;
		const int ERROR_USER_NOT_FOUND = 7;
		const int ERROR_WRONG_PASSWORD = 8;

		const int MIN_PASSWORD_LENGTH = 6;

		static readonly FirebaseAuth s_instance = new FirebaseAuth();

		readonly object m_lock = new object();
		readonly Dictionary<string, FirebaseUser> m_byEmail = new Dictionary<string, FirebaseUser>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> m_passwords = new Dictionary<string, string>();   // user id -> password
		readonly Dictionary<string, FirebaseUser> m_byProviderUser = new Dictionary<string, FirebaseUser>(); // "google:<id>" -> user
		FirebaseUser m_current;
		EventHandler m_stateChanged;

		public static FirebaseAuth DefaultInstance
		{
			get { return s_instance; }
		}

		public FirebaseUser CurrentUser
		{
			get { lock (m_lock) { return m_current; } }
		}

		public event EventHandler StateChanged
		{
			add { lock (m_lock) { m_stateChanged += value; } }
			remove { lock (m_lock) { m_stateChanged -= value; } }
		}

		public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
		{
			return Task.Run(() => {
				CheckEmailAndPassword(email, password);
				if (password.Length < MIN_PASSWORD_LENGTH)
					throw new FirebaseException(ERROR_WEAK_PASSWORD, "The given password is invalid. Password should be at least 6 characters.");
				FirebaseUser user;
				lock (m_lock) {
					if (m_byEmail.ContainsKey(email))
						throw new FirebaseException(ERROR_EMAIL_ALREADY_IN_USE, "The email address is already in use by another account.");
					user = new FirebaseUser(NewUserId(), email, false);
					m_byEmail[email] = user;
					m_passwords[user.UserId] = password;
				}
				SetCurrent(user);
				return user;
			});
		}

		public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
		{
			return Task.Run(() => {
				CheckEmailAndPassword(email, password);
				FirebaseUser user;
				lock (m_lock) {
					if (!m_byEmail.TryGetValue(email, out user))
						throw new FirebaseException(ERROR_USER_NOT_FOUND, "There is no user record corresponding to this identifier. The user may have been deleted.");
					if (m_passwords[user.UserId] != password)
						throw new FirebaseException(ERROR_WRONG_PASSWORD, "The password is invalid or the user does not have a password.");
				}
				SetCurrent(user);
				return user;
			});
		}

		public Task<FirebaseUser> SignInWithCredentialAsync(Credential credential)
		{
			return Task.Run(() => {
				string providerUserId = credential == null ? null : credential.ProviderUserId();
				if (providerUserId == null)
					throw new FirebaseException(ERROR_INVALID_CREDENTIAL, "The supplied auth credential is malformed or has expired.");
				string key = credential.Provider + ":" + providerUserId;
				FirebaseUser user;
				lock (m_lock) {
					if (!m_byProviderUser.TryGetValue(key, out user)) {
						user = new FirebaseUser(NewUserId(), null, true);
						m_byProviderUser[key] = user;
					}
				}
				SetCurrent(user);
				return user;
			});
		}

		public void SignOut()
		{
			SetCurrent(null);
		}

		// Hook for tests: a fresh, empty user store.
		public static void Reset()
		{
			lock (s_instance.m_lock) {
				s_instance.m_byEmail.Clear();
				s_instance.m_passwords.Clear();
				s_instance.m_byProviderUser.Clear();
				s_instance.m_current = null;
				s_instance.m_stateChanged = null;
			}
		}

		static void CheckEmailAndPassword(string email, string password)
		{
			if (string.IsNullOrEmpty(email))
				throw new FirebaseException(ERROR_MISSING_EMAIL, "An email address must be provided.");
			if (string.IsNullOrEmpty(password))
				throw new FirebaseException(ERROR_MISSING_PASSWORD, "A password must be provided.");
			int at = email.IndexOf('@');
			if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1 || email.IndexOf(' ') >= 0)
				throw new FirebaseException(ERROR_INVALID_EMAIL, "The email address is badly formatted.");
		}

		// Raises StateChanged (on the calling thread, outside the lock) when the signed-in user changes.
		void SetCurrent(FirebaseUser user)
		{
			EventHandler handlers;
			lock (m_lock) {
				if (m_current == user)
					return;
				m_current = user;
				handlers = m_stateChanged;
			}
			if (handlers == null)
				return;
			foreach (EventHandler handler in handlers.GetInvocationList()) {
				try {
					handler(this, EventArgs.Empty);
				} catch (Exception e) {
					Engine.Log("FirebaseAuth StateChanged handler failed: " + e);
				}
			}
		}

		internal static string RandomHex(int bytes)
		{
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
		}

		static string NewUserId()
		{
			return RandomHex(14);
		}
	}

	public sealed class FirebaseUser
	{
		readonly object m_lock = new object();
		string m_token;

		internal FirebaseUser(string userId, string email, bool verified)
		{
			UserId = userId;
			Email = email;
			IsEmailVerified = verified;
		}

		public string DisplayName { get { return null; } }
		public string Email { get; private set; }
		public bool IsAnonymous { get { return false; } }
		public bool IsEmailVerified { get; private set; }
		public string PhoneNumber { get { return null; } }
		public Uri PhotoUrl { get { return null; } }
		public string ProviderId { get { return "firebase"; } }
		public string UserId { get; private set; }

		// The user's ID token: kept until a refresh is forced.
		public Task<string> TokenAsync(bool forceRefresh)
		{
			return Task.Run(() => {
				lock (m_lock) {
					if (forceRefresh || m_token == null)
						m_token = UserId + "." + FirebaseAuth.RandomHex(24);
					return m_token;
				}
			});
		}
	}

	public sealed class Credential
	{
		internal readonly string Provider;   // "google" or "fb", the prefix its token must carry
		internal readonly string Token;

		internal Credential(string provider, string token)
		{
			Provider = provider;
			Token = token;
		}

		// The provider's user id from a "<provider>:<id>:<random>" token, or null if the token is not one.
		internal string ProviderUserId()
		{
			if (Token == null)
				return null;
			string[] parts = Token.Split(':');
			if (parts.Length != 3 || parts[0] != Provider || parts[1].Length == 0 || parts[2].Length == 0)
				return null;
			return parts[1];
		}
	}

	public static class GoogleAuthProvider
	{
		public static Credential GetCredential(string idToken, string accessToken)
		{
			return new Credential("google", idToken);
		}
	}

	public static class FacebookAuthProvider
	{
		public static Credential GetCredential(string accessToken)
		{
			return new Credential("fb", accessToken);
		}
	}
}
