/*
 * Static helpers used across the app. They cover Vuforia object-tracker and camera control,
 * localized Vuforia init error text, language choice from the system language, a HEAD-request URL
 * check, JSON string escaping, and device and version data gathered into strings or a dictionary.
 * The class holds no fields; every member reads the engine or plugin singletons when it is called.
 * The Vuforia tracker and camera must therefore exist before the recognition, torch and focus
 * helpers are used. The Facebook helper initializes the SDK on demand before activating the app.
 */
using Facebook.Unity;
using System;
using System.Net;
using UnityEngine;
using Vuforia;

namespace belvevik
{
    public class Helper
    {
        public static ObjectTracker GetObjectTracker()
        {
            // Returns whatever the Vuforia TrackerManager holds; ControlRecognition treats a null
            // result as a missing tracker.
            return TrackerManager.Instance.GetTracker<ObjectTracker>();
        }

        public static string GetLanguageCode(Languages language)
        {
            // Ukrainian maps to "ua", Russian to "ru", and every other value, English included, to
            // "en".
            return language == Languages.UKRAINIAN ? "ua" : (language == Languages.RUSSIAN ? "ru" : "en");
        }

        public static string GetVuforiaInitError(VuforiaUnity.InitError errorCode)
        {
            // Starts from the generic unknown-error text, so any code not matched below keeps it.
            string text = Language.GetMessage(Messages.UNKNOWN_ERROR);
            switch (errorCode)
            {
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_PRODUCT_TYPE_MISMATCH);
                    break;
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_CANCELED_KEY:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_CANCELED_KEY);
                    break;
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_NO_NETWORK_TRANSIENT);
                    break;
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_NO_NETWORK_PERMANENT);
                    break;
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_INVALID_KEY);
                    break;
                case VuforiaUnity.InitError.INIT_LICENSE_ERROR_MISSING_KEY:
                    text = Language.GetMessage(Messages.INIT_LICENSE_ERROR_MISSING_KEY);
                    break;
                // The camera-access and unsupported-device cases leave the unknown-error text in
                // place.
                case VuforiaUnity.InitError.INIT_NO_CAMERA_ACCESS:
                    break;
                case VuforiaUnity.InitError.INIT_DEVICE_NOT_SUPPORTED:
                    break;
                case VuforiaUnity.InitError.INIT_ERROR:
                    text = Language.GetMessage(Messages.INIT_ERROR);
                    break;
            }
            return text;
        }

        public static void ApplicationQuit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Stopping and starting both go through ControlRecognition; only the recognize flag
        /// chooses between StartRecognition and Stop on the tracker's TargetFinder.
        /// </summary>
        public static void StopScanning(bool tracking = false)
        {
            ControlRecognition(false, tracking);
        }

        public static void StartScanning()
        {
            ControlRecognition(true, true);
        }

        public static void ControlRecognition(bool recognize, bool tracking = true)
        {
            // The tracker is fetched fresh on each call; without one, nothing changes and only a
            // console line is written, which Log drops when Enabled is false.
            ObjectTracker objectTracker = GetObjectTracker();
            if (objectTracker != null)
            {
                if (recognize)
                {
                    objectTracker.TargetFinder.StartRecognition();
                }
                else
                {
                    objectTracker.TargetFinder.Stop();
                }
            }
            else
            {
                BelvevikDebug.Log("Could not find <ObjectTracker>");
            }
        }

        public static void SetLandscape(bool state, Vector2 pivot)
        {
            // Only a landscape device rotates; in any other orientation the GUI matrix is left as
            // it is. state picks the direction, +90 for true and -90 for false, so the two calls
            // are meant to come in pairs around the drawing.
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                GUIUtility.RotateAroundPivot(state ? 90f : -90f, pivot);
            }
        }

        public static bool URLValidation(string url)
        {
            bool result;
            try
            {
                // Maps the "http" prefix to HttpRequestCreator, which simply returns
                // WebRequest.CreateDefault for the URI, before the request is built.
                WebRequest.RegisterPrefix("http", new HttpRequestCreator());
                HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                // A HEAD request with a 2000 ms timeout asks only for the status, not the body.
                httpWebRequest.Method = "HEAD";
                httpWebRequest.Timeout = 2000;
                HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                // Only status 200 counts as valid. Anything that throws ends in the catch and
                // yields false: a timeout, an error status raised by GetResponse, or a non-HTTP
                // URL whose cast gives null.
                result = (httpWebResponse.StatusCode == HttpStatusCode.OK);
                httpWebResponse.Close();
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public static bool IsFlashLightPresented()
        {
            bool flag = CameraDevice.Instance.SetFlashTorchMode(true);
            CameraDevice.Instance.SetFlashTorchMode(false);
            return flag;
        }

        public static Languages GetDefaultLanguage()
        {
            Languages result = Languages.ENGLISH;
            if (Application.systemLanguage.Equals(SystemLanguage.Ukrainian))
            {
                result = Languages.UKRAINIAN;
            }
            if (Application.systemLanguage.Equals(SystemLanguage.Russian))
            {
                result = Languages.RUSSIAN;
            }
            return result;
        }

        public static System.Collections.IEnumerator TriggerAutoFocusAndEnableContinuousFocusIfSet()
        {
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO);
            yield return new WaitForSeconds(1f);
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        }

        public static void FBActivateApp()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(delegate ()
                {
                    FB.ActivateApp();
                }, null, null);
            }
        }

        /// <summary>
        /// Escapes tab, CR, LF, double quote, backslash and forward slash for use inside a JSON
        /// string; all other characters pass through unchanged. For a"b/c it returns a\"b\/c. A
        /// null input throws at json.Length.
        /// </summary>
        public static string escape_json(string json)
        {
            string text = string.Empty;
            for (int i = 0; i < json.Length; i++)
            {
                if (json[i] == '\t')
                {
                    text += "\\t";
                }
                else if (json[i] == '\r')
                {
                    text += "\\r";
                }
                else if (json[i] == '\n')
                {
                    text += "\\n";
                }
                else if (json[i] == '"')
                {
                    text += "\\\"";
                }
                else if (json[i] == '\\')
                {
                    text += "\\\\";
                }
                else if (json[i] == '/')
                {
                    text += "\\/";
                }
                else
                {
                    text += json[i];
                }
            }
            return text;
        }

        public static string DeviceOrientationToString(DeviceOrientation orientation)
        {
            // Codes "0" to "6" follow the order of the cases below; any value that is not listed
            // keeps "0", the same as Unknown.
            string result = "0";
            switch (orientation)
            {
                case DeviceOrientation.Unknown:
                    result = "0";
                    break;
                case DeviceOrientation.Portrait:
                    result = "1";
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                    result = "2";
                    break;
                case DeviceOrientation.LandscapeLeft:
                    result = "3";
                    break;
                case DeviceOrientation.LandscapeRight:
                    result = "4";
                    break;
                case DeviceOrientation.FaceUp:
                    result = "5";
                    break;
                case DeviceOrientation.FaceDown:
                    result = "6";
                    break;
            }
            return result;
        }

        public static System.Collections.Generic.Dictionary<string, string> GetSystemInfo()
        {
            // Values are the ToString of each SystemInfo property, so flags come out as "True" or
            // "False". Add throws on a duplicate key, so each new entry needs an unused name. The
            // device unique identifier is included.
            System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
            dictionary.Add("batteryLevel", SystemInfo.batteryLevel.ToString());
            dictionary.Add("batteryStatus", SystemInfo.batteryStatus.ToString());
            dictionary.Add("copyTextureSupport", SystemInfo.copyTextureSupport.ToString());
            dictionary.Add("deviceModel", SystemInfo.deviceModel.ToString());
            dictionary.Add("deviceName", SystemInfo.deviceName.ToString());
            dictionary.Add("deviceType", SystemInfo.deviceType.ToString());
            dictionary.Add("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier.ToString());
            dictionary.Add("graphicsDeviceID", SystemInfo.graphicsDeviceID.ToString());
            dictionary.Add("graphicsDeviceName", SystemInfo.graphicsDeviceName.ToString());
            dictionary.Add("graphicsDeviceType", SystemInfo.graphicsDeviceType.ToString());
            dictionary.Add("graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor.ToString());
            dictionary.Add("graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID.ToString());
            dictionary.Add("graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion.ToString());
            dictionary.Add("graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
            dictionary.Add("graphicsMultiThreaded", SystemInfo.graphicsMultiThreaded.ToString());
            dictionary.Add("graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString());
            dictionary.Add("graphicsUVStartsAtTop", SystemInfo.graphicsUVStartsAtTop.ToString());
            dictionary.Add("maxCubemapSize", SystemInfo.maxCubemapSize.ToString());
            dictionary.Add("maxTextureSize", SystemInfo.maxTextureSize.ToString());
            dictionary.Add("npotSupport", SystemInfo.npotSupport.ToString());
            dictionary.Add("operatingSystem", SystemInfo.operatingSystem.ToString());
            dictionary.Add("operatingSystemFamily", SystemInfo.operatingSystemFamily.ToString());
            dictionary.Add("processorCount", SystemInfo.processorCount.ToString());
            dictionary.Add("processorFrequency", SystemInfo.processorFrequency.ToString());
            dictionary.Add("processorType", SystemInfo.processorType.ToString());
            dictionary.Add("supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString());
            dictionary.Add("supports2DArrayTextures", SystemInfo.supports2DArrayTextures.ToString());
            dictionary.Add("supports32bitsIndexBuffer", SystemInfo.supports32bitsIndexBuffer.ToString());
            dictionary.Add("supports3DRenderTextures", SystemInfo.supports3DRenderTextures.ToString());
            dictionary.Add("supports3DTextures", SystemInfo.supports3DTextures.ToString());
            dictionary.Add("supportsAccelerometer", SystemInfo.supportsAccelerometer.ToString());
            dictionary.Add("supportsAsyncCompute", SystemInfo.supportsAsyncCompute.ToString());
            dictionary.Add("supportsAsyncGPUReadback", SystemInfo.supportsAsyncGPUReadback.ToString());
            dictionary.Add("supportsAudio", SystemInfo.supportsAudio.ToString());
            dictionary.Add("supportsComputeShaders", SystemInfo.supportsComputeShaders.ToString());
            dictionary.Add("supportsCubemapArrayTextures", SystemInfo.supportsCubemapArrayTextures.ToString());
            dictionary.Add("supportsGPUFence", SystemInfo.supportsGPUFence.ToString());
            dictionary.Add("supportsGyroscope", SystemInfo.supportsGyroscope.ToString());
            dictionary.Add("supportsHardwareQuadTopology", SystemInfo.supportsHardwareQuadTopology.ToString());
            dictionary.Add("supportsImageEffects", SystemInfo.supportsImageEffects.ToString());
            dictionary.Add("supportsInstancing", SystemInfo.supportsInstancing.ToString());
            dictionary.Add("supportsLocationService", SystemInfo.supportsLocationService.ToString());
            dictionary.Add("supportsMotionVectors", SystemInfo.supportsMotionVectors.ToString());
            dictionary.Add("supportsMultisampledTextures", SystemInfo.supportsMultisampledTextures.ToString());
            dictionary.Add("supportsRawShadowDepthSampling", SystemInfo.supportsRawShadowDepthSampling.ToString());
            dictionary.Add("supportsRenderToCubemap", SystemInfo.supportsRenderToCubemap.ToString());
            dictionary.Add("supportsShadows", SystemInfo.supportsShadows.ToString());
            dictionary.Add("supportsSparseTextures", SystemInfo.supportsSparseTextures.ToString());
            dictionary.Add("supportsTextureWrapMirrorOnce", SystemInfo.supportsTextureWrapMirrorOnce.ToString());
            dictionary.Add("supportsVibration", SystemInfo.supportsVibration.ToString());
            dictionary.Add("systemMemorySize", SystemInfo.systemMemorySize.ToString());
            // This key always holds the fixed text "n/a" rather than a SystemInfo value.
            dictionary.Add("unsupportedIdentifier", "n/a");
            dictionary.Add("usesReversedZBuffer", SystemInfo.usesReversedZBuffer.ToString());
            return dictionary;
        }

        public static string FixJson(string inputText)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (char c in inputText)
            {
                switch (c)
                {
                    case '\b':
                        stringBuilder.Append("\\b");
                        continue;
                    case '\t':
                        stringBuilder.Append("\\t");
                        continue;
                    case '\n':
                        stringBuilder.Append("\\n");
                        continue;
                    case '\f':
                        stringBuilder.Append("\\f");
                        continue;
                    case '\r':
                        stringBuilder.Append("\\r");
                        continue;
                    case '"':
                        stringBuilder.Append("\\\"");
                        continue;
                    case '\\':
                        stringBuilder.Append("\\\\");
                        continue;
                    case '\'':
                        stringBuilder.Append("\\'");
                        continue;
                    default:
                        {
                            int num = Convert.ToInt32(c);
                            if (num >= 32 && num <= 126)
                            {
                                stringBuilder.Append(c);
                            }
                            else
                            {
                                stringBuilder.Append("\\u");
                                stringBuilder.Append(num.ToString("x4"));
                            }
                            continue;
                        }
                }
            }
            return stringBuilder.ToString();
        }

        public static string VersionJson()
        {
            string osVersion = "default";
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android, keeps the part before the first '/' and removes "Android OS ". A
                // string like "Android OS 9 / API-28" gives "9 ", trailing space included.
                osVersion = "Android: " + SystemInfo.operatingSystem.Split('/')[0].Replace("Android OS ", string.Empty);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iOS only the "iPhone OS " prefix is removed; on other platforms the value
                // stays "default".
                osVersion = "OS: " + SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
            }
            // Values are inserted without escaping, giving {"version": "…","bundle":
            // "…","os_version": "…"}. The result is valid JSON only while those strings contain no
            // quotes or backslashes.
            string json = "{";
            json = json + "\"version\": \"" + Constants.APPLICATION_VERSION + "\",";
            json = json + "\"bundle\": \"" + Constants.BundleCodeVersion + "\",";
            json = json + "\"os_version\": \"" + osVersion + "\"";
            return json + "}";
        }

        public class HttpRequestCreator : IWebRequestCreate
        {
            /// <summary>
            /// A plain pass-through to the default request factory for the URI; URLValidation
            /// registers it under "http".
            /// </summary>
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateDefault(uri);
            }
        }
    }
}
