/*
 * App-wide settings kept as static fields: app names and ids, service addresses and keys, feature
 * switches, a video keying threshold and the splash animation's frames. They are mutable statics,
 * not const, so code can change them at runtime. Scene.Build copies APPLICATION_VERSION into
 * Application.version before it adds any component.
 */
namespace belvevik
{
    public static class Constants
    {
        public static string APP_NAME = "Bravevan AR";

        public static string APP_ID = "com.bravevan.ar";

        public static string PREFIX = "bravevan";

        public static string APPLICATION_VERSION = "1.0.0";

        public static string BundleCodeVersion = "1";

        public static string DEFAULT_INSTALLATION_ID = "unknown";

        public static string WEB_UI_URL = "https://bravevan.app/ar/";

        public static string CYMEREN_SUPPORT_URL = "mailto:support@bravevan.app?subject=";

        // the replacement analytics server (stubs/AnalyticsServer) listens here
        public static string ANALYTICS_POST_EVENT_URL = "http://127.0.0.1:5087/api/events/";

        public static string ANALYTICS_CREDENTIAL_KEY = "Bearer bravevan-analytics";

        public static string WEB_CLIENT_ID = "bravevan-ar.apps.googleusercontent.com";

        public static string ONESIGNAL_APP_ID = "bravevan-ar-onesignal";

        public static bool FULLSCREEN_ENABLED = true;

        public static bool AUTOPLAY_ENABLED = true;

        public static bool CLOSE_AT_END = true;

        public static bool LOOP_PLAY = false;

        public static bool SPINNER_ENABLED = true;

        public static bool SCAN_ENABLED = true;

        public static bool WATERMARK_ENABLED = true;

        // keying threshold of the video shader when the video has an alpha colour
        public static float ANDROID_ALPHA_THRESHOLD = 0.3f;

        // as many as the frames under Resources/UI/AnimatedSplashScreen
        public static int SPLASH_FRAMES = 3;

        public static int SPLASH_START_FRAME = 0;
    }
}
