/*
 * Starts Unity's location service and reads coordinates from it, falling back to a cached position
 * when the service is off or not running. Init and InitAndNotify are coroutines that start the
 * service and poll once a second for up to 120 seconds. Init also records a first-start flag;
 * InitAndNotify tells the permissions code once the service is running. GetLocation saves each fix
 * it reads through Persistent, so later fallbacks return the last known point.
 */
using UnityEngine;

namespace belvevik
{
    public class LocationProvider
    {
        private static BelvevikLocationInfo geoLocationInfo;

        public static System.Collections.IEnumerator Init()
        {
            if (!Input.location.isEnabledByUser)
            {
                yield break;
            }
            // HAS_STARTED goes from 0 to 1 only on the first run with location enabled; later runs
            // leave it unchanged.
            int hasStarted = Persistent.GetIntValue(Persistent.HAS_STARTED);
            if (hasStarted == 0)
            {
                Persistent.SetIntValue(Persistent.HAS_STARTED, 1);
            }
            Input.location.Start();
            // 120 one-second waits bound the start-up to about two minutes.
            int maxWait = 120;
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                yield return new WaitForSeconds(1f);
                maxWait--;
            }
            // maxWait at 0 means the wait ran out; the service is left started, and DeInit stops
            // it.
            if (maxWait < 1)
            {
                yield break;
            }
            if (Input.location.status == LocationServiceStatus.Failed)
            {
                BelvevikDebug.LogLine("Unable to determine device location");
                yield break;
            }
        }

        public static System.Collections.IEnumerator InitAndNotify()
        {
            if (!Input.location.isEnabledByUser)
            {
                yield break;
            }
            // Unlike Init, this path does not touch the HAS_STARTED flag.
            Input.location.Start();
            int maxWait = 120;
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                yield return new WaitForSeconds(1f);
                maxWait--;
            }
            if (maxWait < 1 || Input.location.status == LocationServiceStatus.Failed)
            {
                yield break;
            }
            // Only a running service triggers the notification; a timeout or failure ends without
            // one.
            if (Input.location.status == LocationServiceStatus.Running)
            {
                PermissionsAll.PermissionChanged();
            }
        }

        public static void DeInit()
        {
            if (Input.location != null)
            {
                Input.location.Stop();
            }
        }

        /// <summary>
        /// Uses the cache when the location input is absent, turned off by the user, or not running
        /// yet; only a running service gives a fresh fix.
        /// </summary>
        public static BelvevikLocationInfo GetLocation()
        {
            BelvevikLocationInfo belvevikLocationInfo = new BelvevikLocationInfo();
            if (Input.location == null)
            {
                belvevikLocationInfo = GetCachedLocation();
            }
            else if (!Input.location.isEnabledByUser)
            {
                belvevikLocationInfo = GetCachedLocation();
            }
            else if (Input.location.status != LocationServiceStatus.Running)
            {
                belvevikLocationInfo = GetCachedLocation();
            }
            else
            {
                try
                {
                    belvevikLocationInfo.latitude = Input.location.lastData.latitude;
                    belvevikLocationInfo.longitude = Input.location.lastData.longitude;
                    // The cache is written only after both values were read without error, so it
                    // keeps the last good point.
                    UpdateCache(belvevikLocationInfo.latitude, belvevikLocationInfo.longitude);
                }
                catch (System.Exception ex)
                {
                    // On an exception, the fresh object is returned with whatever fields were set
                    // before the throw, not the cached point.
                    BelvevikDebug.Log("Location getting error: " + ex.Message);
                }
            }
            return belvevikLocationInfo;
        }

        private static BelvevikLocationInfo GetCachedLocation()
        {
            BelvevikLocationInfo belvevikLocationInfo = new BelvevikLocationInfo();
            // The in-memory value takes priority when set; otherwise the stored LATITUDE and
            // LONGITUDE floats are read.
            if (geoLocationInfo != null)
            {
                belvevikLocationInfo = geoLocationInfo;
            }
            else
            {
                belvevikLocationInfo.latitude = Persistent.GetFloatValue(Persistent.LATITUDE);
                belvevikLocationInfo.longitude = Persistent.GetFloatValue(Persistent.LONGITUDE);
            }
            return belvevikLocationInfo;
        }

        public static bool IsGPSAvailable()
        {
            // Reports only whether the user enabled location, not whether the service is running.
            return Input.location != null && Input.location.isEnabledByUser;
        }

        private static void UpdateCache(float latitude, float longitude)
        {
            Persistent.SetFloatValue(Persistent.LATITUDE, latitude);
            Persistent.SetFloatValue(Persistent.LONGITUDE, longitude);
        }
    }
}
