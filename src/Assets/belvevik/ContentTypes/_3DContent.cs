/*
 * Describes 3D content loaded from bundles: one bundle address per platform, a model list with a
 * default index, an animator controller name with animation entries, and two sets of placement
 * values, one normal and one fullscreen. Parse fills the shared fields through Content.Parse, then
 * reads each bundle setting from the nested params dictionary. A field whose key is missing keeps
 * its value, except the default model index. The model list and animation map hold the untyped
 * objects found in params, so callers cast their entries themselves.
 */
using System.Collections.Generic;

namespace belvevik
{
	public class _3DContent : Content
	{
		/// <summary>
		/// These are keys inside the params dictionary, not the top-level one, and each one matches
		/// one field parsed below.
		/// </summary>
		public static string 	_3D_BUNDLE_URL_IOS = "bundleUrlIOS";
		public static string 	_3D_BUNDLE_URL_ANDROID = "bundleUrlAndroid";

		public static string 	_3D_BUNDLE_DEFAULT_MODEL_TO_LOAD = "bundleDefaultModelToLoad";
		public static string 	_3D_BUNDLE_MODELS = "bundleModels";
		public static string 	_3D_BUNDLE_ANIMATOR_CONTROLLER = "bundleAnimatorController";
		public static string 	_3D_BUNDLE_ANIMATIONS = "bundleAnimations";
		
		/// <summary>
		/// Normal placement keys: origin, per-axis scale and per-axis angle, each stored as a
		/// float.
		/// </summary>
		public static string 	_3D_BUNDLE_ORIGIN_X = "bundleOriginX";
		public static string 	_3D_BUNDLE_ORIGIN_Y = "bundleOriginY";
		public static string 	_3D_BUNDLE_ORIGIN_Z = "bundleOriginZ";
		public static string 	_3D_BUNDLE_SCALE_X = "bundleScaleX";
		public static string 	_3D_BUNDLE_SCALE_Y = "bundleScaleY";
		public static string 	_3D_BUNDLE_SCALE_Z = "bundleScaleZ";
		public static string 	_3D_BUNDLE_ANGLE_X = "bundleAngleX";
		public static string 	_3D_BUNDLE_ANGLE_Y = "bundleAngleY";
		public static string 	_3D_BUNDLE_ANGLE_Z = "bundleAngleZ";
		
		/// <summary>
		/// Fullscreen placement uses one scale coefficient instead of three per-axis scales, plus
		/// its own origin and angles.
		/// </summary>
		public static string 	_3D_BUNDLE_FULLSCREEN_SCALE_COEF = "bundleFullscreenScaleCoef";
		public static string 	_3D_BUNDLE_FULLSCREEN_ORIGIN_X = "bundleFullscreenOriginX";
		public static string 	_3D_BUNDLE_FULLSCREEN_ORIGIN_Y = "bundleFullscreenOriginY";
		public static string 	_3D_BUNDLE_FULLSCREEN_ORIGIN_Z = "bundleFullscreenOriginZ";
		public static string 	_3D_BUNDLE_FULLSCREEN_ANGLE_X = "bundleFullscreenAngleX";
		public static string 	_3D_BUNDLE_FULLSCREEN_ANGLE_Y = "bundleFullscreenAngleY";
		public static string 	_3D_BUNDLE_FULLSCREEN_ANGLE_Z = "bundleFullscreenAngleZ";

		
		public static string 	_3D_BUNDLE_VERSION = "bundleVersion";

		
		/// <summary>
		/// Parse stores both platform addresses, and nothing here chooses between them.
		/// </summary>
		private string 	bundleUrlIOS = string.Empty;
		private string 	bundleUrlAndroid = string.Empty;

