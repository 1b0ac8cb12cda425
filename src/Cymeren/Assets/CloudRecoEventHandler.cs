/*
 * Connects a Vuforia cloud-recognition camera scene with an embedded web page that controls it.
 * Recognition results enter OnNewSearchResult, are parsed into a content mode on the shared
 * TrackableEventHandler, and are reported to the page through AppManager.SendJSCallBack. Meanwhile
 * ProcessBarCodeScanner decodes grayscale frames for barcodes during the same scan request. Page
 * commands arrive in OnReceivedMessageCallback, which dispatches on the message path and
 * acknowledges each one. Update and OnGUI poll shared flags every frame to time out errors, toggle
 * the scanner, spinner and error icons, animate the splash and forward queued payloads. Scanning
 * starts only after the page sends a scan command with a callback name.
 */
using UnityEngine;
using System.Collections;
using Vuforia;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using belvevik;
using MiniJSON;
using ZXing;
using ZXing.Common;
using System;
using System.IO;
using Firebase.Auth;
using Firebase.Database;

public class CloudRecoEventHandler : MonoBehaviour, ICloudRecoEventHandler
{
	/// <summary>
	/// Base64 payload and callback name handed from SendContentRequest to Update, which sends them
	/// to the page on the next frame and then clears the request flag.
	/// </summary>
	private string m_base64;
	private bool m_send_content_requested;
	private string m_send_callback;

	/// <summary>
	/// Name of the page's JavaScript function that receives the next scan result. metadata_2_ui or
	/// the barcode path calls it once and then clears it, so each scan request is answered at most
	/// once.
	/// </summary>
	private string m_scan_callback = string.Empty;
	/// <summary>
	/// Callback name for login results. The login, createuser and state requests overwrite it, and
	/// UserToWeb answers through whichever name was stored last.
	/// </summary>
	private string m_login_callback = string.Empty;
	/// <summary>
	/// Both timeouts are compared with Time.time minus m_nonTrackableErrorPendingStartTime. After 3
	/// s a pending target gets ReqFullscreen; after 5 s an error is cleared and scanning restarts
	/// silently.
	/// </summary>
	private const float NON_TRACKABLE_PENDING_TIMEOUT = 3.0f;
	private const float NON_TRACKABLE_ERROR_PENDING_TIMEOUT = 5.0f;

	//time period of decoding barcode
	private const float BARCODE_GET_IMAGE_TIMEOUT = 1.1f;
	//time period of sending autofocus command
	private const float AUTO_FOCUS_TIMEOUT = 10.0f;

    /// <summary>
    /// JSON of an opened push notification, written from outside this class. Update forwards it
    /// once the splash screen is gone and then empties it, so each payload is sent once.
    /// </summary>
    public static string notificationOpenDataJson = string.Empty;
	/// <summary>
	/// Set when the camera-permission message reports "1"; the vuforiainit run command accepts it
	/// in place of a granted camera status.
	/// </summary>
	public static bool cameraStatus = false;
	private UniWebView m_webview;
	/// <summary>
	/// Set when ControlBrowser configures the web view; OnApplicationPause hides or shows the view
	/// only when it is set.
	/// </summary>
	private bool m_browserActivated = false;

	/// <summary>
	/// Scale for GUI elements: the screen width times GUI_BASE_COEFFICIENT, passed to each GUI
	/// component's constructor.
	/// </summary>
	private float m_baseSize = 1.0f;

	/// <summary>
	/// barcode_scanner and a non-null reader enable frame decoding, and
	/// m_force_scanner_from_browser marks an open scan request from the page. The two found flags
	/// make the barcode and cloud-target paths exclusive, so only the first to succeed answers the
	/// scan callback.
	/// </summary>
	private bool barcode_scanner = false;
	private bool m_force_scanner_from_browser = false;
	private bool m_barcode_from_browser_found = false;
	private bool m_target_from_browser_found = false;
	private bool m_cameraInitialized = false;
	/// <summary>
	/// Unique id of the most recently recognized cloud target; the coupon load command stores it as
	/// the target of coupons created from the page.
	/// </summary>
	public static string thisTargetId = string.Empty;
	private BarcodeReader m_barCodeReader;

	/// <summary>
	/// Time of the last barcode decode attempt, used to space attempts BARCODE_GET_IMAGE_TIMEOUT
	/// seconds apart.
	/// </summary>
	private float m_barcode_update_start_time;
	/// <summary>
	/// Stored coupons, loaded in Start and saved after each addition from recognition or from the
	/// page.
	/// </summary>
	private CouponsCollection m_coupons = new CouponsCollection();

	public static bool newShowMessage = false;
	public static bool oldShowMessage = false;

	/// <summary>
	/// GUI components drawn by OnGUI in list order, so later entries such as the spinner paint over
	/// earlier ones.
	/// </summary>
	private List<IGUIComponent> m_GUIComponents;
	private GUIScanner m_guiScanner;
	private GUIErrorIcon m_guiErrorIcon;
	private GUISpinnerIcon m_guiSpinnerIcon;

    /// <summary>
    /// Raised by the page's messagebox ok and cancel commands; Start subscribes the MessageBox
    /// handlers to them.
    /// </summary>
    public event Action OkPressed;
    public event Action CancelPressed;

    /// <summary>
    /// Whether the torch is believed to be on; it changes only when SetFlashTorchMode reports
    /// success.
    /// </summary>
    private bool m_Light = false;
    /// <summary>
    /// NonTrackableErrorPending is raised when tracking of a found target is enabled, and Error
    /// when recognition metadata can't be handled. Update clears both after their timeouts.
    /// </summary>
    public bool NonTrackableErrorPending = false;
	public bool Error = false;
	private float m_nonTrackableErrorPendingStartTime;

	/// <summary>
	/// Set once the cloud target finder is initialized or the page starts a scan; Update and OnGUI
	/// skip scanner logic and component drawing until then.
	/// </summary>
	private bool m_isInited = false;
	private ObjectTracker m_ObjectTracker;
	/// <summary>
	/// Parent game object passed to EnableTracking, taken from ImageTargetTemplate in Start.
	/// </summary>
	private GameObject m_ParentOfImageTargetTemplate;
	public ImageTargetBehaviour ImageTargetTemplate;
    /// <summary>
    /// Static handles to the single handler and its CloudRecoBehaviour, assigned in Awake and
    /// Start.
    /// </summary>
    public static CloudRecoEventHandler Instance;
    public static CloudRecoBehaviour CloudRecoBehaviour;
    FirebaseAuth m_auth;

	/// <summary>
	/// Splash animation frames, the index of the frame being shown, and the time the current frame
	/// began.
	/// </summary>
	private Texture2D[] m_SplashScreen;
	private int m_CurrentSplashScreenSlideID;
	private float m_SplashScreenAnimationStartTime;

    /// <summary>
    /// Publishes the instance before any Start runs and registers OnVuforiaInit, so the callback
    /// fires when the page later starts Vuforia through the vuforiainit command.
    /// </summary>
    void Awake()
    {
        Instance = this;
        Helper.FBActivateApp();
		VuforiaARController.Instance.RegisterVuforiaInitializedCallback(OnVuforiaInit);
	}

    void Start()
    {
        // register this event handler at the cloud reco behaviour
        CloudRecoBehaviour = GetComponent<CloudRecoBehaviour>();
        if (CloudRecoBehaviour)
        {
            // Registration routes OnInitialized, OnNewSearchResult and the error callbacks to this
            // object; without a CloudRecoBehaviour on the same object none of them arrive.
            CloudRecoBehaviour.RegisterEventHandler(this);
        }

		m_ParentOfImageTargetTemplate = ImageTargetTemplate.gameObject;

		// Load splash screen animation slides
		m_SplashScreen = new Texture2D[Constants.SPLASH_FRAMES];
		// Frames load from Splashscreen-0 upward: i runs from 1 to SPLASH_FRAMES and slot i - 1
		// gets file i - 1, so three frames fill slots 0, 1 and 2.
		for (int i = 1; i <= Constants.SPLASH_FRAMES; ++i)
		{
			m_SplashScreen [i - 1] = Resources.Load ("UI/AnimatedSplashScreen/Splashscreen-" + (i - 1).ToString ()) as Texture2D;
		}

		// Splash animation intialization
		m_CurrentSplashScreenSlideID = Constants.SPLASH_START_FRAME;
		m_SplashScreenAnimationStartTime = Time.time;
		// Debug mode shows the web view at 0.4 alpha so the scene below shows through; otherwise
		// the view is opaque at 1.0. The set_logs command switches between the same two values.
		if (BelvevikDebug.isDebug)
		{
			ControlBrowser (0.4f);
		}
		else
		{
			ControlBrowser (1.0f);
		}

		// initialize visual elements
		m_baseSize = Screen.width * GUIConstants.GUI_BASE_COEFFICIENT;
		m_coupons.InitCollection ();
		m_coupons.Load ();
		m_guiScanner = new GUIScanner (m_baseSize);
		m_guiErrorIcon = new GUIErrorIcon (m_baseSize);
		// The spinner exists only when SPINNER_ENABLED is set. Update and the component list check
		// the same constant, so the field is not touched while it is null.
		if (Constants.SPINNER_ENABLED)
		{
			m_guiSpinnerIcon = new GUISpinnerIcon (m_baseSize);
		}
		m_GUIComponents = new List<IGUIComponent> ();
		m_GUIComponents.Add (m_guiScanner);
		m_GUIComponents.Add (m_guiErrorIcon);
		if (Constants.SPINNER_ENABLED)
		{
			m_GUIComponents.Add (m_guiSpinnerIcon);
		}
        // These subscriptions let the page's messagebox commands reach the dialog through
        // OkPressed and CancelPressed.
        OkPressed += MessageBox.OnOKPressed;
		CancelPressed += MessageBox.OnCancelPressed;

    }

