// Stand-in for the OneSignal SDK for Unity, v2 API (push notifications, not rebuilt): EndInit registers this
// device (a new player id and push token), IdsAvailable hands them on, the permission prompt is accepted.
// Every callback comes on a later frame on the main thread (UnityEngine.Engine.Post).
// Hooks (not OneSignal's): OneSignal.OpenNotification(json) plays the user opening a notification whose
// additional data is that JSON object (held until the app has initialised, as a notification that starts the
// app is); OneSignal.Reset() forgets the registration, handlers, observers and permission state.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public enum OSNotificationPermission
{
	NotDetermined,
	Denied,
	Authorized
}

public class OSPermissionState
{
	public bool hasPrompted;
	public OSNotificationPermission status;
}

public class OSPermissionStateChanges
{
	public OSPermissionState from;
	public OSPermissionState to;
}

public class OSNotificationPayload
{
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public OSNotificationPayload payload;
}

public class OSNotificationOpenedResult
{
	public OSNotification notification;
}

public class OneSignal
{
	public delegate void PromptForPushNotificationsUserResponse(bool accepted);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void PermissionObservable(OSPermissionStateChanges stateChanges);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public static event PermissionObservable permissionObserver;

	static readonly object s_lock = new object();
	static string s_playerId;           // null until EndInit registers the device
	static string s_pushToken;
	static NotificationOpened s_openedHandler;
	static readonly List<IdsAvailableCallback> s_idsWaiting = new List<IdsAvailableCallback>();
	static readonly List<OSNotificationOpenedResult> s_openedWaiting = new List<OSNotificationOpenedResult>();
	static bool s_hasPrompted;
	static OSNotificationPermission s_status = OSNotificationPermission.NotDetermined;

	public class UnityBuilder
	{
		internal string appID;
		internal NotificationOpened notificationOpened;

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpened)
		{
			notificationOpened = inNotificationOpened;
			return this;
		}

		public void EndInit()
		{
			OneSignal.Init(this);
		}
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		UnityBuilder builder = new UnityBuilder();
		builder.appID = appID;
		return builder;
	}

	static void Init(UnityBuilder builder)
	{
		if (string.IsNullOrEmpty(builder.appID))
			throw new ArgumentException("OneSignal: an app id is required");
		lock (s_lock) {
			s_openedHandler = builder.notificationOpened;
			if (s_playerId == null) {
				s_playerId = Guid.NewGuid().ToString();
				// A push token is always made here; OneSignal can report a null token when push
				// registration fails.
				s_pushToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
			}
			foreach (IdsAvailableCallback callback in s_idsWaiting)
				PostIds(callback);
			s_idsWaiting.Clear();
			if (s_openedHandler != null) {
				foreach (OSNotificationOpenedResult result in s_openedWaiting)
					PostOpened(s_openedHandler, result);
				s_openedWaiting.Clear();
			}
		}
	}

	// Called once with the ids, on a later frame after the device is registered.
	public static void IdsAvailable(IdsAvailableCallback inIdsAvailable)
	{
		lock (s_lock) {
			if (s_playerId != null)
				PostIds(inIdsAvailable);
			else
				s_idsWaiting.Add(inIdsAvailable);
		}
	}

	// The user accepts: the permission becomes Authorized (observers told if that changed), then the answer.
	public static void PromptForPushNotificationsWithUserResponse(PromptForPushNotificationsUserResponse inDelegate)
	{
		Engine.Post(() => {
			OSPermissionStateChanges changes = new OSPermissionStateChanges();
			lock (s_lock) {
				changes.from = new OSPermissionState { hasPrompted = s_hasPrompted, status = s_status };
				s_hasPrompted = true;
				// Always Authorized here; on a device the user may decline, and inDelegate then
				// gets false.
				s_status = OSNotificationPermission.Authorized;
				changes.to = new OSPermissionState { hasPrompted = s_hasPrompted, status = s_status };
			}
			PermissionObservable observers = permissionObserver;
			if (observers != null && (changes.from.hasPrompted != changes.to.hasPrompted || changes.from.status != changes.to.status))
				observers(changes);
			if (inDelegate != null)
				inDelegate(true);
		});
	}

	// Hook: the user opens a notification whose additional data is the JSON object json.
	public static void OpenNotification(string json)
	{
		Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		if (data == null)
			throw new ArgumentException("OneSignal.OpenNotification: the payload must be a JSON object");
		OSNotificationOpenedResult result = new OSNotificationOpenedResult {
			notification = new OSNotification { payload = new OSNotificationPayload { additionalData = data } }
		};
		lock (s_lock) {
			if (s_openedHandler != null)
				PostOpened(s_openedHandler, result);
			else
				s_openedWaiting.Add(result);
		}
	}

	// Hook for tests.
	public static void Reset()
	{
		lock (s_lock) {
			s_playerId = null;
			s_pushToken = null;
			s_openedHandler = null;
			s_idsWaiting.Clear();
			s_openedWaiting.Clear();
			s_hasPrompted = false;
			s_status = OSNotificationPermission.NotDetermined;
		}
		permissionObserver = null;
	}

	static void PostIds(IdsAvailableCallback callback)
	{
		string playerId = s_playerId;
		string pushToken = s_pushToken;
		if (callback != null)
			Engine.Post(() => callback(playerId, pushToken));
	}

	static void PostOpened(NotificationOpened handler, OSNotificationOpenedResult result)
	{
		Engine.Post(() => handler(result));
	}
}
