/*
 * Holds the layout settings that every content kind shares (type, active flag, draw order, width
 * and height) and fills them from a string-keyed dictionary. Parse reads only top-level keys.
 * Subclasses override it, call it first, then read their own fields from the nested dictionary
 * stored under CONTENT_PARAMS. A key missing from the input leaves its field as it was, except the
 * type, which every call resets.
 */
using System.Collections.Generic;

namespace belvevik
{
	public abstract class Content
	{
		public static string 		CONTENT_TYPE = "type";
		public static string 		CONTENT_ACTIVE = "active";
		public static string 		CONTENT_ZORDER = "zorder";
		public static string 		CONTENT_WIDTH = "width";
		public static string 		CONTENT_HEIGHT = "height";
		public static string 		CONTENT_PARAMS = "params";
		
		private ContentType				contentType = belvevik.ContentType.UNKNOWN;
		private int						zorder;
		private int						width;
		private int						height;
		/// <summary>
		/// Starts as true, so content counts as active unless the input sets the flag.
		/// </summary>
		private bool					active = true;
		
		public Content () {
			
		}
		
		public ContentType	ContentType {
			get {
				return contentType;
			}
			set {
				contentType = value;
			}
		}

		public int	Zorder {
			get {
				return zorder;
			}
			set {
				zorder = value;
			}
		}
		
		public int	Width {
			get {
				return width;
			}
			set {
				width = value;
			}
		}
		
		public int	Height {
			get {
				return height;
			}
			set {
				height = value;
			}
		}
		
		public bool	Active {
			get {
				return active;
			}
			set {
				active = value;
			}
		}
		
		public static ContentType ParseContentType(Dictionary<string,object> root) {
			// A missing type key gives UNKNOWN instead of throwing. Any other value goes through
			// the helper's case-insensitive match.
			return 	root.ContainsKey(CONTENT_TYPE) ? ContentTypeHelper.Parse(root[CONTENT_TYPE].ToString()) : belvevik.ContentType.UNKNOWN;
		}

		public virtual void Parse (Dictionary<string,object> root) {
			ContentType = ParseContentType(root);
			
			if (root.ContainsKey(CONTENT_ACTIVE))
			{
				// bool.Parse accepts "true" or "false" in any letter case. Anything else throws
				// FormatException, and the keys after it are then never read.
				active = bool.Parse(root[CONTENT_ACTIVE].ToString());
			}
			
			if (root.ContainsKey(CONTENT_ZORDER))
			{
				zorder = int.Parse(root[CONTENT_ZORDER].ToString());
			}
			
			if (root.ContainsKey(CONTENT_WIDTH))
			{
				width = int.Parse(root[CONTENT_WIDTH].ToString());
			}
			
			if (root.ContainsKey(CONTENT_HEIGHT))
			{
				height = int.Parse(root[CONTENT_HEIGHT].ToString());
			}
		}
		
		public override string ToString ()
		{
			return string.Format ("[Content: contentType={0}, zorder={1}, width={2}, height={3}, active={4}]", ContentTypeHelper.ToString(contentType), zorder, width, height, active);
		}
	}
}
