/*
 * Reads and writes typed values in Unity PlayerPrefs under the key strings declared at the end of
 * the class. A read returns its default only when the key is absent: zero, empty string, or a
 * fixed default for the language and installation id keys. Each setter saves right after storing.
 */
using System;
using UnityEngine;

namespace belvevik
{
    public class Persistent
    {
        public static int GetIntValue(string key)
        {
            int defaultValue = 0;
            // Calling Equals on the key means a null key throws here.
            if (key.Equals(LANGUAGE))
            {
                defaultValue = (int)Helper.GetDefaultLanguage();
            }
            // Once a language is stored, the default language is no longer consulted.
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public static float GetFloatValue(string key)
        {
            return PlayerPrefs.GetFloat(key, 0f);
        }

        public static string GetStringValue(string key)
        {
            string defaultValue = string.Empty;
            if (key.Equals(INSTALLATION_ID))
            {
                defaultValue = Constants.DEFAULT_INSTALLATION_ID;
            }
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static void SetIntValue(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
            // Saving on every set writes to disk per call, so a value persists even without a
            // normal quit.
            PlayerPrefs.Save();
        }

        public static void SetFloatValue(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
            PlayerPrefs.Save();
        }

        public static void SetStringValue(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        public static bool IsConfigExist()
        {
            // Only the key's presence counts, whatever value it holds.
            return PlayerPrefs.HasKey(INSTALLATION_ID);
        }

        public static string HAS_STARTED = "HasStarted";

        public static string LATITUDE = "Latitude";

        public static string LONGITUDE = "Longitude";

        public static string INSTALLATION_ID = "InstallationID";

        public static string LANGUAGE = "Language";

        public static string PUSH_TOKEN = "PushToken";

        public static string LOGIN_TYPE = "LoginType";
    }
}
