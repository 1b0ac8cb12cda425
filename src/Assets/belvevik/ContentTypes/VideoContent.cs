/*
 * Adds video settings to the shared content fields: a video address, an alpha flag, a key colour
 * and an action address. All of them are read from the nested params dictionary after
 * Content.Parse has filled the base fields. Parse returns early, with only the base fields set,
 * when params is missing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace belvevik
{
	public class VideoContent : Content
	{
		public static string 		VIDEO_VIDEO_URL = "VideoURL";
		public static string 		VIDEO_USE_ALPHA = "useAlpha";
		public static string 		VIDEO_ALPHA_COLOR_R = "alphaColorR";
		public static string 		VIDEO_ALPHA_COLOR_G = "alphaColorG";
		public static string 		VIDEO_ALPHA_COLOR_B = "alphaColorB";
		public static string 		VIDEO_VIDEO_ACTION_URL = "VideoActionURL";
		
		
		private string				videoUrl = string.Empty;
		private bool				useAlpha;
		/// <summary>
		/// Black with full alpha until a Parse call that reaches the colour step rebuilds it.
		/// </summary>
		private Color				alphaColor = Color.black;

		private string 				videoActionUrl = string.Empty;

		
		
		public VideoContent () {
			
		}
		
		public string VideoUrl {
			get {
				return videoUrl;
			}
			set {
				videoUrl = value;
			}
		}
		
		public bool UseAlpha {
			get {
				return useAlpha;
			}
			set {
				useAlpha = value;
			}
		}
		
		public Color AlphaColor {
			get {
				return alphaColor;
			}
			set {
				alphaColor = value;
			}
		}

		public string	VideoActionURL {
			get {
				return videoActionUrl;
			}
			set {
				videoActionUrl = value;
			}
		}
		
		public override void Parse (Dictionary<string,object>  root) {
			Dictionary<string,object> content_params = new Dictionary<string, object>();
			// The base fields are set before the early return below, so input without params still
			// yields type, size and order.
			base.Parse (root);
			
			if (root.ContainsKey(CONTENT_PARAMS))
			{
				content_params = root[CONTENT_PARAMS] as Dictionary<string,object>;
			}
			else
			{
				return;
			}
			
			if (content_params.ContainsKey(VIDEO_VIDEO_URL))
			{
				videoUrl = content_params[VIDEO_VIDEO_URL].ToString();
			}
			
			if (content_params.ContainsKey(VIDEO_USE_ALPHA))
			{
				useAlpha = bool.Parse(content_params[VIDEO_USE_ALPHA].ToString());
			}
			
			// Each colour component that params lacks counts as 0, and the colour is rebuilt on
			// every Parse that gets this far. With only alphaColorG = 0.5 the result is (0, 0.5,
			// 0, 1), replacing any colour set earlier; alpha is always 1.
			float r = 0;
			float g = 0;
			float b = 0;
			if (content_params.ContainsKey(VIDEO_ALPHA_COLOR_R))
			{
				r = float.Parse(content_params[VIDEO_ALPHA_COLOR_R].ToString());
			}
			
			if (content_params.ContainsKey(VIDEO_ALPHA_COLOR_G))
			{
				g = float.Parse(content_params[VIDEO_ALPHA_COLOR_G].ToString());
			}

			if (content_params.ContainsKey(VIDEO_ALPHA_COLOR_B))
			{
				b = float.Parse(content_params[VIDEO_ALPHA_COLOR_B].ToString());
			}

			alphaColor = new Color(r,g,b,1);

			if (content_params.ContainsKey(VIDEO_VIDEO_ACTION_URL))
			{
				videoActionUrl = content_params[VIDEO_VIDEO_ACTION_URL].ToString();
			}
		}
		
		public override string ToString ()
		{
			return base.ToString ()+string.Format ("[VideoContent: videoUrl={0}, useAlpha={1}, alphaColor={2}, videoActionUrl={3}]", videoUrl, useAlpha, alphaColor, videoActionUrl);
		}
	}
}