		/// <summary>
		/// Parse resets this to 0 whenever params lacks its key, unlike the other fields, which
		/// keep their earlier values.
		/// </summary>
		private int			bundleDefaultModelToLoad;
		/// <summary>
		/// Entries are stored exactly as found in params, with no conversion or type check.
		/// </summary>
		private List<object>	bundleModels;
		private string		bundleAnimatorController = string.Empty;
		/// <summary>
		/// Keyed by string with untyped values. The code here neither reads nor validates the
		/// entries.
		/// </summary>
		private Dictionary<string, object>	bundleAnimations;
		
		private float 	bundleOriginX;
		private float 	bundleOriginY;
		private float 	bundleOriginZ;
		/// <summary>
		/// A fresh instance has every scale at 0, so input that omits the scale keys leaves all
		/// three at 0.
		/// </summary>
		private float 	bundleScaleX;
		private float 	bundleScaleY;
		private float 	bundleScaleZ;
		private float 	bundleAngleX;
		private float 	bundleAngleY;
		private float 	bundleAngleZ;
		
		private float	bundleFullscreenScaleCoef;
		private float 	bundleFullscreenOriginX;
		private float 	bundleFullscreenOriginY;
		private float 	bundleFullscreenOriginZ;
		private float 	bundleFullscreenAngleX;
		private float 	bundleFullscreenAngleY;
		private float 	bundleFullscreenAngleZ;

		
		
		private int   	bundleVersion;
		
		/// <summary>
		/// Both collections start empty, so readers see an empty list or map rather than null when
		/// params never mentions them.
		/// </summary>
		public _3DContent () {
			bundleModels = new List<object>();
			bundleAnimations = new Dictionary<string, object>();
		}

		public string	BundleUrlIOS {
			get {
				return bundleUrlIOS;
			}
			
			set {
				bundleUrlIOS = value;
			}
		}

		public string	BundleUrlAndroid {
			get {
				return bundleUrlAndroid;
			}
			
			set {
				bundleUrlAndroid = value;
			}
		}

		public int 		BundleDefaultModelToLoad {
			get {
				return bundleDefaultModelToLoad;
			}
			set {
				bundleDefaultModelToLoad = value;
			}
		}

		/// <summary>
		/// The getter returns the stored list itself, so changes made through it are seen by this
		/// object.
		/// </summary>
		public List<object>	BundleModels {
			get {
				return bundleModels;
			}
			set {
				bundleModels = value;
			}
		}

		public string		BundleAnimatorController {
			get {
				return bundleAnimatorController;
			}
			set {
				bundleAnimatorController = value;
			}
		}

		public Dictionary<string, object> BundleAnimations {
			get {
				return bundleAnimations;
			}
			set {
				bundleAnimations = value;
			}
		}
		
		public float	BundleOriginX {
			get {
				return bundleOriginX;
			}
			set {
				bundleOriginX = value;
			}
		}
		
		public float	BundleOriginY {
			get {
				return bundleOriginY;
			}
			set {
				bundleOriginY = value;
			}
		}

		public float	BundleOriginZ {
			get {
				return bundleOriginZ;
			}
			set {
				bundleOriginZ = value;
			}
		}

		public float	BundleScaleX {
			get {
				return bundleScaleX;
			}
			set {
				bundleScaleX = value;
			}
		}

		public float	BundleScaleY {
			get {
				return bundleScaleY;
			}
			set {
				bundleScaleY = value;
			}
		}
				
		public float	BundleScaleZ {
			get {
				return bundleScaleZ;
			}
			set {
				bundleScaleZ = value;
			}
		}

		public float	BundleAngleX {
			get {
				return bundleAngleX;
			}
			set {
				bundleAngleX = value;
			}
		}
				
		public float	BundleAngleY {
			get {
				return bundleAngleY;
			}
			set {
				bundleAngleY = value;
			}
		}
				
		public float	BundleAngleZ {
			get {
				return bundleAngleZ;
			}
			set {
				bundleAngleZ = value;
			}
		}

		public float	BundleFullscreenScaleCoef {
			get {
				return bundleFullscreenScaleCoef;
			}
			set {
				bundleFullscreenScaleCoef = value;
			}
		}
		
