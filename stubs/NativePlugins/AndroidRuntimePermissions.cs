// Stand-in for the AndroidRuntimePermissions plugin (Android's runtime permission dialogs, a device feature, not
// rebuilt): a permission is ShouldAsk until the app asks for it, and every permission asked is granted.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidRuntimePermissions
{
	public enum Permission { Denied, Granted, ShouldAsk }

	public delegate void PermissionCallbackAsync(string permission, Permission result);

	// The answer to one request (the app only declares fields of this type).
	public class PermissionResult
	{
		public string permission;
		public Permission result;
	}

	static readonly object m_lock = new object();
	static readonly HashSet<string> m_granted = new HashSet<string>();

	public static Permission CheckPermission(string permission)
	{
		lock (m_lock)
			return m_granted.Contains(permission) ? Permission.Granted : Permission.ShouldAsk;
	}

	// The user grants it at once; the app hears the answer on a later frame.
	public static void RequestPermissionAsync(string permission, PermissionCallbackAsync callback)
	{
		// Always granted here; on Android the user may deny it.
		lock (m_lock)
			m_granted.Add(permission);
		if (callback != null)
			Engine.Post(() => callback(permission, Permission.Granted));
	}

	// Hook: forget every permission granted.
	public static void Reset()
	{
		lock (m_lock)
			m_granted.Clear();
	}
}
