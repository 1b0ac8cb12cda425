// Stand-in for the Facebook SDK for Unity (Facebook.Unity; sign-in, not rebuilt): Init, ActivateApp and a
// login that answers on a later frame (UnityEngine.Engine.Post) for one fixed device user, with a new access
// token each time ("fb:<user id>:<random>", which the Firebase stand-in reads) and a RawResult JSON; LogOut.
// Hook (not Facebook's): FB.Reset() un-initialises the SDK and forgets the token.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		bool Cancelled { get; }
		string Error { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public sealed class AccessToken
	{
		static readonly object s_lock = new object();
		static AccessToken s_current;

		internal AccessToken(string tokenString, string userId, DateTime expirationTime)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
		}

		public static AccessToken CurrentAccessToken
		{
			get { lock (s_lock) { return s_current; } }
			internal set { lock (s_lock) { s_current = value; } }
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }

		public override string ToString()
		{
			return "AccessToken(UserId=" + UserId + ", ExpirationTime=" + ExpirationTime.ToString("o") + ")";
		}
	}

	public static class FB
	{
		// The one Facebook user of this device.
		const string DEVICE_USER_ID = "100000000000001";
		static readonly TimeSpan TOKEN_LIFETIME = TimeSpan.FromDays(60);

		static readonly object s_lock = new object();
		static bool s_initialized;

		public static bool IsInitialized
		{
			get { lock (s_lock) { return s_initialized; } }
		}

		// Initialised on a later frame, then onInitComplete. There is no Facebook UI here, so onHideUnity is never called.
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			Engine.Post(() => {
				lock (s_lock) {
					s_initialized = true;
				}
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		// Would log the app-activation event to Facebook: nothing to do here.
		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			List<string> granted = new List<string>(permissions ?? new string[0]);
			Engine.Post(() => {
				LoginResult result;
				if (!IsInitialized) {
					result = new LoginResult(null, "FB.Init() has not been called", null);
				} else {
					string tokenString = "fb:" + DEVICE_USER_ID + ":" + Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
					DateTime expiration = DateTime.UtcNow + TOKEN_LIFETIME;
					AccessToken token = new AccessToken(tokenString, DEVICE_USER_ID, expiration);
					AccessToken.CurrentAccessToken = token;
					Dictionary<string, object> raw = new Dictionary<string, object>();
					raw["access_token"] = tokenString;
					raw["user_id"] = DEVICE_USER_ID;
					raw["expiration_timestamp"] = new DateTimeOffset(expiration).ToUnixTimeSeconds().ToString();
					raw["granted_permissions"] = granted;
					raw["declined_permissions"] = new List<string>();
					result = new LoginResult(token, null, JsonSerializer.Serialize(raw));
				}
				if (callback != null)
					callback(result);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		// Hook for tests.
		public static void Reset()
		{
			lock (s_lock) {
				s_initialized = false;
			}
			AccessToken.CurrentAccessToken = null;
		}

		sealed class LoginResult : ILoginResult
		{
			public LoginResult(AccessToken token, string error, string raw)
			{
				AccessToken = token;
				Error = error;
				RawResult = raw;
			}

			public AccessToken AccessToken { get; private set; }
			public bool Cancelled { get { return false; } }
			public string Error { get; private set; }
			public string RawResult { get; private set; }
		}
	}
}