		public float	BundleFullscreenOriginX {
			get {
				return bundleFullscreenOriginX;
			}
			set {
				bundleFullscreenOriginX = value;
			}
		}

		public float	BundleFullscreenOriginY {
			get {
				return bundleFullscreenOriginY;
			}
			set {
				bundleFullscreenOriginY = value;
			}
		}

		public float	BundleFullscreenOriginZ {
			get {
				return bundleFullscreenOriginZ;
			}
			set {
				bundleFullscreenOriginZ = value;
			}
		}

		public float	BundleFullscreenAngleX {
			get {
				return bundleFullscreenAngleX;
			}
			set {
				bundleFullscreenAngleX = value;
			}
		}

		public float	BundleFullscreenAngleY {
			get {
				return bundleFullscreenAngleY;
			}
			set {
				bundleFullscreenAngleY = value;
			}
		}
		
		public float	BundleFullscreenAngleZ {
			get {
				return bundleFullscreenAngleZ;
			}
			set {
				bundleFullscreenAngleZ = value;
			}
		}
		
				
		public int		BundleVersion {
			get {
				return bundleVersion;
			}
			set {
				bundleVersion = value;
			}
		}
		
		public override void Parse(Dictionary<string,object>  root) {
			Dictionary<string,object>  content_params = new Dictionary<string, object>();
			// The shared fields are parsed first. When params is absent the method stops, and
			// every bundle field stays unchanged.
			base.Parse (root);
			
			if (root.ContainsKey(CONTENT_PARAMS))
			{
				content_params = root[CONTENT_PARAMS] as Dictionary<string,object>;
			}
			else
			{
				return;
			}
		
			// String fields keep the ToString form of whatever object params holds, so a number is
			// stored as its digits.
			if (content_params.ContainsKey(_3D_BUNDLE_URL_IOS))
			{
				bundleUrlIOS = content_params[_3D_BUNDLE_URL_IOS].ToString();
			}

			if (content_params.ContainsKey(_3D_BUNDLE_URL_ANDROID))
			{
				bundleUrlAndroid = content_params[_3D_BUNDLE_URL_ANDROID].ToString();
			}

			// An absent key resets the index to 0, so a second Parse without the key does not keep
			// the value from the first.
			if (content_params.ContainsKey(_3D_BUNDLE_DEFAULT_MODEL_TO_LOAD))
			{
				bundleDefaultModelToLoad = int.Parse(content_params[_3D_BUNDLE_DEFAULT_MODEL_TO_LOAD].ToString());
			}
			else
			{
				bundleDefaultModelToLoad = 0;
			}

			if (content_params.ContainsKey(_3D_BUNDLE_MODELS))
			{
				// The as cast yields null when the value is not a List<object>, so the property
				// can become null even though the constructor set an empty list.
				bundleModels = content_params[_3D_BUNDLE_MODELS] as List<object>;
			}

			if (content_params.ContainsKey(_3D_BUNDLE_ANIMATOR_CONTROLLER))
			{
				bundleAnimatorController = content_params[_3D_BUNDLE_ANIMATOR_CONTROLLER].ToString();
			}

			if (content_params.ContainsKey(_3D_BUNDLE_ANIMATIONS))
			{
				// Same cast rule as the model list: a value that is not a Dictionary<string,
				// object> leaves the property null.
				bundleAnimations = content_params[_3D_BUNDLE_ANIMATIONS] as Dictionary<string, object>;
			}

			if (content_params.ContainsKey(_3D_BUNDLE_ORIGIN_X))
			{
				// Each float goes through ToString and then float.Parse, so the stored object may
				// be a number or a numeric string. Parsing follows the current culture's number
				// format, and a value that fails to parse throws, so no later key is read.
				bundleOriginX = float.Parse(content_params[_3D_BUNDLE_ORIGIN_X].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_ORIGIN_Y))
			{
				bundleOriginY = float.Parse(content_params[_3D_BUNDLE_ORIGIN_Y].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_ORIGIN_Z))
			{
				bundleOriginZ = float.Parse(content_params[_3D_BUNDLE_ORIGIN_Z].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_SCALE_X))
			{
				bundleScaleX = float.Parse(content_params[_3D_BUNDLE_SCALE_X].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_SCALE_Y))
			{
				bundleScaleY = float.Parse(content_params[_3D_BUNDLE_SCALE_Y].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_SCALE_Z))
			{
				bundleScaleZ = float.Parse(content_params[_3D_BUNDLE_SCALE_Z].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_ANGLE_X))
			{
				bundleAngleX = float.Parse(content_params[_3D_BUNDLE_ANGLE_X].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_ANGLE_Y))
			{
				bundleAngleY = float.Parse(content_params[_3D_BUNDLE_ANGLE_Y].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_ANGLE_Z))
			{
				bundleAngleZ = float.Parse(content_params[_3D_BUNDLE_ANGLE_Z].ToString());
			}


			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_SCALE_COEF))
			{
				// Read on its own, apart from the per-axis scale values; nothing here combines the
				// two sets.
				bundleFullscreenScaleCoef = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_SCALE_COEF].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ORIGIN_X))
			{
				bundleFullscreenOriginX = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ORIGIN_X].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ORIGIN_Y))
			{
				bundleFullscreenOriginY = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ORIGIN_Y].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ORIGIN_Z))
			{
				bundleFullscreenOriginZ = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ORIGIN_Z].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ANGLE_X))
			{
				bundleFullscreenAngleX = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ANGLE_X].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ANGLE_Y))
			{
				bundleFullscreenAngleY = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ANGLE_Y].ToString());
			}
			
			if (content_params.ContainsKey(_3D_BUNDLE_FULLSCREEN_ANGLE_Z))
			{
				bundleFullscreenAngleZ = float.Parse(content_params[_3D_BUNDLE_FULLSCREEN_ANGLE_Z].ToString());
			}

			if (content_params.ContainsKey(_3D_BUNDLE_VERSION))
			{
				// Parsed as an int, so a string with a fractional part such as "2.5" throws
				// FormatException.
				bundleVersion = int.Parse(content_params[_3D_BUNDLE_VERSION].ToString());
			}
		
		}
		
		public override string ToString ()
		{
			// The format has placeholders {0} through {20}, matched in order to 21 arguments. A
			// new field needs both a placeholder and an argument, because a placeholder with no
			// argument throws FormatException. The model list and animation map are left out of
			// the text.
			return base.ToString ()+ string.Format ("[_3DContent: bundleUrlIOS={0}, bundleUrlAndroid={1}, bundleDefaultModelToLoad={2}, bundleAnimatorController={3}, bundleOriginX={4}, bundleOriginY={5}, bundleOriginZ={6}, bundleScaleX={7}, bundleScaleY={8}, bundleScaleZ={9}, bundleAngleX={10}, bundleAngleY={11}, bundleAngleZ={12}, bundleFullscreenScaleCoef={13}, bundleFullscreenOriginX={14}, bundleFullscreenOriginY={15}, bundleFullscreenOriginZ={16}, bundleFullscreenAngleX={17}, bundleFullscreenAngleY={18}, bundleFullscreenAngleZ={19}, bundleVersion={20}]", bundleUrlIOS, bundleUrlAndroid, bundleDefaultModelToLoad, bundleAnimatorController, bundleOriginX, bundleOriginY, bundleOriginZ, bundleScaleX, bundleScaleY, bundleScaleZ, bundleAngleX, bundleAngleY, bundleAngleZ, bundleFullscreenScaleCoef, bundleFullscreenOriginX, bundleFullscreenOriginY, bundleFullscreenOriginZ, bundleFullscreenAngleX, bundleFullscreenAngleY, bundleFullscreenAngleZ, bundleVersion);
		}
		
	}
}
