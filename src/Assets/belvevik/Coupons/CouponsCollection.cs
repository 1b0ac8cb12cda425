/*
 * Keeps the user's coupons in memory and moves them to and from Persistent under one key. Load
 * replaces the list with what is stored and drops entries it cannot read. Add changes only memory,
 * while Remove saves at once, so a caller that adds must call Save for the coupon to be kept.
 * isExist and Remove both match coupons through IdOf.
 */
using System.Collections.Generic;
using MiniJSON;

namespace belvevik
{
	// The coupon wallet, kept through Persistent as a JSON list of each coupon's JSON.
	public class CouponsCollection
	{
		private const string COUPONS_KEY = "Coupons";

		private List<Coupon> m_coupons = new List<Coupon> ();

		public void InitCollection () {
			m_coupons = new List<Coupon> ();
		}

		public void Load () {
			m_coupons = new List<Coupon> ();
			string stored = Persistent.GetStringValue (COUPONS_KEY);
			if (string.IsNullOrEmpty (stored)) {
				return;
			}
			List<object> list = null;
			try {
				list = Json.Deserialize (stored) as List<object>;
			} catch (System.Exception e) {
				BelvevikDebug.Log ("Coupons loading error: " + e.Message);
			}
			// A stored value that fails to parse or is not a JSON list leaves the wallet empty
			// instead of throwing.
			if (list == null) {
				return;
			}
			foreach (object item in list) {
				string json = item as string;
				// Entries that are not non-empty strings, and coupons whose JSON comes back null,
				// are skipped one at a time, so one bad entry loses only itself.
				if (string.IsNullOrEmpty (json)) {
					continue;
				}
				try {
					Coupon coupon = new Coupon (json);
					if (coupon.JSON != null) {
						m_coupons.Add (coupon);
					}
				} catch (System.Exception e) {
					BelvevikDebug.Log ("Coupon loading error: " + e.Message);
				}
			}
		}

		public void Save () {
			List<object> list = new List<object> ();
			foreach (Coupon coupon in m_coupons) {
				list.Add (coupon.JSON);
			}
			Persistent.SetStringValue (COUPONS_KEY, Json.Serialize (list));
		}

		public bool isExist (string id) {
			return m_coupons.Exists (coupon => IdOf (coupon) == id);
		}

		public void Add (Coupon coupon) {
			if (coupon != null) {
				m_coupons.Add (coupon);
			}
		}

		public void Remove (string couponGlobalId) {
			// Removes every coupon with that id, duplicates included.
			m_coupons.RemoveAll (coupon => IdOf (coupon) == couponGlobalId);
			Save ();
		}

		public List<Coupon> getList () {
			// A copy, so a caller that changes the list does not change the wallet.
			return new List<Coupon> (m_coupons);
		}

		// a coupon is known by its CouponGlobalId or, without one, by its TargetId
		private static string IdOf (Coupon coupon) {
			return coupon.CouponGlobalId != null ? coupon.CouponGlobalId : coupon.TargetId;
		}
	}
}
