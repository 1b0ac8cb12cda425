/*
 * Converts between ContentType values and their text names. Parse upper-cases its input and falls
 * back to UNKNOWN, so the text that ToString gives for each of its four cases parses back to the
 * same value.
 */
using System;

namespace belvevik
{
	public class ContentTypeHelper
	{
		private ContentTypeHelper ()
		{
		}
		
		public static ContentType Parse (string s) {
			ContentType result = ContentType.UNKNOWN;
			
			// For example, "Web" and "web" both become WEB, while "unknown" matches no case and so
			// stays UNKNOWN.
			switch (s.ToUpper())
			{
			case "VIDEO":
				result = belvevik.ContentType.VIDEO;
				break;
			case "3D":
				result = belvevik.ContentType._3D;
				break;
			case "WEB":
				result = belvevik.ContentType.WEB;
				break;
			}
			
			return result;
		}
		
		public static string ToString (ContentType ct) {
			string result = string.Empty;
	
			switch(ct) {
			case ContentType.UNKNOWN:
				result = "unknown";
				break;
				
			case ContentType.VIDEO:
				result ="video";
				break;
			
			case ContentType._3D:
				result ="3D";
				break;
			case ContentType.WEB:
				result ="WEB";
				break;
			}
			
			return result;
		}
	}
}
