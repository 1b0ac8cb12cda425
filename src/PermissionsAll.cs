using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using belvevik;

using Vuforia;

using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

#if UNITY_ANDROID
using UnityEngine.Android;
#elif UNITY_IOS
using UnityEngine.iOS;
#endif

public class PermissionsAll : MonoBehaviour
{
	public static int bluState = 0;
	
	private static AndroidRuntimePermissions.PermissionResult RESULT_CAMERA;
	private static AndroidRuntimePermissions.PermissionResult RESULT_STORAGE;
	private static AndroidRuntimePermissions.PermissionResult RESULT_LOCATION;
	private static OneSignal.PromptForPushNotificationsUserResponse RESULT_PUSH;

	public static void GetPermission(string name){
		AndroidJavaClass osVersion = new AndroidJavaClass("android.os.Build$VERSION");
		if (osVersion.GetStatic<int>("SDK_INT") >= 23) {
			if (name == "camera") {
				AndroidRuntimePermissions.RequestPermissionAsync (
					"android.permission.CAMERA",
					(string permissionName, AndroidRuntimePermissions.Permission permissionResult) => {
						PermissionChanged();
					}
				);
			}
			if (name == "media") {
				AndroidRuntimePermissions.RequestPermissionAsync (
					"android.permission.WRITE_EXTERNAL_STORAGE",
					(string permissionName, AndroidRuntimePermissions.Permission permissionResult) => {
						PermissionChanged();
					}
				);
			}
			if (name == "location") {
				AndroidRuntimePermissions.RequestPermissionAsync (
					"android.permission.ACCESS_COARSE_LOCATION",
					(string permissionName, AndroidRuntimePermissions.Permission permissionResult) => {
						PermissionChanged();
						if(permissionResult == AndroidRuntimePermissions.Permission.Granted){
							CloudRecoEventHandler.Instance.StartCoroutine(LocationProvider.Init());
						}
					}
				);
			}
		}
		osVersion.Dispose();
		if (name == "bluetooth"){
		}
		if (name == "push"){
			try{
				OneSignal.PromptForPushNotificationsWithUserResponse((bool answer) => {});				
			}catch{
				BelvevikDebug.LogLine("Error with OneSignal.PromptForPushNotificationsWithUserResponse");
			}
		}
	}
	
	public static int GetStatus(string name){
		if (name == "camera") {
			var state = AndroidRuntimePermissions.CheckPermission("android.permission.CAMERA");
			if (state == AndroidRuntimePermissions.Permission.Denied) {
				return 2;
			}else if (state == AndroidRuntimePermissions.Permission.Granted) {
				return 1;
			}else{
				return 4;
			}
		} else if (name == "location") {
			var state = AndroidRuntimePermissions.CheckPermission("android.permission.ACCESS_COARSE_LOCATION");
			if (state == AndroidRuntimePermissions.Permission.Denied) {
				return 2;
			}else if (state == AndroidRuntimePermissions.Permission.Granted) {
				return 1;
			}else{
				return 4;
			}
		} else if (name == "push") {
			return 1;
		} else if (name == "media") {
			var state = NativeGallery.CheckPermission();
			
			if (state == NativeGallery.Permission.Denied) {
				return 2;
			}else if (state == NativeGallery.Permission.Granted) {
				return 1;
			}else{
				return 4;
			}
		} else if (name == "bluetooth") {
			return 2;
		}
		return 0;		
	}
	
	public static string[] GetAllStatus(){
		string[] outputs = new string[]{
			GetStatus("camera").ToString(),
			GetStatus("bluetooth").ToString(),
			GetStatus("media").ToString(),
			GetStatus("location").ToString(),
			GetStatus("push").ToString()
		};
		return outputs;
	}
	
	public static void PermissionChanged() {
		string cameraStatus = GetStatus("camera").ToString();
		string bluetoothStatus = GetStatus("bluetooth").ToString();
		string storageStatus = GetStatus("media").ToString();
		string locationStatus = GetStatus("location").ToString();
		string pushStatus = GetStatus("push").ToString();
		
		string json = "{";
		json+="\"Camera\"   : \""+cameraStatus+"\", ";
		json+="\"Bluetooth\"  : \""+bluetoothStatus+"\", ";
		json+="\"Storage\" : \""+storageStatus+"\", ";
		json+="\"Location\" : \""+locationStatus+"\", ";
		json+="\"Push\" : \""+pushStatus+"\"";
		json+="}";

		AppManager.SendJSCallBack("exposedCallbacks.setPermission(\""+Helper.escape_json(json)+"\");", false, false);
	}
	
    public static void OnPermissionOneSignal(OSPermissionStateChanges stateChanges){
		PermissionChanged();
	}
}
