/*
 * Posts analytics events over HTTP from a Unity coroutine, using a shared static flag so that one
 * request at a time is in flight.
 */
using System.Collections;
using UnityEngine;
using System.Net;
using System.Collections.Generic;

namespace belvevik {
	public static class AnalyticsProvider {

		public static bool sendingInProgress = false;

		public static IEnumerator PostEvent(AnalyticsEvent e) {
			
			// While another post is running, waits 2 seconds and checks again, for at most 100
			// tries (about 200 seconds), then gives up without sending.
			for (int i = 0; i < 100; i++) {
				if (!sendingInProgress) {
					sendingInProgress = true;
					Dictionary<string, string> headers = new Dictionary<string, string>();
					headers.Add("Authorization", Constants.ANALYTICS_CREDENTIAL_KEY);
					headers.Add("Content-Type", "application/json");
					headers.Add("X-Requested-With", "XMLHttpRequest");
					byte[] json = System.Text.Encoding.UTF8.GetBytes (e.JSON);
					WWW request = new WWW (
						Constants.ANALYTICS_POST_EVENT_URL, 
						json,
						headers
					);
					yield return request;
					// A failed request is logged with the event body but not resent.
					if (!string.IsNullOrEmpty (request.error)) { 
						BelvevikDebug.LogLine ("EventError: " + request.error + " | " + e.JSON);	
					}
					sendingInProgress = false;
					break;			
				} else {
					yield return new WaitForSeconds (2.0f);
				}
			} 
			sendingInProgress = false;
		}
	
	}
}
