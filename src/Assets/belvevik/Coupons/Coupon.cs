/*
 * Represents a coupon built from JSON wrapped under a Coupon key, from that JSON plus a target id,
 * or from explicit values. The constructors that receive data store the fields and then cache the
 * serialized form in json through ToJSON, which writes the same Coupon wrapper that the parsing
 * constructor reads. Property setters change only their own field, so JSON keeps the earlier text
 * until it is assigned directly.
 */
using System.Collections.Generic;
using MiniJSON;

namespace belvevik
{
	public class Coupon
	{
		private static string COUPON = "Coupon";
		private static string COUPON_GLOBAL_ID = "CouponGlobalId";
		private static string TARGET_ID = "TargetId";
		private static string COUPON_NAME = "CouponName";
		private static string COUPON_IMAGE_URL = "CouponImageURL";
		private static string COUPON_ACTION_URL = "CouponActionURL";
		private static string INSTANT_ACTIVATION = "InstantActivation";
		
		
		private string	couponGlobalId;
		private string	couponName;
		private string	couponImageURL;
		private string	couponActionURL;
		private string 	targetId;
		private string json;
		private bool instantActivation = false;

		public Coupon () {

		}

		public Coupon (string json) {
			Dictionary<string,object> root;
			
			root = Json.Deserialize(json) as Dictionary<string,object>;
			// Without a Coupon key every field stays null, instantActivation stays false, and json
			// is never built.
			if (root.ContainsKey(COUPON))
			{
				Dictionary<string,object> couponRoot = root[COUPON] as Dictionary<string,object>;
				
				couponGlobalId = GetStringValue(couponRoot, COUPON_GLOBAL_ID);
				targetId = GetStringValue(couponRoot, TARGET_ID);
				couponName = GetStringValue(couponRoot, COUPON_NAME);
				couponImageURL = GetStringValue(couponRoot, COUPON_IMAGE_URL);
				couponActionURL = GetStringValue(couponRoot, COUPON_ACTION_URL);
				instantActivation = GetBooleanValue (couponRoot, INSTANT_ACTIVATION);
				this.json = this.ToJSON ();
			}
		}

		/// <summary>
		/// The chained constructor runs first. The target id argument then overrides any TargetId
		/// from the JSON, and json is rebuilt so the cached text carries the new id.
		/// </summary>
		public Coupon (string json, string targetId) : this (json) {
			this.targetId = targetId;
			this.json = this.ToJSON ();
		}

		public Coupon (string couponName, string couponGlobalId, string targetId, string couponImageURL, string couponActionURL) {
			this.couponName = couponName;
			this.couponGlobalId = couponGlobalId;
			this.targetId = targetId;
			this.couponImageURL = couponImageURL;
			this.couponActionURL = couponActionURL;
			this.json = this.ToJSON ();
		}
		
		public  string CouponGlobalId { 
			get {
				return couponGlobalId;
			}
			set {
				this.couponGlobalId = value;
			}
		}
		
		public string CouponName {
			get {
				return couponName;
			}
			set {
				this.couponName = value;
			}
		}
		
		public string CouponImageURL {
			get {
				return couponImageURL;
			}
			set {
				this.couponImageURL = value;
			}
		}
		
		public string CouponActionURL {
			get {
				return couponActionURL;
			}
			set {
				this.couponActionURL = value;
			}
		}
		
		public string TargetId {
			get {
				return this.targetId;
			}
			set {
				targetId = value;
			}
		}
		
		public bool InstantActivation {
			get {
				return this.instantActivation;
			}
			set {
				this.instantActivation = value;
			}
		}

		public string JSON {
			get {
				return this.json;
			}
			set {
				this.json = value;
			}
		}

		private string ToJSON () {
			Dictionary<string, object> data = new Dictionary<string, object>();
			// Only the global id is left out when null; the other values are added even when null.
			// Add never meets a duplicate, because each key appears once.
			if (this.couponGlobalId != null) {
				data.Add(COUPON_GLOBAL_ID, this.couponGlobalId);
			}
			data.Add (TARGET_ID, this.targetId);
			data.Add (COUPON_NAME, this.couponName);
			data.Add (COUPON_IMAGE_URL, this.couponImageURL);
			data.Add (COUPON_ACTION_URL, this.couponActionURL);
			data.Add (INSTANT_ACTIVATION, this.instantActivation);

			string innerDataJSON = Json.Serialize(data);
			// The wrapper is built by string concatenation, giving {"Coupon" : {...}}, the shape
			// the parsing constructor expects.
			string result = "{\"" + Coupon.COUPON + "\" : " + innerDataJSON +"}";
			return result;
		}

		private string GetStringValue (Dictionary<string, object> root, string key) {
			object aux = null;
			string result = null;

			// TryGetValue leaves aux null for a missing key, so a missing key and a null value
			// both give null. Any other value becomes text through ToString.
			root.TryGetValue(key, out aux);
			if (aux != null) {
				result = aux.ToString ();
			}

			return result;
		}

		private bool GetBooleanValue (Dictionary<string, object> root, string key) {
			object aux = null;
			bool result = false;
			
			root.TryGetValue(key, out aux);
			if (aux != null) {
				// The stored value must already be a boxed bool. A string such as "true" makes
				// this cast throw InvalidCastException.
				result = (bool)aux;
			}
			
			return result;
		}

		/// <summary>
		/// Counts as valid only when both a target id and an image address are present.
		/// </summary>
		public bool ValidateCouponByTargetId () {
			return (this.targetId != null && this.couponImageURL != null);
		}

		public bool ValidateCouponByCouponId () {
			return (this.couponGlobalId != null && this.couponImageURL != null);
		}

		public override string ToString ()
		{
			return string.Format ("[Coupon: couponGlobalId={0}, couponName={1}, couponImageURL={2}, couponActionURL={3}, targetId={4},JSON={5}, instantActivation={6}]", couponGlobalId, couponName, couponImageURL, couponActionURL, targetId,json, instantActivation);
		}
		
	}
}
