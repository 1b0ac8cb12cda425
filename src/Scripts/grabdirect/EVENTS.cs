/*
 * Kinds of app event: playback, coupons, links, loading, recognition, fullscreen and missing
 * content.
 */
namespace belvevik {
	public enum EVENTS {
		PlaybackStart,
		PlaybackStop,
		CouponDownloaded,
		CouponLinkActivated,
		VideoLinkActivated,
		_3DLoaded,
		VideoReady,
		TargetReco,
		FullScreen,
		ErrorMissingContent
	}
}
