/*
 * Turns a JSON metadata document into at most one video, one 3D and one web content object, plus
 * an optional coupon and an extended-tracking flag. FromJson fills the fields that the properties
 * expose, and ToString reports them with "None" for any that are unset. These fields persist
 * across calls, so a failed parse leaves earlier values in place.
 */
using System.Collections.Generic;
using MiniJSON;

namespace belvevik
{	
	public class MetadataModel
	{
		public static string 	METADATA_SCENE = "Scene";
		public static string 	METADATA_CONTENT = "Content";
		public static string 	METADATA_COUPON = "Coupon";
		public static string 	METADATA_EXTENDED_TRACKING = "ExtendedTracking";

		private VideoContent	videoContent;
		private _3DContent		_3Dcontent;
		private WEBContent		webContent;
		
		private Coupon				coupon;
		
		bool					extendedTracking;
		
		public MetadataModel ()
		{
		}
		
		public VideoContent VideoContent {
		            get {
		                return this.videoContent;
		            }
		}
		
		public _3DContent _3DContent {
		            get {
		                return this._3Dcontent;
		            }
		            set {
					_3Dcontent = value;
				}
		}

		public WEBContent	WebContent {
			get {
				return this.webContent;
			}
			set {
				webContent = value;
			}
		}

		public Coupon Coupon {
			get {
				return this.coupon;
			}
		}
		
		public bool	ExtendedTracking {
			get {
				return this.extendedTracking;
			}
			set {
				extendedTracking = value;
			}
		}
		
		/// <summary>
		/// Returns false without changing any field when the text isn't a JSON object, or when it
		/// lacks a "Scene" object holding a "Content" list.
		/// </summary>
		public bool FromJson (string json, string targetID) {
			Dictionary<string, object> JSONRoot= Json.Deserialize(json) as Dictionary<string,object>;
			
			if (JSONRoot == null)
			{
				return false;
			}
			
			Dictionary<string,object> scene = JSONRoot.ContainsKey(METADATA_SCENE) ? JSONRoot[METADATA_SCENE] as Dictionary<string,object> : null;
			
			if (scene == null)
			{
				return false;
			}
			
			List<object> content = scene.ContainsKey(METADATA_CONTENT) ? scene[METADATA_CONTENT] as List<object> : null;
			if (content == null)
			{
				return false;
			}
			
			foreach (object o in content)
			{
				if (o != null)
				{
					Dictionary<string,object> aux = o as Dictionary<string,object>;  
					
					// Types that match no case are skipped. A later entry of the same type
					// replaces an earlier one, so two video entries keep only the second.
					switch (Content.ParseContentType(aux))
					{
					case ContentType.VIDEO:
						videoContent = new VideoContent();
						videoContent.Parse(aux);
						break;
					case ContentType._3D:
						_3Dcontent = new _3DContent();
						_3Dcontent.Parse(aux);
						break;
					case ContentType.WEB:
						webContent = new WEBContent ();
						webContent.Parse(aux);
						break;
					}
				}
			}
			if (JSONRoot.ContainsKey(METADATA_COUPON)) {
				// The coupon is built from the whole JSON text again, not from the parsed root.
				coupon = new Coupon (json, targetID);
			}
			else {
				coupon = null;
			}

			// When the key is absent or null, the previous flag stays. bool.Parse accepts "true"
			// or "false" in any case and throws on any other text.
			if (scene.ContainsKey(METADATA_EXTENDED_TRACKING))
			{
				object aux = scene[METADATA_EXTENDED_TRACKING];
				if (aux != null)
				{
					extendedTracking = bool.Parse(aux.ToString());
				}
			}
			
			return true;
		}

		public override string ToString ()
		{
			return string.Format ("[MetadataModel: VideoContent={0}, _3DContent={1}, WEBContent={2}, coupon={3}]", videoContent != null ? videoContent.ToString() : "None", _3Dcontent != null ? _3Dcontent.ToString() : "None", webContent != null ? webContent.ToString() : "None", coupon != null ? coupon.ToString() : "None");
		}


	}
}
