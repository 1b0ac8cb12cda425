// Stand-in for the NativeCamera plugin (the phone's camera app, a device feature, not rebuilt): taking a picture
// copies the picture in front of Vuforia's camera (CameraDevice.Instance.Picture) to a file in the cache.
using System;
using System.IO;
using UnityEngine;

public static class NativeCamera
{
	public enum Permission { Denied, Granted, ShouldAsk }

	public delegate void CameraCallback(string path);

	// Calls back on a later frame with the copy's path, or null when the camera shows no picture.
	public static Permission TakePicture(CameraCallback callback, int maxSize = -1)
	{
		string result = null;
		string picture = Vuforia.CameraDevice.Instance.Picture;
		if (!string.IsNullOrEmpty(picture) && File.Exists(picture))
		{
			try
			{
				Directory.CreateDirectory(Application.temporaryCachePath);
				string copy = Path.Combine(Application.temporaryCachePath,
					"camera_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(picture));
				File.Copy(picture, copy, true);
				result = copy;
			}
			catch (Exception e)
			{
				Engine.Log("NativeCamera: " + e.Message);
			}
		}
		if (callback != null)
			Engine.Post(() => callback(result));
		return Permission.Granted;
	}

	// The image file as a texture; null when it can't be read. (maxSize is not applied.)
	public static Texture2D LoadImageAtPath(string path, int maxSize = -1)
	{
		return NativeGallery.LoadImageAtPath(path, maxSize);
	}
}
