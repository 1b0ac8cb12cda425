/*
 * Adds a page address and a toolbar flag to the shared content fields, read from the nested params
 * dictionary after Content.Parse has filled the base fields. Without params only the base fields
 * change.
 */
using System.Collections.Generic;

namespace belvevik
{
	public class WEBContent : Content
	{
		public static string WEB_URL= "URL";
		public static string WEB_SHOW_TOOLBAR = "ShowToolBar";

		private string	url = string.Empty;
		/// <summary>
		/// False unless params supplies ShowToolBar, whose value must pass bool.Parse.
		/// </summary>
		private bool	showToolbar;

		public WEBContent ()
		{
		}
		
		public string URL {
			get {
				return url;
			}
			set {
				url = value;
			}
		}
		
		public bool ShowToolBar {
			get {
				return showToolbar;
			}
			set {
				showToolbar = value;
			}
		}
		
		public override void Parse (Dictionary<string,object>  root) {
			Dictionary<string,object> content_params = new Dictionary<string, object>();
			base.Parse (root);
			
			if (root.ContainsKey(CONTENT_PARAMS))
			{
				content_params = root[CONTENT_PARAMS] as Dictionary<string,object>;
			}
			else
			{
				return;
			}
			
			if (content_params.ContainsKey(WEB_URL))
			{
				url = content_params[WEB_URL].ToString();
			}
			
			if (content_params.ContainsKey(WEB_SHOW_TOOLBAR))
			{
				showToolbar = bool.Parse(content_params[WEB_SHOW_TOOLBAR].ToString());
			}

		}
		
		public override string ToString ()
		{
			return base.ToString()+ string.Format ("[WEBContent: URL={0}, ShowToolBar={1}]", url, showToolbar);
		}
		
		
	}
}
