// Stand-in for the NativeGallery plugin (the phone's photo gallery, a device feature, not rebuilt): the gallery
// is a folder (hook GalleryPath); saving writes into it, picking gives its newest image.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class NativeGallery
{
	public enum Permission { Denied, Granted, ShouldAsk }

	public delegate void MediaSaveCallback(string error);
	public delegate void MediaPickCallback(string path);

	const string STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";
	static readonly string[] IMAGE_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp" };

	static readonly object m_lock = new object();
	static string m_galleryPath;

	// Hook: the gallery's folder, Application.persistentDataPath/Gallery unless set.
	public static string GalleryPath
	{
		get { lock (m_lock) return m_galleryPath ?? Path.Combine(Application.persistentDataPath, "Gallery"); }
		set { lock (m_lock) m_galleryPath = value; }
	}

	// Hook: the gallery folder back to its default.
	public static void Reset()
	{
		GalleryPath = null;
	}

	// Follows the storage permission of AndroidRuntimePermissions.
	public static Permission CheckPermission()
	{
		switch (AndroidRuntimePermissions.CheckPermission(STORAGE_PERMISSION))
		{
			case AndroidRuntimePermissions.Permission.Granted: return Permission.Granted;
			case AndroidRuntimePermissions.Permission.Denied: return Permission.Denied;
			default: return Permission.ShouldAsk;
		}
	}

	// Writes the image into the album's subfolder of the gallery; the callback (null error on success) on a later frame.
	public static void SaveImageToGallery(byte[] bytes, string album, string filename, MediaSaveCallback callback = null)
	{
		string error = null;
		try
		{
			string folder = Path.Combine(GalleryPath, album ?? string.Empty);
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(filename)), bytes);
		}
		catch (Exception e)
		{
			error = e.Message;
		}
		if (callback != null)
			Engine.Post(() => callback(error));
	}

	// The user picks the newest image of the gallery (null when there is none), on a later frame.
	public static void GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
	{
		string newest = null;
		string folder = GalleryPath;
		if (Directory.Exists(folder))
		{
			newest = Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.Where(f => IMAGE_EXTENSIONS.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.OrderByDescending(f => File.GetLastWriteTimeUtc(f))
				.FirstOrDefault();
		}
		if (callback != null)
			Engine.Post(() => callback(newest));
	}

	// The image file as a texture; null when it can't be read. (maxSize is not applied.)
	public static Texture2D LoadImageAtPath(string path, int maxSize = -1)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
			return null;
		Texture2D texture = new Texture2D(2, 2);
		return texture.LoadImage(File.ReadAllBytes(path)) ? texture : null;
	}
}