	/// <summary>
	/// True until the page reports uiloaded. While it is true, OnGUI draws splash frames and Update
	/// holds back push payloads.
	/// </summary>
	bool m_isSplashDrawn = true;

    void Update()
    {
        // A push payload waits until the page has reported uiloaded and then goes out once, passed
        // through FixJson before being placed inside the single-quoted argument.
        if(!m_isSplashDrawn && notificationOpenDataJson != string.Empty)
        {
            BelvevikDebug.LogLine("pushInfo: " + notificationOpenDataJson);
            AppManager.SendJSCallBack("push_payload('" + Helper.FixJson(notificationOpenDataJson) + "');", false, true);
            notificationOpenDataJson = string.Empty;
        }

		TrackableEventHandler teh = TrackableEventHandler.Instance;
		// Timeouts, overlays and barcode polling run only after initialization, while Vuforia is
		// enabled and a TrackableEventHandler exists.
		if (m_isInited && VuforiaBehaviour.Instance.enabled && teh != null)
		{
			// Workaround for bug with non-trackable targets (it is not expected that user find target twice)
			if (! Error && NonTrackableErrorPending && Time.time - m_nonTrackableErrorPendingStartTime > NON_TRACKABLE_PENDING_TIMEOUT)
			{
                // If tracking was enabled at 10.0 s with no error, this runs on the first frame
                // past 13.0 s and asks TrackableEventHandler for full screen.
                NonTrackableErrorPending = false;
                teh.ReqFullscreen = true;
			}
			// error auto continue, should be done silently without error UI behaviour
			if (Error && (Time.time - m_nonTrackableErrorPendingStartTime) >= NON_TRACKABLE_ERROR_PENDING_TIMEOUT)
			{
				// Five seconds after the same start time, trackables are cleared and scanning
				// restarts, so the user can aim at another target without a dialog.
				NonTrackableErrorPending = false;
				Error = false;
                Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
                Helper.StartScanning();
			}

			// Show/hide scan line and error icon
			bool showScanner = ! teh.NewFullscreen && ! TrackableEventHandler.New3DFullscreen && (teh.Mode & (int)TrackableEventHandler.FsMode.fsGesture3D) == 0 && ! teh.PlayBack && ! Error && ! teh.HasBeenFound && !MessageBox.IsModalWindowOpened && m_force_scanner_from_browser && VuforiaBehaviour.Instance.enabled;
			m_guiScanner.SetActive(showScanner);
			m_guiErrorIcon.SetActive(Error && ! MessageBox.IsModalWindowOpened);
			if (Constants.SPINNER_ENABLED)
			{
				// The spinner shows while content is opening (full screen or a found target) and
				// not yet settled: no downloaded 3D model, error, playback or modal dialog.
				m_guiSpinnerIcon.SetActive((teh.NewFullscreen || teh.HasBeenFound || TrackableEventHandler.New3DFullscreen) && (!TrackableEventHandler.New3DModelDownloaded && ! Error && ! teh.PlayBack) && !MessageBox.IsModalWindowOpened);
			}
		    	
			// Barcode reader section
			ProcessBarCodeScanner();
		}

		// send content to js if it has been requested
		if (m_send_content_requested)
		{
			// SendContentRequest only stores data and raises the flag; the send happens here on
			// the next frame, and the callback name is cleared after use.
			m_send_content_requested = false;
			AppManager.SendJSCallBack (m_send_callback + "(\"" + m_base64 + "\");", false, false);
			m_send_callback = string.Empty;
		}
    }

    void OnGUI()
    {
		// When the target finder reported no network, only MessageBoxStart is drawn; otherwise the
		// splash, GUI components, orientation reports and message box are handled on every GUI
		// event.
		if (network_error)
		{
			MessageBoxStart.Draw();
		}
		else
		{
			if (m_isSplashDrawn && !SceneViewManager.mErrorOccurred)
			{
				GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), m_SplashScreen[m_CurrentSplashScreenSlideID], ScaleMode.ScaleAndCrop);
				// The frame advances every 0.2 s from SPLASH_START_FRAME and wraps: with three
				// frames the index goes 0, 1, 2, then back to 0.
				if (Time.time - m_SplashScreenAnimationStartTime > 0.2)
				{
					m_SplashScreenAnimationStartTime = Time.time;
					++m_CurrentSplashScreenSlideID;
					if(m_CurrentSplashScreenSlideID == Constants.SPLASH_FRAMES)
					{
						m_CurrentSplashScreenSlideID = 0;
					}
				}
			}

	        if (m_isInited &
				TrackableEventHandler.Instance != null)
	        {
	            // Drawing them all
	            foreach (IGUIComponent component in m_GUIComponents)
	            {
	                // Repaint events always draw. Other events, such as input, reach the
	                // components only while no modal window is open, so touches under a dialog
	                // don't act on them.
	                if (Event.current.type == EventType.Repaint || !MessageBox.IsModalWindowOpened)
	                {
	                    component.Draw(Event.current);
	                }
	            }

				// Orientation is polled here and changes are reported to the page as they happen;
				// currentOrientation also answers the orientation get command.
				if (Input.deviceOrientation != currentOrientation){
					currentOrientation = Input.deviceOrientation;
					AppManager.SendJSCallBack("_rotation_callback(" + Helper.DeviceOrientationToString (currentOrientation) + ");", true, true);
				}
			}
			// Message box draws itself here
			MessageBox.Draw();
		}
    }
	    
