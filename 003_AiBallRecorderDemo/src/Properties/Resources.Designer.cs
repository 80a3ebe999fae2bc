namespace AiBallRecorder.Properties {
	using System;

	/// <summary>
	///   A strongly-typed resource class, for looking up localized strings, etc.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources {

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources() {
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if ((object.ReferenceEquals(resourceMan, null))) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AiBallRecorder.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		internal static System.Drawing.Bitmap background4 {
			get {
				object obj = ResourceManager.GetObject("background4", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap record_button_upstate {
			get {
				object obj = ResourceManager.GetObject("record_button_upstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap recorder_button_downstate {
			get {
				object obj = ResourceManager.GetObject("recorder_button_downstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap recorder_button_upstate {
			get {
				object obj = ResourceManager.GetObject("recorder_button_upstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap save_button_downstate {
			get {
				object obj = ResourceManager.GetObject("save_button_downstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap save_button_upstate {
			get {
				object obj = ResourceManager.GetObject("save_button_upstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap settings_button_downstate {
			get {
				object obj = ResourceManager.GetObject("settings_button_downstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap settings_button_upstate {
			get {
				object obj = ResourceManager.GetObject("settings_button_upstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		internal static System.Drawing.Bitmap stop_button_upstate {
			get {
				object obj = ResourceManager.GetObject("stop_button_upstate", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
	}
}
