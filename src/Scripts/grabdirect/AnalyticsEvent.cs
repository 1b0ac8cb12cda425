/*
 * Builds one analytics event as JSON text when the object is constructed, ready to be posted. Each
 * constructor collects the same base fields into a dictionary: the event name, the current
 * latitude and longitude from LocationProvider, and the stored installation id. Event-specific
 * details go into a second dictionary, which is serialized separately and stored as the "JsonData"
 * string, so that value is JSON text nested inside the outer JSON. The finished text is kept in a
 * private field and is only read back through JSON.
 */
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace belvevik {
	public class AnalyticsEvent {

		/// <summary>
		/// Serialized event, set once by whichever constructor ran and not changed afterwards.
		/// </summary>
		private string json;

		public AnalyticsEvent (EVENTS eventType, string targetID)
		{

			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add ("Name", EventToString (eventType));
			eventData.Add ("Latitude", LocationProvider.GetLocation().latitude);
			eventData.Add ("Longitude", LocationProvider.GetLocation().longitude);
			eventData.Add ("InstallationId", Persistent.GetStringValue (Persistent.INSTALLATION_ID));
			Dictionary<string, object> jsonData = new Dictionary<string, object>();
			jsonData.Add ("TargetId", targetID);
			string stringJsonData = Json.Serialize(jsonData);
			eventData.Add ("JsonData", stringJsonData);

			json = Json.Serialize(eventData);

		}

		/// <summary>
		/// Only url[0] is recorded, so url must hold at least one element or the indexing throws.
		/// </summary>
		public AnalyticsEvent (EVENTS eventType, string targetID, 
			string [] url)
		{
			
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add ("Name", EventToString (eventType));
			eventData.Add ("Latitude", LocationProvider.GetLocation().latitude);
			eventData.Add ("Longitude", LocationProvider.GetLocation().longitude);
			eventData.Add ("InstallationId", Persistent.GetStringValue (Persistent.INSTALLATION_ID));
			Dictionary<string, object> jsonData = new Dictionary<string, object>();
			jsonData.Add ("TargetId", targetID);
			jsonData.Add ("Url", url[0]);
			string stringJsonData = Json.Serialize(jsonData);
			eventData.Add ("JsonData", stringJsonData);

			json = Json.Serialize(eventData);
	
		}

		public AnalyticsEvent (EVENTS eventType, string targetID, string couponGlobalId)
		{
			
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add ("Name", EventToString (eventType));
			eventData.Add ("Latitude", LocationProvider.GetLocation().latitude);
			eventData.Add ("Longitude", LocationProvider.GetLocation().longitude);
			eventData.Add ("InstallationId", Persistent.GetStringValue (Persistent.INSTALLATION_ID));
			Dictionary<string, object> jsonData = new Dictionary<string, object>();
			jsonData.Add ("TargetId", targetID);
			jsonData.Add ("CouponGlobalId", couponGlobalId);
			string stringJsonData = Json.Serialize(jsonData);
			eventData.Add ("JsonData", stringJsonData);

			json = Json.Serialize(eventData);
	
		}

		// Raw event
		public AnalyticsEvent (string name, string jsonData)
		{
			
			// Unlike the typed constructors, this one uses the name verbatim and stores jsonData
			// as given, without serializing it again. A null or empty jsonData leaves the
			// "JsonData" key out entirely.
			Dictionary<string, object> eventData = new Dictionary<string, object>();
			eventData.Add ("Name", name);
			eventData.Add ("Latitude", LocationProvider.GetLocation().latitude);
			eventData.Add ("Longitude", LocationProvider.GetLocation().longitude);
			eventData.Add ("InstallationId", Persistent.GetStringValue (Persistent.INSTALLATION_ID));
			if (!string.IsNullOrEmpty (jsonData)) {
				eventData.Add ("JsonData", jsonData);	
			}

			json = Json.Serialize(eventData);
		}

		/// <summary>
		/// Maps each EVENTS value to its wire name. _3DLoaded becomes "3DLoaded" because a C#
		/// identifier cannot start with a digit, and any value not listed yields "Unknown".
		/// </summary>
		static string EventToString(EVENTS e) {
			switch (e) {
			case EVENTS.PlaybackStart:
				return "PlaybackStart";
			case EVENTS.PlaybackStop:
				return "PlaybackStop";
			case EVENTS.CouponDownloaded:
				return "CouponDownloaded";
			case EVENTS.CouponLinkActivated:
				return "CouponLinkActivated";
			case EVENTS.VideoLinkActivated:
				return "VideoLinkActivated";
			case EVENTS._3DLoaded:
				return "3DLoaded";
			case EVENTS.VideoReady:
				return "VideoReady";
			case EVENTS.TargetReco:
				return "TargetReco";
			case EVENTS.FullScreen:
				return "FullScreen";
			case EVENTS.ErrorMissingContent:
				return "ErrorMissingContent";
			}

			return "Unknown"; 
		}

		public string JSON {
			get {
				return json;
			}
		}
	}
}