/// <summary>
/// Runs once Vuforia finishes initializing: enables the image target behaviour on the shared
/// TrackableEventHandler object and reports status 2 to the page.
/// </summary>
void OnVuforiaInit()
	{
        TrackableEventHandler.Instance.GetComponent<ImageTargetBehaviour>().enabled = true;
        AppManager.SendJSCallBack("vuforiaStatus(\"2\");", false, true);
    }
	
    #region UI
    public UniWebView GetWebView(){
    	return m_webview;
    }
	/// <summary>
	/// Called when the cloud target finder is ready. It caches the object tracker, starts the
	/// autofocus coroutine and marks the handler initialized, with scanning stopped so nothing is
	/// recognized until the page sends a scan command.
	/// </summary>
	public void OnInitialized(){
		m_ObjectTracker = Helper.GetObjectTracker();
		Helper.StopScanning ();
		StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet ());
		m_isInited = true;
		Helper.StopScanning ();
	}
	    
	public void OnInitError(TargetFinder.InitState initError)
	{
		// No network stops and deinitializes the camera and sets network_error, after which OnGUI
		// draws only MessageBoxStart; an unavailable service quits the app. Other init states are
		// ignored here.
		switch (initError)
		{
			case TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION:
				CameraDevice.Instance.Stop();
				CameraDevice.Instance.Deinit();
				network_error = true;
				SceneViewManager.ShowNetworkError();
				break;
			case TargetFinder.InitState.INIT_ERROR_SERVICE_NOT_AVAILABLE:
				Helper.ApplicationQuit();
				break;
		}
	}
	    
	public void OnUpdateError(TargetFinder.UpdateState updateError)
	{
		// Each handled update error stops scanning and opens a localized dialog whose callback is
		// Helper.StartScanning, so scanning resumes once the user dismisses it. Unlisted states
		// change nothing.
		switch (updateError)
		{
			case TargetFinder.UpdateState.UPDATE_ERROR_AUTHORIZATION_FAILED:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage(Messages.AUTHORIZATION_ERROR_TITLE), Language.GetMessage (Messages.AUTHORIZATION_ERROR), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_NO_NETWORK_CONNECTION:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage(Messages.NETWORK_UNAVAILABLE_TITLE), Language.GetMessage (Messages.CHECK_YOUR_INTERNET_CONNECTION), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_PROJECT_SUSPENDED:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage (Messages.AUTHORIZATION_ERROR_TITLE), Language.GetMessage (Messages.PROJECT_SUSPENDED), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_REQUEST_TIMEOUT:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage (Messages.REQUEST_TIMEOUT_TITLE), Language.GetMessage (Messages.REQUEST_TIMEOUT), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_SERVICE_NOT_AVAILABLE:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage (Messages.SERVICE_UNAVAILABLE_TITLE), Language.GetMessage (Messages.SERVICE_UNAVAILABLE), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage (Messages.CLOCK_SYNC_ERROR_TITLE), Language.GetMessage (Messages.CLOCK_SYNC_ERROR), Helper.StartScanning);
				break;
			case  TargetFinder.UpdateState.UPDATE_ERROR_UPDATE_SDK:
				Helper.StopScanning();
				MessageBox.Create (Language.GetMessage (Messages.UNSUPPORTED_VERSION_TITLE), Language.GetMessage (Messages.UNSUPPORTED_VERSION), Helper.StartScanning);
				break;
		}
	}
	    
	public void OnStateChanged(bool state)
	{
	}

	/// <summary>
	/// Reports a recognized target's metadata to the page's scan callback, unless a barcode already
	/// answered this scan request. It also closes the scan request, which makes Update hide the
	/// scan line and stop barcode polling. It then posts a PlaybackStart analytics event both to
	/// the server and to the page.
	/// </summary>
	public void metadata_2_ui(string metadata)
	{
		//Если зелена роамка появилась из браузера, то она обрабатывается здесь
		if (! m_barcode_from_browser_found)
		{
			m_target_from_browser_found = true;
			m_force_scanner_from_browser = false;
			// Builds a comma-separated key=value string of installation id, TargetID, AppName,
			// Latitude and Longitude. The coordinates use InvariantCulture, so a value like 55.75
			// keeps its dot in any device locale.
			string installation_info = string.Empty;
			installation_info += Persistent.INSTALLATION_ID + "=" + Persistent.GetStringValue (Persistent.INSTALLATION_ID);
			installation_info += ", TargetID=" + TrackableEventHandler.Instance.TargetID;
            installation_info += ", AppName=" + Constants.APP_ID;
            BelvevikLocationInfo loc = LocationProvider.GetLocation();
            installation_info += ", Latitude=" + loc.latitude.ToString(CultureInfo.InvariantCulture);
            installation_info += ", Longitude=" + loc.longitude.ToString(CultureInfo.InvariantCulture);
			// The metadata goes through escape_json because it sits inside a double-quoted
			// JavaScript string; the installation string is inserted as built.
			AppManager.SendJSCallBack(m_scan_callback+"(\"" + Helper.escape_json(metadata) +  "\", \"" + installation_info + "\");", false, false);
			m_scan_callback = string.Empty;
            AnalyticsEvent analyticsEvent = new AnalyticsEvent(EVENTS.PlaybackStart, TrackableEventHandler.Instance.TargetID);
            StartCoroutine(AnalyticsProvider.PostEvent(analyticsEvent));
            AppManager.SendJSCallBack("_analytics_callback(\"" + Helper.escape_json(analyticsEvent.JSON) + "\");", true, true);
        }
			
	}		
	#endregion
	    
	#region CLOUD_RECO
	/// <summary>
	/// Turns a cloud recognition result into content. The metadata is parsed into the shared
	/// TrackableEventHandler, any coupon is stored, and the content kinds present become a bit mask
	/// that selects the mode. Unless the mode is content only, tracking of the target is then
	/// enabled. Any exception in parsing or mode selection sets Error, which Update turns into a
	/// silent restart after five seconds.
	/// </summary>
	public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult)
	{
        TrackableEventHandler teh = TrackableEventHandler.Instance;

        //Если зелена роамка появилась из браузера, то переходим к обработке ее здесь
        if (!m_force_scanner_from_browser)
		{
			return;
        }

        //Проверка в случае,если дорожка не работает.
		try
		{
			if (targetSearchResult.MetaData == null)
			{
				throw new Exception ("Metadata error");
			}


			// Coupon and metadata are reset before parsing, so a failed parse leaves no values
			// from the previous target.
			teh.Coupon = null;
			teh.MetadataModel = new MetadataModel ();
			teh.TargetID = targetSearchResult.UniqueTargetId;
			thisTargetId = teh.TargetID;
			if (! teh.MetadataModel.FromJson (targetSearchResult.MetaData,teh.TargetID))
			{
				throw new Exception ("Parsing error");
			}

			teh.Coupon = teh.MetadataModel.Coupon;
			string couponActionURL = string.Empty;
			string couponGlobalId = string.Empty;
			if (teh.Coupon != null)
			{
				couponActionURL = teh.Coupon.CouponActionURL;
				couponGlobalId = teh.Coupon.CouponGlobalId;
				string couponImageURL = teh.Coupon.CouponImageURL;
				string couponId = string.Empty;
				// The coupon key is the global id when ValidateCouponByCouponId passes, else the
				// target id, else empty. A coupon is stored and a CouponDownloaded event posted
				// only when no stored coupon has that key.
				if(teh.Coupon.ValidateCouponByCouponId())
				{
					couponId = teh.Coupon.CouponGlobalId;
				}
				else if(teh.Coupon.ValidateCouponByTargetId())
				{
					couponId = teh.Coupon.TargetId;
				}
				if(!m_coupons.isExist(couponId))
				{
					m_coupons.Add(teh.Coupon);
					m_coupons.Save();
					StartCoroutine(AnalyticsProvider.PostEvent(new AnalyticsEvent(EVENTS.CouponDownloaded, teh.Coupon.TargetId, teh.Coupon.CouponGlobalId != null ? teh.Coupon.CouponGlobalId : string.Empty)));
				}
			}


			//Тут превращаем объект MetadataModel в контент
			int newMode = 0;
			if (teh.MetadataModel.VideoContent != null)
			{
				newMode |= (int)TrackableEventHandler.FsMode.fsVideo;
			}
			if (teh.MetadataModel._3DContent != null)
			{ 
				newMode |= (int)TrackableEventHandler.FsMode.fsGesture3D;
			}
			if (teh.MetadataModel.WebContent != null)
			{ 
				newMode |= (int)TrackableEventHandler.FsMode.fsContent;
			}

            AnalyticsEvent analyticsEvent = new AnalyticsEvent(EVENTS.TargetReco, teh.TargetID);
            AppManager.SendJSCallBack("_analytics_callback(\"" + Helper.escape_json(analyticsEvent.JSON) + "\");", true, true);
            StartCoroutine(AnalyticsProvider.PostEvent(analyticsEvent));
			//Тут обработка результатов парсинга метаданных данного метода.
			switch(newMode)
			{
			// No content, or video together with 3D (with or without web content), is rejected as
			// an error.
			case (int)TrackableEventHandler.FsMode.fsNone:
			case (int)TrackableEventHandler.FsMode.fsVideo | (int)TrackableEventHandler.FsMode.fsGesture3D:
			case (int)TrackableEventHandler.FsMode.fsVideo | (int)TrackableEventHandler.FsMode.fsGesture3D | (int)TrackableEventHandler.FsMode.fsContent:
				throw new Exception ("Metadata error, incorrect modes combination");
			// Web-only content is applied only when the mode is not already fsContent, so the same
			// target seen again is not reported to the page twice.
			case (int)TrackableEventHandler.FsMode.fsContent :
				if(teh.Mode != (int)TrackableEventHandler.FsMode.fsContent){
					teh.Mode = newMode;
					metadata_2_ui (targetSearchResult.MetaData);
				}
				break;
			case (int)TrackableEventHandler.FsMode.fsGesture3D :
				teh.Mode = newMode;
				metadata_2_ui (targetSearchResult.MetaData);
				break;
			case (int)TrackableEventHandler.FsMode.fsGesture3D | (int)TrackableEventHandler.FsMode.fsContent :
				teh.Mode = newMode;
				metadata_2_ui (targetSearchResult.MetaData);
				break;
            case (int)TrackableEventHandler.FsMode.fsVideo:
                // A true result from LoadVideo would end the method here, skipping the mode change
                // and tracking; a false result continues with the video mode. An invalid video URL
                // throws and lands in the catch.
                if (LoadVideo(teh.MetadataModel.VideoContent.VideoUrl, teh.MetadataModel.VideoContent.VideoActionURL, couponActionURL, couponGlobalId)) { return; }
                teh.Mode = newMode;
                metadata_2_ui(targetSearchResult.MetaData);
                break;
            case (int)TrackableEventHandler.FsMode.fsVideo | (int)TrackableEventHandler.FsMode.fsContent:
                // With web content alongside, only the video URL is checked; the action and coupon
                // URLs are not passed.
                if (LoadVideo(teh.MetadataModel.VideoContent.VideoUrl, null, null, null)) { return; }
                teh.Mode = newMode;
                metadata_2_ui(targetSearchResult.MetaData);
				break;
			default :
				throw new Exception ("Incorrect mode");
			}
		} catch (Exception ex) {
			// An exception is only flagged and logged. The block below still runs afterwards, and
			// the start time it sets also drives the five-second error restart in Update.
			Error = true;
			BelvevikDebug.Log ("Error is detected: " + ex.Message);
		}

			//Запускаем вставку контента
		if (TrackableEventHandler.Instance.Mode != (int)TrackableEventHandler.FsMode.fsContent)
        {
         
	        m_nonTrackableErrorPendingStartTime = Time.time;
       
	        NonTrackableErrorPending = true;
	        CloudRecoBehaviour.CloudRecoEnabled = false;
	        m_ObjectTracker.TargetFinder.ClearTrackables (false);
	        ImageTargetBehaviour trackable = m_ObjectTracker.TargetFinder.EnableTracking (targetSearchResult, m_ParentOfImageTargetTemplate);
	        DeviceTracker track = TrackerManager.Instance.GetTracker<DeviceTracker> ();
	        // Extended tracking in the metadata starts the device tracker; otherwise it is
	        // stopped. A null MetadataModel also stops it.
	        if (teh.MetadataModel != null && teh.MetadataModel.ExtendedTracking){
		        track.Start();
	        } else {
		        track.Stop();
	        }

        }
    }

    /// <summary>
    /// Checks the video URL before video mode is applied. An empty or null URL flags playback on
    /// the TrackableEventHandler and returns false. A URL containing "://" must pass
    /// Helper.URLValidation, or an exception is thrown for the caller's catch. Any other value
    /// returns false.
    /// </summary>
    private bool LoadVideo(string videoURL, string videoActionURL, string couponActionURL, string couponGlobalId)
    {
        if (string.IsNullOrEmpty(videoURL))
        {
            TrackableEventHandler.Instance.PlayBack = true;
            return false;
        }
        if (videoURL.Contains("://"))
        {
            if (!Helper.URLValidation(videoURL))
            {
                throw new Exception("URL validation exception");
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    private void ShowLocationWarning(Action callback)
    {
        Action delCallback = () =>
        {
            Helper.StartScanning();
            if (callback != null) callback();
        };

        if (!LocationProvider.IsGPSAvailable())
        {
            MessageBox.Create(Language.GetMessage(Messages.CYMEREN_WARNING_TITLE), Language.GetMessage(Messages.LOCATION_SERVICE_WARNING), delCallback);
        }
        else
        {
            delCallback();
        }
    }
    #endregion

    /// <summary>
    /// On pause the torch is turned off if it was on. The web view is hidden on pause and shown
    /// again on resume, and resume also calls Helper.FBActivateApp. An open scan request has its
    /// scanning stopped and restarted on both pause and resume.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
	{
		// Try to disable flashlite if app is paused
		if (pauseStatus && m_Light)
		{
			// m_Light clears only when the camera confirms the torch change, so a failed call
			// leaves it marked on.
			if (CameraDevice.Instance.SetFlashTorchMode(false))
			{
				m_Light=false;
			}
		}
		if (m_webview != null && m_browserActivated)
		{
			if (pauseStatus)
			{
				m_webview.Hide(false, UniWebViewTransitionEdge.None, 0.4f);
			}
			else
			{
				m_webview.Show(false, UniWebViewTransitionEdge.None, 0.4f);
			}
		}

        if (!pauseStatus)
            Helper.FBActivateApp();
		if (m_force_scanner_from_browser)
        {
            Helper.StopScanning();
		    Helper.StartScanning();
		}

	}

	/// <summary>
	/// Asks TrackableEventHandler to close its full-screen content by raising CloseRequest and
	/// calling ManualEnd; it does nothing when no instance exists.
	/// </summary>
	public void CloseFullscreen()
	{
		if (TrackableEventHandler.Instance != null)
		{
			TrackableEventHandler.Instance.CloseRequest = true;
			TrackableEventHandler.Instance.ManualEnd ();
		}
	}

	void OnSupport()
	{
		Application.OpenURL (Constants.CYMEREN_SUPPORT_URL + WWW.EscapeURL ("I've got a question to support").Replace ("+", "%20"));
	}

	/// <summary>
	/// Finds the scene's UniWebView and configures it with a transparent background, no toolbar, no
	/// loading spinner and immersive mode. It wires the close and message callbacks that carry page
	/// commands into this class, then loads WEB_UI_URL at the given alpha.
	/// </summary>
	void ControlBrowser(float transparent)
	{
		m_webview = FindObjectOfType(typeof(UniWebView)) as UniWebView;
		m_webview.SetBackButtonEnabled(true);
		m_webview.SetImmersiveModeEnabled(true);
		m_webview.SetShowToolbar(false, false, true, false);
		m_webview.BackgroundColor = Color.clear;
		m_webview.SetShowSpinnerWhileLoading (false);
		m_webview.OnShouldClose += OnWebViewShouldCloseCallback;
		m_webview.OnMessageReceived += OnReceivedMessageCallback;
		m_browserActivated = true;
		m_webview.Alpha = transparent;

		m_webview.Load (Constants.WEB_UI_URL, false);

		m_webview.OnPageStarted += delegate(UniWebView view, string url) {
		};
		
		// The view is shown only after the page finishes loading. Each load error is logged and
		// triggers a reload, so loading is retried until it succeeds.
		m_webview.OnPageFinished += delegate(UniWebView view, int statusCode, string url) {
			m_webview.Show(false, UniWebViewTransitionEdge.None, 0.4f);
		};
		
		m_webview.OnPageErrorReceived += delegate(UniWebView view, int error, string url) {
			BelvevikDebug.LogLine("OnPageErrorReceived:", error, url);
            m_webview.Reload();
		};
	}

	/// <summary>
	/// The back button keeps the web view open: returning false cancels the close, immersive mode
	/// is reapplied, and the page receives _back_callback to handle navigation itself.
	/// </summary>
	bool OnWebViewShouldCloseCallback(UniWebView obj)
	{
		m_webview.SetImmersiveModeEnabled(true);
		AppManager.SendJSCallBack("_back_callback();", true, true);
		return false;
	}

	IEnumerator LoadLocalizedText(string callBackName)
	{
		string filePath = Application.streamingAssetsPath + "/localisation/" + Constants.PREFIX + "-i18n.json";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			filePath = "file://" + Application.streamingAssetsPath + "/localisation/" + Constants.PREFIX + "-i18n.json";
		}
		WWW www = new WWW(filePath);
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			BelvevikDebug.LogLine("LoadLocalizedText Errro: " + www.error);
		}
		else
		{
			BelvevikDebug.LogLine("LoadLocalizedText loaded");
		}
		AppManager.SendJSCallBack(callBackName + "('" + www.text + "')", false, false);
	}

	/// <summary>
	/// Set by OnInitError when there is no network; OnGUI then draws only MessageBoxStart.
	/// </summary>
	bool network_error = false;
	/// <summary>
	/// Last device orientation seen in OnGUI; the orientation get command answers with it.
	/// </summary>
	private DeviceOrientation currentOrientation;
	AndroidJavaObject testobj;
	AndroidJavaObject playerActivityContext;
	bool keyboard = false;

	#region BARCODE
	/// <summary>
	/// Waits one second, switches the camera frame format to grayscale so GetCameraImage can return
	/// the frames ProcessBarCodeScanner decodes, then marks the camera ready and triggers
	/// autofocus.
	/// </summary>
	IEnumerator initializeCamera(Vuforia.Image.PIXEL_FORMAT format)
	{
        yield return new WaitForSeconds(1.0f);
        CameraDevice.Instance.SetFrameFormat(format, true);

        m_cameraInitialized = true;

		StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet ());
	}

	/// <summary>
	/// Sends a login or auth-state result to the page callback stored by the login, createuser or
	/// get commands, then clears that name. Only the first 90 characters are logged: a
	/// 200-character result logs 90, a 40-character one logs all 40.
	/// </summary>
	public void UserToWeb (string result_json)
	{
		BelvevikDebug.LogLine ("UserToWeb");
		BelvevikDebug.LogLine(result_json.Substring(0,result_json.Length<90?result_json.Length:90));
		AppManager.SendJSCallBack(m_login_callback+"(\"" + Helper.escape_json(result_json) +  "\");", false, false);
		m_login_callback = string.Empty;
	}

	/// <summary>
	/// Stores the data and raises the flag that Update checks; the page receives the data in the
	/// next Update through m_send_callback.
	/// </summary>
	public void SendContentRequest(string base64)
	{
		BelvevikDebug.Log ("Send content requested");
		BelvevikDebug.Log(base64);
		m_base64 = base64;
		m_send_content_requested = true;
	}

	/// <summary>
	/// Builds a ZXing reader for the requested format names and starts the grayscale camera setup.
	/// Names match the table case-insensitively, so qr_code and ean_13 give QR_CODE and EAN_13, and
	/// unknown names are skipped. Finally barcode_scanner is set, so Update starts decoding once
	/// the camera is ready.
	/// </summary>
	void initializeBarCodeReader (String[] formatNames) 
	{
		Dictionary<string,BarcodeFormat> allBarcodeFormats=new Dictionary<string, BarcodeFormat>();
		allBarcodeFormats.Add ("AZTEC", BarcodeFormat.AZTEC);
		allBarcodeFormats.Add ("CODABAR", BarcodeFormat.CODABAR);
		allBarcodeFormats.Add ("CODE_39", BarcodeFormat.CODE_39);
		allBarcodeFormats.Add ("CODE_93", BarcodeFormat.CODE_93);
		allBarcodeFormats.Add ("CODE_128", BarcodeFormat.CODE_128);
		allBarcodeFormats.Add ("DATA_MATRIX", BarcodeFormat.DATA_MATRIX);
		allBarcodeFormats.Add ("EAN_8", BarcodeFormat.EAN_8);
		allBarcodeFormats.Add ("EAN_13", BarcodeFormat.EAN_13);
		allBarcodeFormats.Add ("ITF", BarcodeFormat.ITF);
		allBarcodeFormats.Add ("MAXICODE", BarcodeFormat.MAXICODE);
		allBarcodeFormats.Add ("PDF_417", BarcodeFormat.PDF_417);
		allBarcodeFormats.Add ("QR_CODE", BarcodeFormat.QR_CODE);
		allBarcodeFormats.Add ("RSS_14", BarcodeFormat.RSS_14);
		allBarcodeFormats.Add ("RSS_EXPANDED", BarcodeFormat.RSS_EXPANDED);
		allBarcodeFormats.Add ("UPC_A", BarcodeFormat.UPC_A);
		allBarcodeFormats.Add ("UPC_E", BarcodeFormat.UPC_E);
		allBarcodeFormats.Add ("All_1D", BarcodeFormat.All_1D);
		allBarcodeFormats.Add ("UPC_EAN_EXTENSION", BarcodeFormat.UPC_EAN_EXTENSION);
		allBarcodeFormats.Add ("MSI", BarcodeFormat.MSI);
		allBarcodeFormats.Add ("PLESSEY", BarcodeFormat.PLESSEY);

		m_barCodeReader = new BarcodeReader ();
		DecodingOptions opts = new DecodingOptions();
		List<BarcodeFormat> formats=new List<BarcodeFormat>();

		// An empty list falls back to EAN_13 and CODE_128. A codes value of "[]" arrives here this
		// way, since it splits into no entries once the brackets are removed.
		if (formatNames.Length == 0) {
			formats.Add (BarcodeFormat.EAN_13);
			formats.Add (BarcodeFormat.CODE_128);
		} else {
			foreach (string formatName in formatNames) {
				foreach (KeyValuePair<string, BarcodeFormat> item in allBarcodeFormats) {
					if (formatName.ToLower().Equals(item.Key.ToLower())){
						formats.Add(item.Value);
					}
				}
			}
		}

		opts.PossibleFormats = formats;
		m_barCodeReader.Options = opts;
		// AutoRotate is off because ProcessBarCodeScanner tries one counter-clockwise rotation
		// itself when the first decode fails.
		m_barCodeReader.AutoRotate = false;

		StartCoroutine(initializeCamera(Vuforia.Image.PIXEL_FORMAT.GRAYSCALE));

		// initializeCamera waits a second before setting m_cameraInitialized, so on a first call
		// this is still false and autofocus is triggered at once.
		if (!m_cameraInitialized)
		{
			StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet ());
		}
		barcode_scanner = true;
	}

	/// <summary>
	/// Decodes at most one camera frame every 1.1 s while a scan request is open and both the
	/// reader and the camera are ready. The first decoded barcode closes the scan request. It is
	/// reported to the scan callback unless a cloud target has already answered, and the reader is
	/// then dropped.
	/// </summary>
	private void ProcessBarCodeScanner()
	{
		if (barcode_scanner && m_barCodeReader!=null && m_cameraInitialized && m_force_scanner_from_browser)
        {  
			if (Time.time - m_barcode_update_start_time > BARCODE_GET_IMAGE_TIMEOUT)
			{
				m_barcode_update_start_time = Time.time;
				Vuforia.Image cameraFeed = CameraDevice.Instance.GetCameraImage(Vuforia.Image.PIXEL_FORMAT.GRAYSCALE);
				if (cameraFeed != null)
				{
					// Gray8 tells ZXing that each byte of the buffer is one pixel's luminance,
					// matching the GRAYSCALE image requested; BufferWidth and BufferHeight give
					// the buffer's dimensions.
					ZXing.LuminanceSource source = new RGBLuminanceSource(cameraFeed.Pixels, cameraFeed.BufferWidth, cameraFeed.BufferHeight, RGBLuminanceSource.BitmapFormat.Gray8);
					ZXing.Result result = m_barCodeReader.Decode(source);
					if (result == null && source.RotateSupported) result = m_barCodeReader.Decode(source.rotateCounterClockwise());
					if (result != null)
					{	
						m_force_scanner_from_browser = false;
						barcode_scanner = false;
						if (!m_target_from_browser_found)
						{
                            Helper.StopScanning();
							m_barcode_from_browser_found = true;
							// For example, a QR code reading ABC is sent as [Content:
							// bartype=QR_CODE, barcode=ABC], with the text escaped for the
							// double-quoted argument.
							AppManager.SendJSCallBack (m_scan_callback + "(\"[Content: bartype=" + result.BarcodeFormat + ", barcode=" + Helper.escape_json(result.Text) + "]\");", false, false);
							m_scan_callback = string.Empty;
							m_barCodeReader = null;
						}
					}					
				} else {
					BelvevikDebug.LogLine ("cameraFeed == null");
				}
			}
		}
	}
	#endregion
    /// <summary>
    /// Receives the camera permission result as a string; "1" marks the camera as granted for the
    /// vuforiainit command. The page then gets every permission status as a JSON object, with
    /// Camera taken from the message rather than queried.
    /// </summary>
    public void OnCameraPermiossionChange(string message)
    {
        // клиент только что дал разрешение на использование камеры
        if (message == "1")
            cameraStatus = true;
        
        string Camera = message;
        string Bluetooth = PermissionsAll.GetStatus("bluetooth").ToString();
        string Storage = PermissionsAll.GetStatus("media").ToString();
        string Location = PermissionsAll.GetStatus("location").ToString();
        string Push = PermissionsAll.GetStatus("push").ToString();

        string permissionString = "{";
        permissionString += "\"Camera\"   : \"" + Camera + "\", ";
        permissionString += "\"Bluetooth\"  : \"" + Bluetooth + "\", ";
        permissionString += "\"Storage\" : \"" + Storage + "\", ";
        permissionString += "\"Location\" : \"" + Location + "\", ";
        permissionString += "\"Push\" : \"" + Push + "\"";
        permissionString += "}";
        AppManager.SendJSCallBack("setPermission(\"" + Helper.escape_json(permissionString) + "\");", false, true);

    }

	/// <summary>
	/// Dispatches each command from the web page by message.Path, reading its options from
	/// message.Args. Many commands carry the name of a JavaScript function to answer through
	/// AppManager.SendJSCallBack. Unknown paths fall through to the final acknowledgement.
	/// </summary>
	private void OnReceivedMessageCallback(UniWebView obj, UniWebViewMessage message)
    {
        switch (message.Path)
		{
			case "coupon" :
				// delete removes a coupon by global id, load builds a coupon tied to the last
				// recognized target, and list answers with all stored coupons.
				if(message.Args.ContainsKey("command")){
					switch(message.Args["command"])
					{
					case "delete":
						if(message.Args.ContainsKey("CouponGlobalId"))
						{
							m_coupons.Remove(message.Args["CouponGlobalId"]);
						}
						break;
					case "load":
					// The single & evaluates all four ContainsKey checks; all four keys must be
					// present, since the constructor reads each one.
					bool load = message.Args.ContainsKey("CouponName") & message.Args.ContainsKey("CouponGlobalId") & message.Args.ContainsKey("CouponImageURL") & message.Args.ContainsKey("CouponActionURL");
					if (load)
					{
						Coupon coupon = new Coupon (message.Args["CouponName"], message.Args["CouponGlobalId"],thisTargetId, message.Args["CouponImageURL"], message.Args["CouponActionURL"]);
						// A coupon already stored under the same global id is not added again.
						if(!m_coupons.isExist(coupon.CouponGlobalId)){
							m_coupons.Add(coupon);
							m_coupons.Save();
							StartCoroutine(AnalyticsProvider.PostEvent(new AnalyticsEvent(EVENTS.CouponDownloaded, coupon.TargetId, coupon.CouponGlobalId != null ? coupon.CouponGlobalId : string.Empty)));
						}
					}
						break;
					case "list":
						if(message.Args.ContainsKey("list_callback"))
						{
						string list_callback = message.Args["list_callback"];
						// Coupon JSON strings are joined with ", ": two coupons A and B give {
						// "LIST" : [A, B]}, and none gives { "LIST" : []}.
						string json = "{ \"LIST\" : [";
						List<Coupon> coupon_list = m_coupons.getList();
						for (int i = 0; i < coupon_list.Count; ++i)
						{
							json += coupon_list[i].JSON;
							if (i != coupon_list.Count - 1)
							{
								json += ", ";
							}
						}
						json += "]}";
						AppManager.SendJSCallBack(list_callback + "(\"" + Helper.escape_json(json) +  "\");", false, false);
						}
						break;
					}
				}
				break;
			case "layout" :
				if (message.Args.ContainsKey("command"))
				{
					switch (message.Args["command"])
					{
						case "landscape":
							// Only Portrait and LandscapeLeft are switched between; any other
							// current orientation is left unchanged.
							if (Screen.orientation == ScreenOrientation.Portrait)
							{
								Screen.orientation = ScreenOrientation.LandscapeLeft;
							}
							break;
						case "portrait":
							if (Screen.orientation == ScreenOrientation.LandscapeLeft)
							{
								Screen.orientation = ScreenOrientation.Portrait;
							}
							break;
					}
				}
				break;
            case "browser":
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("off"))
                {
                    // The browser off command quits the application.
                    Application.Quit();
                }
                break;
            case "version":
                if (message.Args.ContainsKey("command") &&
				    message.Args["command"].Equals("get") &&
				    message.Args.ContainsKey("callback"))
                {
                    string get_version_callback = message.Args["callback"];
                    string version = Application.version;
                    AppManager.SendJSCallBack(get_version_callback + "(\"" + version + "\");", false, false);
                }
                break;
            case "debug" :
			try
			{
				// Enables or disables remote debugging of the web view's contents; a failure is
				// logged.
				if (message.Args.ContainsKey("command") &&
						message.Args["command"].Equals("on"))
				{
                    UniWebView.SetWebContentsDebuggingEnabled(true);
				}
				if (message.Args.ContainsKey("command") &&
						message.Args["command"].Equals("off"))
				{
                        UniWebView.SetWebContentsDebuggingEnabled(false);
				}
			}
			catch (Exception ex)
			{
				BelvevikDebug.Log("Debug mode enabling/disabling error: " + ex.Message);
			}
			break;
		case "transparency" :
			if (message.Args.ContainsKey("command") &&
					message.Args["command"].Equals("on"))
			{
				if (m_webview != null)
				{
					m_webview.BackgroundColor = Color.clear;
				}
			}
			else if (message.Args.ContainsKey("command") &&
				message.Args["command"].Equals("off"))
			{
				// Color channels arrive on a 0 to 255 scale and are scaled to 0 to 1: R=255,
				// G=128, B=0 gives (1.0, about 0.502, 0.0) with alpha 1. If any channel is missing
				// the background stays as it is, and a parse failure is logged.
				bool have_color = 
					message.Args.ContainsKey("R") &&
					message.Args.ContainsKey("G") &&
					message.Args.ContainsKey("B");

				if (have_color){
				try
				{
					float R = float.Parse (message.Args["R"]) / 255.0f;
					float G = float.Parse (message.Args["G"]) / 255.0f;
					float B = float.Parse (message.Args["B"]) / 255.0f;

					if (m_webview != null)
					{
						m_webview.BackgroundColor = new Color(R, G, B, 1.0f);
					}
				}
				catch (Exception ex)
				{
					BelvevikDebug.Log("Transparency on/off error: " + ex.Message);
				}
				}
			}
			break;
			case "openextapp" :
			if (message.Args.ContainsKey("command"))
			{
				// The command value itself is the URI that gets opened.
				string uri = message.Args["command"];
				try
				{
					Application.OpenURL (uri);
				}
				catch (Exception ex)
				{
					BelvevikDebug.Log("External App launch error: " + ex.Message);
				}
			}
			break;
        case "navigationbar":
            break;
            case "scan":
		    // Scan commands are ignored unless SCAN_ENABLED is set. The reader is dropped first,
		    // so a scan started without codes decodes no barcodes.
		    if (Constants.SCAN_ENABLED)
		{
			m_barCodeReader = null;
			// off acts only on an open request. A start needs no open request, a callback name and
			// Vuforia enabled. It marks the handler initialized, refreshes the tracker and GUI
			// scale, builds a barcode reader when codes are given, resets both found flags and the
			// decode timer, and starts cloud scanning with autofocus.
			if (m_force_scanner_from_browser && 
				message.Args.ContainsKey("command") &&
				message.Args["command"].Equals("off")){
				m_force_scanner_from_browser = false;
                Helper.StopScanning();
				
			} else if (! m_force_scanner_from_browser &&
				message.Args.ContainsKey("callback") &&
				VuforiaBehaviour.Instance.enabled == true) {
				m_isInited = true;
		        m_ObjectTracker = Helper.GetObjectTracker();
				m_baseSize = Screen.width * GUIConstants.GUI_BASE_COEFFICIENT;
				if (message.Args.ContainsKey("codes")){
					// A codes value like [QR_CODE,EAN_13] becomes qr_code and ean_13; empty pieces
					// between commas are dropped.
					String[] formatNames = message.Args["codes"].Replace("[","").Replace("]","").ToLower().Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
					BelvevikDebug.LogLine("barcode: " + string.Join(", ", formatNames));
					initializeBarCodeReader (formatNames);
				}
				m_scan_callback = message.Args["callback"];
				m_force_scanner_from_browser = true;
				m_target_from_browser_found = false;
				m_barcode_from_browser_found = false;
				m_barcode_update_start_time = Time.time;
				Helper.StartScanning();
                StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet());
			}
		}
                break;
            case "3d":
				// offset defaults to 0 and is parsed with InvariantCulture, so 0.5 needs a dot.
				// action plays the named animation; otherwise command, rotate and scale are
				// checked in that order, and only the first one present is applied.
				float offset = message.Args.ContainsKey("offset")? float.Parse(message.Args["offset"], CultureInfo.InvariantCulture) : 0.0f;
				if (message.Args.ContainsKey("command") && message.Args["command"].Equals("action"))
				{
					if (message.Args.ContainsKey("name"))
					{
						TrackableEventHandler.Instance.TriggerAnimation (message.Args["name"]);
					}
				}
				else if (TrackableEventHandler.Instance != null)
				{
					if (message.Args.ContainsKey("command"))
					{
						TrackableEventHandler.Instance.Move3DObject (message.Args["command"], offset);
					}
					else if (message.Args.ContainsKey("rotate"))
					{
						TrackableEventHandler.Instance.Rotate3DObject (message.Args["rotate"], offset);
					}
					else if (message.Args.ContainsKey("scale"))
					{
						TrackableEventHandler.Instance.Scale3DObject (message.Args["scale"], offset);
					}
				}
                break;                
            case "fullscreen":
                if (message.Args.ContainsKey("command") &&
				    message.Args["command"].Equals("off"))
                {
                    CloseFullscreen();
                }
                break;
            case "flash":
                // Each branch acts only when the torch state differs from the request, and m_Light
                // follows only a successful switch.
                if (message.Args.ContainsKey("command") &&
				    message.Args["command"].Equals("on") &&
					m_Light == false)
                {
                    if (CameraDevice.Instance.SetFlashTorchMode(true))
                    {
                        m_Light=true;
                    }
                }
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("off") &&
                    m_Light == true)
                {
                    if (CameraDevice.Instance.SetFlashTorchMode(false))
                    {
                        m_Light=false;
                    }
                }
                break;
            case "language":
                if (message.Args.ContainsKey("command") &&
				    message.Args["command"].Equals("set") &&
				    message.Args.ContainsKey("value"))
                {
                    // A value that isn't an integer stores 0, since TryParse sets its out value to
                    // 0 on failure.
                    int language = 0;
                    int.TryParse(message.Args["value"],out language);
                    Persistent.SetIntValue(Persistent.LANGUAGE, language);
                }
                break;
            case "persistent":
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("write"))
                {
                    if (message.Args.ContainsKey("key") &&
                        message.Args.ContainsKey("value"))
                    {
                        string key = message.Args["key"];
                        string value = message.Args["value"].ToString();
                        // The page can't overwrite the keys the app manages itself (started flag,
                        // installation id, language, coordinates and push token); any other key is
                        // stored as a string.
                        if (!(key.Equals(Persistent.HAS_STARTED) ||
                        key.Equals(Persistent.INSTALLATION_ID) ||
                        key.Equals(Persistent.LANGUAGE) ||
                        key.Equals(Persistent.LATITUDE) ||
                        key.Equals(Persistent.LONGITUDE) ||
                        key.Equals(Persistent.PUSH_TOKEN)))
                        {
                            Persistent.SetStringValue(key, value);
                        }
                    }
                }
                else if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("read") &&
                    message.Args.ContainsKey("read_callback") &&
                    message.Args.ContainsKey("key"))
                {
                    string read_callback = message.Args["read_callback"];
                    string key = message.Args["key"];
                    string value = string.Empty;
                    // The read type follows the key: language and the started flag as ints,
                    // latitude and longitude as floats, others as strings. A missing key answers
                    // an empty string, except language, which still answers
                    // Persistent.GetIntValue's result.
                    if(PlayerPrefs.HasKey(key))
                    {
                        if (key.Equals(Persistent.LANGUAGE) || key.Equals(Persistent.HAS_STARTED))
                        {
                            value = Persistent.GetIntValue(key).ToString();
                        }
                        else if (key.Equals(Persistent.LATITUDE) || key.Equals(Persistent.LONGITUDE))
                        {
                                value = Persistent.GetFloatValue(key).ToString();
                        }
                        else
                        {
                            value = Persistent.GetStringValue(key);
                        }
                    }
                    else if (key.Equals(Persistent.LANGUAGE))
                    {
                        value = Persistent.GetIntValue(key).ToString();
                    }
                    AppManager.SendJSCallBack(read_callback + "(\"" + Helper.escape_json(value) + "\");", false, false);
                }
                break;
            case "messagebox":
                // ok and cancel raise the events that Start wired to MessageBox.
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("ok") &&
                    OkPressed != null)
                    OkPressed();
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("cancel") &&
                        CancelPressed != null)
                    CancelPressed();
			break;
            case "login":
                BelvevikDebug.LogLine(message.Path);
                // The callback name is stored before the login starts, and UserToWeb later
                // delivers the result through it. fb and google pass empty credentials; firebase
                // reads email and password.
                if (message.Args.ContainsKey("command") &&
                    message.Args.ContainsKey("login_callback"))
                {
                    m_login_callback = message.Args["login_callback"];
                    if (message.Args["command"].Equals("fb"))
                    {
                        AuthProvider.instance.Login(AuthProvider.Provider.FB, string.Empty, string.Empty, false);
                    }
                    else if (message.Args["command"].Equals("firebase"))
                    {
                        AuthProvider.instance.Login(AuthProvider.Provider.FireBase, message.Args["email"], message.Args["password"], false);
                    }
                    else if (message.Args["command"].Equals("google"))
                    {
                        AuthProvider.instance.Login(AuthProvider.Provider.Google, string.Empty, string.Empty, false);
                    }
                }
                // get asks for the current auth state, answering to login_callback, or to
                // state_callback when login_callback is absent.
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("get"))
                {
                    if (message.Args.ContainsKey("login_callback"))
                    {
                        m_login_callback = message.Args["login_callback"];
                        AuthProvider.instance.GetState();
                    }
                    else if (message.Args.ContainsKey("state_callback"))
                    {
                        m_login_callback = message.Args["state_callback"];
                        AuthProvider.instance.GetState();
                    }
                }
                break;
            case "logout":
                    AuthProvider.instance.Logout();
                break;
            case "createuser":
                // Uses the same FireBase login path with a final argument of true, where the plain
                // login command passes false.
                if (message.Args.ContainsKey("login_callback") &&
                    message.Args.ContainsKey("email") &&
                    message.Args.ContainsKey("password"))
                {
                    m_login_callback = message.Args["login_callback"];
                    AuthProvider.instance.Login(AuthProvider.Provider.FireBase, message.Args["email"], message.Args["password"],true);
                }
                break;
            case "uiloaded":
                // The page has loaded: the splash stops drawing and Update may now forward push
                // payloads. Push messaging is initialized through AppManager.InitOneSignal, and
                // in-app purchases start only for one configured app name, with failures logged.
                m_isSplashDrawn = false;
                AppManager.InitOneSignal();
				if (Constants.APP_NAME == "Bravevan AR") {
					try {
						Purchaser.instance.InitIAP();
					} catch (Exception e) {
						BelvevikDebug.LogLine("IAP: " + e.Message);
					}
				}
                break;
            case "getinfo":
                // Answers with installation id, push token and current coordinates as a JSON
                // string, escaped for the double-quoted argument.
                if (message.Args.ContainsKey("info_callback"))
                {
                    string info_callback = message.Args["info_callback"];
                    string info_string = "{";
                    BelvevikLocationInfo loc = LocationProvider.GetLocation();
                    info_string += "\"InstallationID\" : \"" + Persistent.GetStringValue(Persistent.INSTALLATION_ID) + "\", ";
                    info_string += "\"PushToken\" : \"" + Persistent.GetStringValue(Persistent.PUSH_TOKEN) + "\", ";
                    info_string += "\"Latitude\" : \"" + loc.latitude + "\", ";
                    info_string += "\"Longitude\" : \"" + loc.longitude + "\"";
                    info_string += "}";
                    AppManager.SendJSCallBack(info_callback + "(\"" + Helper.escape_json(info_string) + "\");", false, false);
                }
                break;
            case "getlocation":
                if (message.Args.ContainsKey("location_callback"))
                {
                    string location_callback = message.Args["location_callback"];
                    BelvevikLocationInfo loc = LocationProvider.GetLocation();
                    string info_string = "{";
                    info_string += "\"Latitude\" : \"" + loc.latitude + "\", ";
                    info_string += "\"Longitude\" : \"" + loc.longitude + "\"";
                    info_string += "}";
                    AppManager.SendJSCallBack(location_callback + "(\"" + Helper.escape_json(info_string) + "\");", false, false);
                }
                break;
		case "takescreenshot":
			if (message.Args.ContainsKey("screen_callback")) {
				m_send_callback = message.Args ["screen_callback"];
                    // The watermarked screenshot is sent as base64 JPEG. Its texture is then
                    // destroyed to free its memory, and any full-screen content is closed.
                    Texture2D screenShotTexture = ScreenShotProvider.AddWatermark(ScreenCapture.CaptureScreenshotAsTexture());
                    AppManager.SendJSCallBack(m_send_callback + "(\"" + System.Convert.ToBase64String(screenShotTexture.EncodeToJPG()) + "\");", false, false);
                    Destroy(screenShotTexture);
                    CloseFullscreen();
                }
                break;
            case "savescreenshot":
                try
                {
                    if (message.Args.ContainsKey("image"))
                    {
                        string base64 = message.Args["image"];
                        // A base64 length must be a multiple of four, so the missing padding is
                        // appended: length 10 leaves remainder 2 and gets "==", reaching 12.
                        // Spaces are then read as '+' before decoding.
                        string[] mod4Table = { String.Empty, "===", "==", "=" };
                        int mod4 = base64.Length % 4;
                        if (mod4 != 0)
                        {
                            base64 += mod4Table[mod4];
                        }
                        byte[] bytes = System.Convert.FromBase64String(base64.Replace(' ', '+'));
                        // The file name carries the current local time as
                        // year-month-day_hour-minute-second between Screenshot_ and .png.
                        String fileName = string.Format("Screenshot_{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                        NativeGallery.SaveImageToGallery(bytes, "ScreenShots", fileName, null);
                    }
                }
                catch (Exception e)
                {
                    BelvevikDebug.Log("Error with saving screen: " + e.Message);
                }
                break;
            case "video":
                if (message.Args.ContainsKey("command"))
                {
                    if (message.Args["command"] == "play")
                    {
                        // play goes through a static method, and pause through the controller's
                        // instance.
                        VPController.PlayVideo();
                    }else if (message.Args["command"] == "pause")
                    {
                        VPController.instance.Pause();
                    }
                }
                break;
            case "event":
                try
                {
                    if (message.Args.ContainsKey("name"))
                    {
                        // json_data is optional and defaults to empty; any error is logged.
                        string jsonData = string.Empty;
                        string eventName = message.Args["name"];
                        if (message.Args.ContainsKey("json_data"))
                        {
                            jsonData = message.Args["json_data"];
                        }
                        AnalyticsEvent analyticsEvent = new AnalyticsEvent(eventName, jsonData);
                        StartCoroutine(AnalyticsProvider.PostEvent(analyticsEvent));
                    }
				}
                catch (Exception e)
                {
                    BelvevikDebug.Log("Error with send UI event: " + e.Message);
                }
                break;
            case "switchcamera":
                if (message.Args.ContainsKey("command"))
                {
                    switch (message.Args["command"])
                    {
                        case "front":
                            try
                            {
                                // Front and back both pause an open scan, restart the camera by
                                // Stop, Deinit, Init and Start, then resume the scan and refocus;
                                // errors are logged.
                                if (m_force_scanner_from_browser)
                                {
                                    Helper.StopScanning();
                                }

                                CameraDevice.Instance.Stop();
                                CameraDevice.Instance.Deinit();
                                CameraDevice.Instance.Init();
                                CameraDevice.Instance.Start();

                                if (m_force_scanner_from_browser)
                                {
                                    Helper.StartScanning();
                                }

                                StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet());
                            }
                            catch (Exception e)
                            {
                                BelvevikDebug.Log("Camera swithing error:" + e.Message);
                            }
                            break;
                        case "back":
                            try
                            {
                                if (m_force_scanner_from_browser)
                                {
                                    Helper.StopScanning();
                                }

                                CameraDevice.Instance.Stop();
                                CameraDevice.Instance.Deinit();
                                CameraDevice.Instance.Init();
                                CameraDevice.Instance.Start();

                                if (m_force_scanner_from_browser)
                                {
                                    Helper.StartScanning();
                                }

                                StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet());
                            }
                            catch (Exception e)
                            {
                                BelvevikDebug.Log("Camera swithing error:" + e.Message);
                            }
                            break;
                        case "off":
				            // off closes any open scan request before releasing the camera and
				            // tells AppManager the camera is in the background; on reinitializes
				            // the camera, refocuses and clears that state.
				            if (m_force_scanner_from_browser){
					            Helper.StopScanning();
					            m_force_scanner_from_browser = false;
				            }
								
                            CameraDevice.Instance.Stop();
                            CameraDevice.Instance.Deinit();
                            AppManager.BackgroundCamera(true);

                            break;
                        case "on":
                            CameraDevice.Instance.Init();
                            CameraDevice.Instance.Start();
                            StartCoroutine(Helper.TriggerAutoFocusAndEnableContinuousFocusIfSet());
                            AppManager.BackgroundCamera(false);
                            break;
                    }
                }
                break;
            case "orientation":
                if (message.Args.ContainsKey("command") &&
                    message.Args["command"].Equals("get") &&
                    message.Args.ContainsKey("callback")){
                    AppManager.SendJSCallBack(message.Args["callback"] + "(" + Helper.DeviceOrientationToString(currentOrientation) + ");", false, false);
                }
                break;
            case "beacon":
                    if (message.Args.ContainsKey("command"))
                    {
                        if (message.Args["command"].Equals("start"))
                        {
                            if (PermissionsAll.GetStatus("bluetooth") == 1 && message.Args.ContainsKey("uuid"))
                            {
                                String[] uuidlist = message.Args["uuid"].Replace("[", "").Replace("]", "").ToLower().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }
                    }
                    else if (message.Args.ContainsKey("beaconstatus"))
                    {
                        // When no command is given, a beaconstatus callback is answered with "0".
                        AppManager.SendJSCallBack(message.Args["beaconstatus"] + "(\"0\");", false, false);
                    }

                    break;
            case "getimage":
			if(message.Args.ContainsKey("getimage_callback")){
				// The picked file is loaded at up to 1024 pixels, sent as base64 JPEG to the
				// callback, and its texture destroyed; a path with no file sends nothing.
				NativeGallery.GetImageFromGallery((path) =>
					{
						if (File.Exists(path))
						{
							Texture2D downFile = NativeGallery.LoadImageAtPath(path, 1024);
							AppManager.SendJSCallBack(message.Args["getimage_callback"] + "(\"" + System.Convert.ToBase64String(downFile.EncodeToJPG()) + "\");", false, false);
							Destroy(downFile);
						}
					}, string.Empty, "image/*");
                }
                break;
            case "permissions":
                if (message.Args.ContainsKey("command"))
                {
                    // get sends the same five statuses as OnCameraPermiossionChange, but reads
                    // Camera from PermissionsAll and wraps the JSON in single quotes.
                    if (message.Args["command"].Equals("get") &&
                        message.Args.ContainsKey("permissions_callback"))
                    {
                        string Camera = PermissionsAll.GetStatus("camera").ToString();
                        string Bluetooth = PermissionsAll.GetStatus("bluetooth").ToString();
                        string Storage = PermissionsAll.GetStatus("media").ToString();
                        string Location = PermissionsAll.GetStatus("location").ToString();
                        string Push = PermissionsAll.GetStatus("push").ToString();

                        string permissionString = "{";
                        permissionString += "\"Camera\"   : \"" + Camera + "\", ";
                        permissionString += "\"Bluetooth\"  : \"" + Bluetooth + "\", ";
                        permissionString += "\"Storage\" : \"" + Storage + "\", ";
                        permissionString += "\"Location\" : \"" + Location + "\", ";
                        permissionString += "\"Push\" : \"" + Push + "\"";
                        permissionString += "}";
                        AppManager.SendJSCallBack(message.Args["permissions_callback"] + "('" + Helper.escape_json(permissionString) + "');", false, false);
                    }
                    if (message.Args["command"].Equals("set"))
                    {
                        try
                        {
                            // set requests only the first permission key present, in the order
                            // camera, bluetooth, storage (asked as media), location, push;
                            // failures are logged.
                            if (message.Args.ContainsKey("camera"))
                                PermissionsAll.GetPermission("camera");
                            else if (message.Args.ContainsKey("bluetooth"))
                                PermissionsAll.GetPermission("bluetooth");
                            else if (message.Args.ContainsKey("storage"))
                                PermissionsAll.GetPermission("media");
                            else if (message.Args.ContainsKey("location"))
                                PermissionsAll.GetPermission("location");
                            else if (message.Args.ContainsKey("push"))
                                PermissionsAll.GetPermission("push");
                        }
                        catch (Exception ex)
                        {
                            BelvevikDebug.Log(ex.Message);
                        }
                    }
                    
                }

                break;
            case "vuforiainit":
                if (message.Args.ContainsKey("command"))
                {
                    if (message.Args["command"] == "run")
                    {
                        // run starts Vuforia only with camera permission, from either the earlier
                        // permission message or PermissionsAll status 1. It clears
                        // DelayedInitialization, enables the behaviour and calls InitVuforia,
                        // after which OnVuforiaInit fires. stop disables VuforiaBehaviour, which
                        // pauses the scanner logic in Update.
                        if ((cameraStatus == true) || (PermissionsAll.GetStatus("camera") == 1))
                        {
                            VuforiaConfiguration.Instance.Vuforia.DelayedInitialization = false;
                            VuforiaBehaviour.Instance.enabled = true;
                            VuforiaRuntime.Instance.InitVuforia();
                        }
                    }
                    else if(message.Args["command"] == "stop")
                    {
                        VuforiaBehaviour.Instance.enabled = false;
                    }
                }
                break;
            case "takeselfie":
                if (message.Args.ContainsKey("screen_callback"))
                {
				// A selfie needs camera permission status 1. The photo is loaded at up to 1024
				// pixels and sent as base64 JPEG only when a path is returned and the image loads.
				if (PermissionsAll.GetStatus("camera") == 1) {
	                NativeCamera.Permission permission = NativeCamera.TakePicture((path) =>
	                {
		                if(path != null)
		                {
			                Texture2D selfie = NativeCamera.LoadImageAtPath(path, 1024);
			                if (selfie != null)
			                {
				                AppManager.SendJSCallBack(message.Args["screen_callback"] + "(\"" + System.Convert.ToBase64String(selfie.EncodeToJPG()) + "\");", false, false);
			                }
			                UnityEngine.Object.Destroy(selfie);
		                }
	                }, 1024);
				}
                }
                break;
            case "shareimage":
                if (message.Args.ContainsKey("image"))
                {
                    // Same padding and space handling as savescreenshot: a length of 7 gets "=" to
                    // reach 8.
                    string base64 = message.Args["image"];
                    string[] mod4Table = { String.Empty, "===", "==", "=" };
                    int mod4 = base64.Length % 4;
                    if (mod4 != 0)
                    {
                        base64 += mod4Table[mod4];
                    }
                    byte[] bytes = System.Convert.FromBase64String(base64.Replace(' ', '+'));
                    try
                    {
                        // Earlier shared images in the cache, matched by PREFIX plus shared_img_
                        // in the name, are deleted first. Cleanup and sharing have separate try
                        // blocks, so a failed deletion still lets the new image be written and
                        // shared.
                        string[] deleteFiles = Directory.GetFiles(Application.temporaryCachePath);
                        foreach (string tmpFile in deleteFiles)
                        {
                            string tempFilename = Path.GetFileNameWithoutExtension(tmpFile);
                            if (tempFilename.Contains(Constants.PREFIX + "shared_img_"))
                            {
                                File.Delete(tmpFile);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        BelvevikDebug.LogLine("Share error1: " + e.Message);
                    }

                    try
                    {
                        string imagePath = Path.Combine(Application.temporaryCachePath, string.Format(Constants.PREFIX + "shared_img_{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));
                        File.WriteAllBytes(imagePath, bytes);
                        new NativeShare().AddFile(imagePath).Share();
                    }
                    catch (Exception e)
                    {
                        BelvevikDebug.LogLine("Share error2: " + e.Message);
                    }
                }
                break;
            case "iap":
                if (message.Args.ContainsKey("command"))
                {
                    if (message.Args["command"] == "check")
                    {
                        // The purchase flag is read as an int; GetInt returns 0 for a missing key,
                        // which reports ProcessPurchase_none.
                        int noAdds = PlayerPrefs.GetInt("productRemoveAdds");
                        if (noAdds == 1)
                            AppManager.SendJSCallBack("appPurchaseState('ProcessPurchase_good');", false, true);
                        else
                            AppManager.SendJSCallBack("appPurchaseState('ProcessPurchase_none');", false, true);
                    }
                    else
                    {
                        if (message.Args["command"] == "buy")
                            Purchaser.instance.BuyRemoveAdd();
                    }
                }
                break;
            case "getsysteminfo":
                if (message.Args.ContainsKey("callback_name"))
                {
                    string callback_name = message.Args["callback_name"];
                    // System info is serialized with MiniJSON and placed inside a single-quoted
                    // argument.
                    string info = MiniJSON.Json.Serialize(Helper.GetSystemInfo());
                    AppManager.SendJSCallBack(callback_name + "('" + info + "')", false, false);
                }
                break;
            case "set_logs":
                if (message.Args.ContainsKey("command"))
                {
                    // Logging on sets the web view to 0.4 alpha as a debug start does, and off
                    // makes it opaque. SwitchDebug runs whenever a command is present, even an
                    // unrecognized one.
                    if (message.Args["command"] == "on")
                    {
                        BelvevikDebug.isDebug = true;
                        m_webview.Alpha = 0.4f;
                    }
                    else if (message.Args["command"] == "off")
                    {
                        BelvevikDebug.isDebug = false;
                        m_webview.Alpha = 1.0f;
                    }
                    BelvevikDebug.SwitchDebug();
                }
                break;
            case "get_i18n":
			if (message.Args.ContainsKey("callback"))
			{
				StartCoroutine(LoadLocalizedText(message.Args["callback"]));
			}
			break;
		case "version_info":
			if (message.Args.ContainsKey("callback")){
				// VersionJson output passes through FixJson before going into the single-quoted
				// argument.
				string info = Helper.VersionJson();
				AppManager.SendJSCallBack(message.Args["callback"] + "('" + Helper.FixJson(info) + "')", false, false);
			}
			break;
		case "immersive_mode":
			if (message.Args.ContainsKey("command")){
				if (message.Args["command"] == "on"){
					if (m_webview != null){
                        m_webview.SetImmersiveModeEnabled(true);
					}
				} else if (message.Args["command"] == "off"){
					if (m_webview != null){
                        m_webview.SetImmersiveModeEnabled(false);
					}
				}
			}
			break;
		case "database":
			if (message.Args.ContainsKey("command")){
				if (message.Args["command"] == "read"){
					FirebaseDatabaseReadFrom (message);
				} else if (message.Args["command"] == "write"){
					FirebaseDatabaseWriteTo (message);
				}
			}
			break;
		}
		// Every message ends with this acknowledgement, including unknown paths and commands that
		// changed nothing.
		AppManager.SendJSCallBack("_ack_callback(\"" + message.Path + "\");", true, true);

	}

	/// <summary>
	/// Reads users/&lt;user_id&gt;, or users/testUser when no id is given. It answers the callback
	/// with the raw JSON, or with a small {id: status} object on failure, cancellation or a null
	/// snapshot. A fault is checked before completion because a faulted task also reports
	/// IsCompleted. ContinueWith gets no scheduler, so the answer may be sent off Unity's main
	/// thread.
	/// </summary>
	private void FirebaseDatabaseReadFrom(UniWebViewMessage message)
	{
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("users");
		string userID = "testUser";
		if (message.Args.ContainsKey("user_id")){
			userID = message.Args["user_id"];
		}
		reference = reference.Child(userID);
        reference.GetValueAsync().ContinueWith(task => {
			if (task.IsFaulted) {
				if (message.Args.ContainsKey("callback")){
					AppManager.SendJSCallBack(message.Args["callback"] + "('{\"" + userID +"\": \"IsFaulted\"}')", false, false);
				}
			}
			else if (task.IsCompleted) {
				if (message.Args.ContainsKey("callback")){
					if (task.Result != null){
						// A null raw JSON value is sent as an empty string.
						AppManager.SendJSCallBack(message.Args["callback"] + "('" + Helper.FixJson(task.Result.GetRawJsonValue() ?? string.Empty) + "')", false, false);
					} else {
						AppManager.SendJSCallBack(message.Args["callback"] + "('{\"" + userID +"\": \"no data\"}')", false, false);
					}
				}
			}
			else if (task.IsCanceled) {
				if (message.Args.ContainsKey("callback")){
					AppManager.SendJSCallBack(message.Args["callback"] + "('{\"" + userID +"\": \"IsCanceled\"}')", false, false);
				}
			}
		});
	}

	/// <summary>
	/// Writes the jsondata string to users/&lt;user_id&gt;, replacing the value there; nothing
	/// happens unless both keys are present. A named callback receives IsCompleted, IsCanceled or
	/// IsFaulted, checked in that order.
	/// </summary>
	private void FirebaseDatabaseWriteTo(UniWebViewMessage message)
	{
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.GetReference("users");
		if (message.Args.ContainsKey("user_id")){
			reference = reference.Child(message.Args["user_id"]);
			if (message.Args.ContainsKey("jsondata")){
				reference.SetRawJsonValueAsync(message.Args["jsondata"]).ContinueWith(result => {
					if (message.Args.ContainsKey("callback")) {
						if (result.IsCompletedSuccessfully) {
							AppManager.SendJSCallBack(message.Args["callback"] + "(\"IsCompleted\");", false, false);
						} else if (result.IsCanceled) {
							AppManager.SendJSCallBack(message.Args["callback"] + "(\"IsCanceled\");", false, false);
						} else if (result.IsFaulted) {
							AppManager.SendJSCallBack(message.Args["callback"] + "(\"IsFaulted\");", false, false);
						}
					}
				});
			}
		}
	}
}
