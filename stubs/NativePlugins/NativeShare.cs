// Stand-in for the NativeShare plugin (the phone's share sheet, a device feature, not rebuilt): Share prints
// each file shared and keeps them in the hook LastShared.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
	static readonly object m_lock = new object();
	static List<string> m_lastShared = new List<string>();

	readonly List<string> m_files = new List<string>();

	public NativeShare AddFile(string path)
	{
		m_files.Add(path);
		return this;
	}

	public void Share()
	{
		// Only logged here; no share sheet opens.
		foreach (string file in m_files)
			Engine.Log("share: " + file);
		lock (m_lock)
			m_lastShared = new List<string>(m_files);
	}

	// Hook: the files of the last Share (a copy).
	public static List<string> LastShared
	{
		get { lock (m_lock) return new List<string>(m_lastShared); }
	}

	// Hook: forget what was shared.
	public static void Reset()
	{
		lock (m_lock)
			m_lastShared = new List<string>();
	}
}
