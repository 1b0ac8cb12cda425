/*
 * Reacts to the tracker's found and lost events for an image target and shows the content that the
 * MetadataModel describes. A found target either loads a cached 3D or 360 asset bundle or starts
 * the shared video player, depending on the bits in Mode. Losing the target may move that content
 * into a fullscreen view. Static flags and CloudRecoEventHandler.Instance.Error are shared with
 * other code and steer these paths. Every session ends in OnEnd, which tears the content down,
 * resets the flags, posts analytics and reports to the JavaScript side. The Move, Rotate and Scale
 * methods adjust the loaded model afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using Vuforia;
using belvevik;

/// <summary>
/// The component must sit on the GameObject that has the TrackableBehaviour, because Start
/// registers it there.
/// </summary>
public class TrackableEventHandler : MonoBehaviour, ITrackableEventHandler
{
    public MetadataModel MetadataModel;
    public Coupon Coupon;
    public bool ReqFullscreen;
	public bool HasBeenFound;
	public bool PlayBack = false;
	public bool PlayBackStarted;
	public bool NewFullscreen;
	
	/// <summary>
	/// Mode is read as bit flags against these values: web is bit 1, 3D is bit 2, video is bit 4.
	/// For example, 3 is 3D plus web and 5 is video plus web.
	/// </summary>
	public const int CONTENT_UNKNOWN = 0;
	public const int CONTENT_WEB = 1, CONTENT_3D = 2, CONTENT_3D_WEB = 3, CONTENT_VIDEO = 4, CONTENT_VIDEO_WEB = 5, CONTENT_FORBIDDEN1 = 6, CONTENT_FORBIDDEN2 = 7;
    public enum FsMode { fsNone = 0, fsContent = CONTENT_WEB, fsGesture3D = CONTENT_3D, fsVideo = CONTENT_VIDEO }
    /// <summary>
    /// Holds the CONTENT_* bit flags for the current target. OnTrackingFound tests the 3D bit
    /// before the video bit, so 3D wins when both are set: Mode 6 gives 6 &amp; 2 = 2, which loads
    /// the bundle, not the player. OnEnd resets it to CONTENT_UNKNOWN.
    /// </summary>
    public int Mode;
	/// <summary>
	/// These two flags are static, so every handler instance shares them. DownloadAndCache sets the
	/// first when a model is ready. OnTrackingLost sets the second so that a download finishing
	/// later places the model under the camera.
	/// </summary>
	public static bool New3DModelDownloaded;
	public static bool New3DFullscreen;

    private TrackableBehaviour mTrackableBehaviour;
    private GameObject mCamera;
    private GameObject mImageTarget;
    private AssetBundle mBundle;
    private GameObject m3DObject, mModelObject;
    private Animator mAnim;
    private _3DContent m3DContent;
    private GameObject video360Object;
    
    private Vector3 firstpoint, secondpoint;
    private float xAngle, yAngle, xAngTemp, yAngTemp;
	
	/// <summary>
	/// Cleared by ManualEnd; nothing else here reads it.
	/// </summary>
	public bool CloseRequest;
	
	/// <summary>
	/// Set in Awake. OnEnd reads TargetID through it, so the most recently awakened handler
	/// supplies that ID.
	/// </summary>
	public static TrackableEventHandler Instance = null;
	
	public string TargetID = string.Empty;
	
	static Action bw;

    void Awake() 
    {
        Instance = this;
    }

    void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
        
        // Both lookups are by name and give null if the object is missing. mCamera is used later
        // without a null check in the fullscreen, gyro and teardown paths.
        mCamera = GameObject.Find("ARCamera");
        mImageTarget = GameObject.Find("ImageTarget"); 
    }
    
	void Update() 
	{
		// ReqFullscreen is a public request flag that is consumed on the next frame. It is cleared
		// before the call, so one request produces exactly one ToFullscreen.
		if (ReqFullscreen) 
		{
			ReqFullscreen = false;
			ToFullscreen();
		}
	}
	
    void LateUpdate () 
	{
		// Runs after Update each frame and only while a 360 bundle is shown with the gyroscope on.
		// A pending fullscreen request pauses the camera steering for that frame.
		if (!ReqFullscreen && video360Object != null && Input.gyro.enabled) 
		{
			// The raw device attitude is copied first, then the two fixed rotations re-orient it
			// into the scene's frame. The 360 object is moved to the camera afterwards, so only
			// the rotation changes what the user sees.
			mCamera.transform.localRotation = Input.gyro.attitude;
			mCamera.transform.Rotate(0f, 0f, 180f, Space.Self);
			mCamera.transform.Rotate(90f, 180f, 0f, Space.World);
			video360Object.transform.position = mCamera.transform.position;
		}
	}

    public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {        
		// With extended tracking, a target that drops from TRACKED to EXTENDED_TRACKED is not
		// lost. Going back from EXTENDED_TRACKED to TRACKED is not a new find either, so the
		// content is not reloaded.
		if (MetadataModel != null && MetadataModel.ExtendedTracking) 
		{
			// Extended Tracking can decrease the state of the tracking after it finds a target, hence preventing TrackableEventHandler's statuses being TRACKING or being GREATER than that
			if (newStatus == TrackableBehaviour.Status.DETECTED || (newStatus == TrackableBehaviour.Status.TRACKED && previousStatus != TrackableBehaviour.Status.EXTENDED_TRACKED)) 
			{
				// A successful detection cancels any pending "not trackable" error before the
				// content starts.
				CloudRecoEventHandler.Instance.NonTrackableErrorPending = false;
				OnTrackingFound();
			}
			else if (newStatus != TrackableBehaviour.Status.EXTENDED_TRACKED && newStatus != TrackableBehaviour.Status.TRACKED && newStatus != TrackableBehaviour.Status.DETECTED) 
			{
				OnTrackingLost();
			}
		} 
		else 
		{
			// Tracker doesn't support Extended Tracking
			if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED) 
			{
				CloudRecoEventHandler.Instance.NonTrackableErrorPending = false;
				OnTrackingFound();
			} 
			else if (previousStatus != TrackableBehaviour.Status.EXTENDED_TRACKED) 
			{
				OnTrackingLost();
			}
		}
	}

    private void OnTrackingFound()
    {		
		Helper.StopScanning(true);
		
        // While the shared Error flag is set, a found target only stops scanning. No content is
        // created until OnTrackingLost clears the error and restarts scanning.
        if (!CloudRecoEventHandler.Instance.Error) 
		{
            HasBeenFound = true;
			if ((Mode & CONTENT_3D) > 0) 
			{
				Instantiate3D();
			} 
			else if ((Mode & CONTENT_VIDEO) > 0)
			{
				InstantiatePlayer();
			}
        }
    }

    private void OnTrackingLost()
    {        
		if (CloudRecoEventHandler.Instance != null) 
		{
			if (!CloudRecoEventHandler.Instance.Error) 
			{
				// For 3D content, losing the target switches to fullscreen when that is enabled.
				// If the model is already loaded, it is moved under the camera now and placed with
				// the fullscreen origin, angle and scaled size. For example, bundle scale (1,2,1)
				// with a coefficient of 0.5 gives (0.5,1,0.5). If the model is still downloading,
				// New3DFullscreen makes DownloadAndCache place it this way when it finishes.
				if ((Mode & CONTENT_3D) > 0 && HasBeenFound) 
				{
					if (Constants.FULLSCREEN_ENABLED) 
					{
						New3DFullscreen = true;
						if (m3DObject != null && New3DModelDownloaded) 
						{
							_3DContent _3dc = MetadataModel._3DContent;
							m3DObject.SetActive(true);
							m3DObject.transform.parent = mCamera.transform;
							m3DObject.transform.localPosition = new Vector3(_3dc.BundleFullscreenOriginX, _3dc.BundleFullscreenOriginY, _3dc.BundleFullscreenOriginZ);
							m3DObject.transform.localScale = new Vector3(_3dc.BundleScaleX, _3dc.BundleScaleY, _3dc.BundleScaleZ) * _3dc.BundleFullscreenScaleCoef;
							m3DObject.transform.localRotation = Quaternion.Euler(_3dc.BundleFullscreenAngleX, _3dc.BundleFullscreenAngleY, _3dc.BundleFullscreenAngleZ);
						}
					}
					// Clearing the cloud trackables means the lost target is not recognized again
					// while the content stays on screen.
					Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
				} 
				else if (HasBeenFound && MetadataModel != null && MetadataModel.VideoContent != null && !NewFullscreen) 
				{
					Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
					ToFullscreen();
				}
			} 
			else 
			{
				// The error path resets the shared flag, drops the trackables and restarts
				// scanning, so the next target starts clean.
				CloudRecoEventHandler.Instance.Error = false;
				Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
				Helper.StartScanning();
			}
			
			// HasBeenFound is cleared on every lost event while the cloud handler exists,
			// whichever branch ran.
			HasBeenFound = false;
		}
    }

    private void Instantiate3D()
    {
        // Any earlier model wrapper is destroyed first, so only one downloaded model exists at a
        // time.
        if (m3DObject)
        {
            Destroy(m3DObject);
        }
        m3DObject = null;

        // BundleDefaultModelToLoad picks an entry of BundleModels, whose string form is the asset
        // name loaded from the bundle. The Android bundle URL and BundleVersion drive the cache
        // lookup.
        var model = MetadataModel._3DContent.BundleDefaultModelToLoad;
        StartCoroutine(DownloadAndCache (MetadataModel._3DContent.BundleUrlAndroid, 
            MetadataModel._3DContent.BundleVersion, MetadataModel._3DContent.BundleModels[model].ToString(),
            MetadataModel._3DContent.BundleAnimatorController));
    }

    private void InstantiatePlayer()
    {        
        try 
		{
            //Deploying video
            float w = 1, h = 1;
            ImageTargetBehaviour itb = GetComponent<ImageTargetBehaviour>();
                        
            // Normalizes the target size so that the longer side is 1. For example, 2 by 1 gives w
            // = 1 and h = 0.5, and 1 by 4 gives w = 0.25 and h = 1. A 0 by 0 target leaves both at
            // 0, because neither branch divides.
            if (itb != null)
            {
                Vector2 size = itb.GetSize();
                w = size.x;
                h = size.y;
                if (w >= h && w != 0)
                {
                    h /= w;
                    w = 1;
                }
                else if (h != 0)
                {
                    w /= h;
                    h = 1;
                }
            }            
			
			PlayBack = true;
			VPController.SetMaterialProp(MetadataModel.VideoContent.AlphaColor, MetadataModel.VideoContent.UseAlpha);		 
			VPController.instance.url = MetadataModel.VideoContent.VideoUrl;
					        
			VPController.SetActive(w, h);
			// Removing a handler before adding it keeps a single subscription, even when the
			// player is set up again for a later target. Removing a handler that is not subscribed
			// does nothing.
			VPController.instance.errorReceived -= OnErrorHandler;
			VPController.instance.loopPointReached -= OnEndHandler;
			VPController.instance.errorReceived += OnErrorHandler;
			VPController.instance.loopPointReached += OnEndHandler;
			   
			AnalyticsEvent event_obj = new AnalyticsEvent (EVENTS.VideoReady, TargetID);
			AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (event_obj.JSON) + "\");", true, true);
					
			// Without autoplay the player is paused, and PlayBackStarted stays as it was.
			if (Constants.AUTOPLAY_ENABLED) 
			{
				PlayBackStarted = true;
				VPController.instance.Play ();
			} 
			else 
			{
				VPController.instance.Pause ();
			}
        } 
		catch (Exception ex) 
		{
            BelvevikDebug.Log("Unexpected "+Constants.APP_NAME+"error: " + ex.Message);
            Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
            MessageBox.Create(Language.GetMessage(Messages.UNKNOWN_KONTRAMARKA_ERROR_TITLE), Language.GetMessage(Messages.UNKNOWN_KONTRAMARKA_ERROR), Helper.ApplicationQuit, null);
        }
    }
	
	 /// <summary>
	 /// Reports the failing video URL to both the JavaScript side and the analytics endpoint. It
	 /// then sets the shared Error flag, which blocks content on the next find and makes the next
	 /// lost event restart scanning.
	 /// </summary>
	 private void OnErrorHandler(VideoPlayer vp, string message) 
	 {
        AnalyticsEvent error_event = new AnalyticsEvent (EVENTS.ErrorMissingContent, TargetID, new string[] { vp.url });
        AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (error_event.JSON) + "\");", true, true);
		CloudRecoEventHandler.Instance.StartCoroutine (AnalyticsProvider.PostEvent (error_event));

		CloudRecoEventHandler.Instance.Error = true;
	}
	
	 /// <summary>
	 /// With CLOSE_AT_END the session is torn down through OnEnd(false), which allows the video or
	 /// coupon link analytics. Otherwise only the stop callback is sent, and the content stays up.
	 /// </summary>
	 private void OnEndHandler(VideoPlayer source) 
	 {
		if (Constants.CLOSE_AT_END) 
		{
			HasBeenFound = false;
			PlayBack = false;
			OnEnd (false);
		} 
		else 
		{
			AppManager.SendJSCallBack("_playback_stop_callback();", true, true);
		}
	}	
	
    public void ToFullscreen()
    {	    
        // When fullscreen is enabled, the analytics event is sent to both the JavaScript side and
        // the server before the player switches to fullscreen. NewFullscreen then stops
        // OnTrackingLost from doing this again.
        if (Constants.FULLSCREEN_ENABLED) 
		{
	        AnalyticsEvent event_video_sc = new AnalyticsEvent (EVENTS.FullScreen, TargetID);
	        AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (event_video_sc.JSON) + "\");", true, true);
			CloudRecoEventHandler.Instance.StartCoroutine (AnalyticsProvider.PostEvent (event_video_sc));
			
			VPController.ToFullScreen();
			NewFullscreen = true;
			
        } 
		else 
		{
            bool hasFS = false;
            
			// The web URL is checked for "fullscreen=on" in any letter case. Any exception, such
			// as a null URL failing in ToLower, is swallowed and leaves hasFS false.
			try
			{
				if (MetadataModel.WebContent != null)
				{
					hasFS = MetadataModel.WebContent.URL.ToLower().Contains("fullscreen=on");
				}
			}
			catch {}
            
            // Without that marker, the JavaScript side handles fullscreen. With the marker and
            // video content, the native player is turned off instead.
            if (!hasFS) 
			{
                AppManager.SendJSCallBack("_fullscreen_callback();", true, true);
            } 
			else if (hasFS && MetadataModel.VideoContent != null) 
			{
                VPController.Disable();
            }
        }
    }

    public void ManualEnd()
    {
		// Both branches end the session through OnEnd(true), which skips the link analytics. The
		// active-player branch also clears CloseRequest before doing so.
		if (VPController.IsActive())
		{
	        CloseRequest = false;
	        HasBeenFound = false;
			PlayBack = false;
	        OnEnd(true);
		}
		else
		{
			OnEnd(true);
		}
    }

    private void OnEnd(bool forceExit)
    {        
        // A 360 view is removed together with its gyro steering. The camera component is enabled
        // again so the normal AR view comes back.
        if (video360Object != null)
        {
            Destroy(video360Object);
            mCamera.GetComponent<Camera>().enabled = true;
			if (SystemInfo.supportsGyroscope) 
			{
				Input.gyro.enabled = false;
			}
        }
        
		// Video handlers are removed only while the player is active, before it is turned off.
		if (VPController.IsActive()) 
		{
			VPController.instance.errorReceived -= OnErrorHandler;
			VPController.instance.loopPointReached -= OnEndHandler;
		}
		
        VPController.Disable();

        if (mImageTarget != null)
        {
            mImageTarget.SetActive(true);
        }
        // The model is always hidden. It is destroyed only when Mode has no web bit: Mode 3 keeps
        // the hidden object, Mode 2 destroys it. This test has to run before Mode is reset below.
        if (m3DObject != null)
        {
            m3DObject.SetActive(false);
            if ((Mode & CONTENT_WEB) == 0)
            {
                Destroy(m3DObject);
                m3DObject = null;
            }
        }
        
        Mode = CONTENT_UNKNOWN;
		NewFullscreen = false;
        New3DFullscreen = false;
        New3DModelDownloaded = false;
		
        HasBeenFound = false;
        PlayBack = false;
        Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
		
		// Link analytics are posted only for targets without web content and only on a natural end
		// (forceExit false). Video action links are checked before instant-activation coupons, and
		// at most one of them is posted.
		if (MetadataModel != null && MetadataModel.WebContent == null) 
		{
			if (!forceExit && MetadataModel != null && MetadataModel.VideoContent != null && !string.IsNullOrEmpty (MetadataModel.VideoContent.VideoActionURL)) 
			{                
				CloudRecoEventHandler.Instance.StartCoroutine (AnalyticsProvider.PostEvent (new AnalyticsEvent (EVENTS.VideoLinkActivated, TargetID)));
			} 
			else if (!forceExit && Coupon != null && Coupon.InstantActivation && Coupon.CouponActionURL != null) 
			{
		        CloudRecoEventHandler.Instance.StartCoroutine (AnalyticsProvider.PostEvent (new AnalyticsEvent (EVENTS.CouponLinkActivated, Coupon.TargetId, Coupon.CouponGlobalId != null ? Coupon.CouponGlobalId : string.Empty)));
			}
		}
		
        // The playback stop event is always posted and sent to the JavaScript side, whichever path
        // ended the session.
        AnalyticsEvent playback_stop_event = new AnalyticsEvent (EVENTS.PlaybackStop, Instance.TargetID);
        StartCoroutine (AnalyticsProvider.PostEvent (playback_stop_event));
        
        AppManager.SendJSCallBack("_analytics_callback(\"" + Helper.escape_json(playback_stop_event.JSON) + "\");", true, true);		
    }

    public void TriggerAnimation(string name)
    {
        // A trigger fires only for 3D content whose model has finished loading and has an
        // animator. The name must be a key in BundleAnimations, and its mapped value is passed as
        // the Animator trigger name.
        if ((Mode & CONTENT_3D) > 0 && New3DModelDownloaded && mAnim != null && MetadataModel._3DContent.BundleAnimations.ContainsKey(name))
        {
            mAnim.SetTrigger(MetadataModel._3DContent.BundleAnimations[name].ToString());
        }
    }

    private IEnumerator DownloadAndCache (string url, int version, string bundleName, string animationController)
    {
        // Unloading with true also destroys objects loaded from the previous bundle, so the new
        // bundle replaces all of them.
        if (mBundle != null)
        {
            mBundle.Unload(true);
        }
        
        var bundleUrl = url;
        
        // A URL without a scheme is treated as a path inside the streaming assets folder.
        if (!url.Contains("://")) 
        {
            bundleUrl = Path.Combine(Application.streamingAssetsPath, bundleUrl); 
        }
        
        BelvevikDebug.Log (bundleUrl);

        // LoadFromCacheOrDownload reuses a cached bundle for the same URL and version and
        // downloads it otherwise. Raising BundleVersion forces a fresh download.
        using (WWW www = WWW.LoadFromCacheOrDownload (bundleUrl, version))
        {
            yield return www;
            // A failed download reports the original URL as missing content and then ends the
            // session through ManualEnd.
            if (www.error != null)
            {
		        AnalyticsEvent event_play_error = new AnalyticsEvent (EVENTS.ErrorMissingContent, TargetID, new string[] { url });
 		        AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (event_play_error.JSON) + "\");", true, true);
		        CloudRecoEventHandler.Instance.StartCoroutine (AnalyticsProvider.PostEvent (event_play_error));

                BelvevikDebug.Log ("WWW Download had an error: " + www.error);
                ManualEnd();
            }
            else
            {
                mBundle = www.assetBundle;
                if (mBundle != null)
                {
                    var _3DC = MetadataModel._3DContent;
                    // A bundle whose name contains "video360" is shown as a 360 view steered by
                    // the gyroscope in LateUpdate. Devices without a gyroscope get a callback to
                    // close the scene, and nothing is created.
                    if (mBundle.name.ToLower().Contains("video360"))
                    {
                        if (SystemInfo.supportsGyroscope)
                        {
                            Input.gyro.enabled = true;
                            if (video360Object != null)
                            {
                                Destroy(video360Object);
                            }
                            video360Object = Instantiate(mBundle.LoadAsset(bundleName)) as GameObject;
                            video360Object.name = "Video360Object";
                            video360Object.transform.localPosition = new Vector3(_3DC.BundleOriginX, _3DC.BundleOriginY, _3DC.BundleOriginZ);
                            video360Object.transform.localScale = new Vector3(_3DC.BundleScaleX, _3DC.BundleScaleY, _3DC.BundleScaleZ);
                            video360Object.transform.localRotation = Quaternion.Euler(_3DC.BundleAngleX, _3DC.BundleAngleY, _3DC.BundleAngleZ);
                            AnalyticsEvent obj_created = new AnalyticsEvent (EVENTS._3DLoaded, TargetID);
                            AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (obj_created.JSON) + "\");", true, true);
							New3DModelDownloaded = true;
                        }
                        else
                        {
                            AppManager.SendJSCallBack("no_gyro_close_scene();", false, true);
                        }
                    }
                    else
                    {
                        if (mModelObject != null)
                        {
                            Destroy(mModelObject);
                        }
						mModelObject = Instantiate(mBundle.LoadAsset(bundleName)) as GameObject;
						// The loaded model is wrapped in an empty parent. Placement and the Move,
						// Rotate and Scale calls act on this wrapper, while the model keeps its
						// own transform from the bundle.
						m3DObject = new GameObject();
						mModelObject.transform.parent = m3DObject.transform;
                        if (m3DObject != null)
                        {
                            // On the target, the wrapper uses the normal origin, scale and angles.
                            // If the target was lost during the download, it goes under the camera
                            // with the fullscreen values, and the trackables are cleared.
                            if (!New3DFullscreen)
                            {
                                m3DObject.transform.parent = transform;
                                m3DObject.transform.localPosition = new Vector3(_3DC.BundleOriginX, _3DC.BundleOriginY, _3DC.BundleOriginZ);
                                m3DObject.transform.localScale = new Vector3(_3DC.BundleScaleX, _3DC.BundleScaleY, _3DC.BundleScaleZ);
                                m3DObject.transform.localRotation = Quaternion.Euler(_3DC.BundleAngleX, _3DC.BundleAngleY, _3DC.BundleAngleZ);
                                m3DObject.SetActive(true);
                            }
                            else
                            {
                                m3DObject.SetActive(true);
                                m3DObject.transform.parent = mCamera.transform;
                                m3DObject.transform.localPosition = new Vector3(_3DC.BundleFullscreenOriginX, _3DC.BundleFullscreenOriginY, _3DC.BundleFullscreenOriginZ);
                                m3DObject.transform.localScale = new Vector3(_3DC.BundleScaleX * _3DC.BundleFullscreenScaleCoef, _3DC.BundleScaleY * _3DC.BundleFullscreenScaleCoef, _3DC.BundleScaleZ * _3DC.BundleFullscreenScaleCoef);
                                m3DObject.transform.localRotation = Quaternion.Euler(_3DC.BundleFullscreenAngleX, _3DC.BundleFullscreenAngleY, _3DC.BundleFullscreenAngleZ);
                                Helper.GetObjectTracker().TargetFinder.ClearTrackables(false);
                            }
							New3DModelDownloaded = true;
                            AnalyticsEvent obj_created = new AnalyticsEvent (EVENTS._3DLoaded, TargetID);
                            AppManager.SendJSCallBack ("_analytics_callback(\"" + Helper.escape_json (obj_created.JSON) + "\");", true, true);
                            // The animator setup runs only when an animator controller name is
                            // set. It reuses or adds an Animator and takes the first Avatar in the
                            // bundle if the model has none. The controller is instantiated from
                            // the bundle, and the trigger of the first BundleAnimations key in
                            // enumeration order is fired, if that value is not null.
                            if (!string.IsNullOrEmpty(_3DC.BundleAnimatorController))
                            {
                                mAnim = mModelObject.GetComponent<Animator>();
                                if (mAnim == null)
                                {
                                    mAnim = mModelObject.AddComponent<Animator>();
                                }
                                if (mAnim != null)
                                {
                                    if (mAnim.avatar == null)
                                    {
                                        mAnim.avatar = mBundle.LoadAllAssets<Avatar>().FirstOrDefault();
                                    }
                                    if (mAnim.avatar != null)
                                    {
                                        var runtimeAnimatorController = Instantiate(mBundle.LoadAsset(animationController)) as RuntimeAnimatorController;
                                        if (runtimeAnimatorController != null)
                                        {
                                            mAnim.runtimeAnimatorController = runtimeAnimatorController;
                                            if (mAnim.runtimeAnimatorController != null)
                                            {
                                                var enumerator = _3DC.BundleAnimations.Keys.GetEnumerator();
                                                if (enumerator.MoveNext() && _3DC.BundleAnimations[enumerator.Current] != null)
                                                {
                                                    mAnim.SetTrigger(_3DC.BundleAnimations[enumerator.Current].ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void Move3DObject (string side, float offset)
    {
        // On the target, the step is divided by BundleFullscreenScaleCoef: offset 0.2 with a
        // coefficient of 4 moves 0.05. A coefficient of 0 makes that step infinite, or NaN when
        // the offset is also 0.
        var factor = offset;
        if (MetadataModel != null && MetadataModel._3DContent != null)
        {
            factor = offset / MetadataModel._3DContent.BundleFullscreenScaleCoef;
        }
        var vec3 = Vector3.zero;
        // In fullscreen the raw offset is used, with up and down on Y and "forward" along negative
        // Z. On the target, up and down use Z and forward and back use Y. An unknown side gives a
        // zero vector, so nothing moves.
        if (New3DFullscreen)
        {
            if (side == "up")
            {
                vec3 = new Vector3(0, offset, 0);
            }
            else if (side == "down")
            {
                vec3 = new Vector3(0, -offset, 0);
            }
            else if (side == "left")
            {
                vec3 = new Vector3(-offset, 0, 0);
            }
            else if (side == "right")
            {
                vec3 = new Vector3(offset, 0, 0);
            }
            else if (side == "forward")
            {
                vec3 = new Vector3(0, 0, -offset);
            }
            else if (side == "back")
            {
                vec3 = new Vector3(0, 0, offset);
            }
        }
        else
        {
            if (side == "up")
            {
                vec3 = new Vector3(0, 0, factor);
            }
            else if (side == "down")
            {
                vec3 = new Vector3(0, 0, -factor);
            }
            else if (side == "left")
            {
                vec3 = new Vector3(-factor, 0, 0);
            }
            else if (side == "right")
            {
                vec3 = new Vector3(factor, 0, 0);
            }
            else if (side == "forward")
            {
                vec3 = new Vector3(0, factor, 0);
            }
            else if (side == "back")
            {
                vec3 = new Vector3(0, -factor, 0);
            }
        }
        if (m3DObject != null)
        {
            // Translate moves the wrapper in its own local space.
            m3DObject.transform.Translate(vec3);
        }
    }

    public void Rotate3DObject (string side, float offset)
    {
        // Uses the same side-to-axis mapping and scaling as Move3DObject. Here the vector holds
        // Euler angles in degrees, applied in the wrapper's local space.
        var factor = offset;
        if (MetadataModel != null && MetadataModel._3DContent != null)
        {
            factor = offset / MetadataModel._3DContent.BundleFullscreenScaleCoef;
        }
        var vec3 = Vector3.zero;
        if (New3DFullscreen)
        {
            if (side == "up")
            {
                vec3 = new Vector3(0, offset, 0);
            }
            else if (side == "down")
            {
                vec3 = new Vector3(0, -offset, 0);
            }
            else if (side == "left")
            {
                vec3 = new Vector3(-offset, 0, 0);
            }
            else if (side == "right")
            {
                vec3 = new Vector3(offset, 0, 0);
            }
            else if (side == "forward")
            {
                vec3 = new Vector3(0, 0, -offset);
            }
            else if (side == "back")
            {
                vec3 = new Vector3(0, 0, offset);
            }
        }
        else
        {
            if (side == "up")
            {
                vec3 = new Vector3(0, 0, factor);
            }
            else if (side == "down")
            {
                vec3 = new Vector3(0, 0, -factor);
            }
            else if (side == "left")
            {
                vec3 = new Vector3(-factor, 0, 0);
            }
            else if (side == "right")
            {
                vec3 = new Vector3(factor, 0, 0);
            }
            else if (side == "forward")
            {
                vec3 = new Vector3(0, factor, 0);
            }
            else if (side == "back")
            {
                vec3 = new Vector3(0, -factor, 0);
            }
        }
        if (m3DObject != null)
        {
            m3DObject.transform.Rotate(vec3);
        }
    }

    /// <summary>
    /// Adds the step to each axis of localScale instead of multiplying. For example, scale (1,1,1)
    /// with "plus", offset 0.5 and a coefficient of 2 on the target gives 1.25. Repeated "minus"
    /// can reach zero or negative scale. Any side other than "plus" or "minus" leaves the scale
    /// unchanged.
    /// </summary>
    public void Scale3DObject (string side, float offset)
    {
        var factor = offset;
        if (MetadataModel != null && MetadataModel._3DContent != null)
        {
            factor = offset / MetadataModel._3DContent.BundleFullscreenScaleCoef;
        }
        var vec3 = Vector3.zero;
        if (New3DFullscreen)
        {
            if (side == "plus")
            {
                vec3 = new Vector3(offset, offset, offset);
            }
            else if (side == "minus")
            {
                vec3 = new Vector3(-offset, -offset, -offset);
            }
        }
        else
        {
            if (side == "plus")
            {
                vec3 = new Vector3(factor, factor, factor);
            }
            else if (side == "minus")
            {
                vec3 = new Vector3(-factor, -factor, -factor);
            }
        }
        if (m3DObject != null)
        {
            m3DObject.transform.localScale += vec3;
        }
    }
}
