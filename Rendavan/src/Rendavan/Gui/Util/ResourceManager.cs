/*
 * Static lookup for the GUI's text, images and colors. Strings come from the NlsResources assigned
 * through Nls, which must be set before any string property or GetString is used. Images and icons
 * are read from the "Images" resource set in the executing assembly on every access, and a name
 * missing there gives null. The static skin value chooses alternate image names and colors when it
 * is DualSkins.EVRITRA.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

using Rendavan.Nls;
using Rendavan.Util.Log;


namespace Rendavan.Gui.Util {
	public class ResourceManager {

		/// <summary>
		/// Stays null until the Nls setter runs, and every string member reads through it.
		/// </summary>
		private static NlsResources nls;
		public static NlsResources Nls {
			set {nls = value;}
		}

        public enum DualSkins { EVRITRA, THINK, OTHER };
        /// <summary>
        /// THINK is the default, so every property takes its non-EVRITRA branch until Skin is set.
        /// </summary>
        private static DualSkins dualskins = DualSkins.THINK;
        public static DualSkins Skin {
            set { dualskins = value; }
        }
        
        /// <summary>
        /// Kept only for other code to read back; nothing in this class uses it.
        /// </summary>
        private static IWin32Window mainframe;
        public static IWin32Window MainFrame {
            get { return mainframe; }
            set { mainframe = value; }
        }

		/// <summary>
		/// Created once, when the class is first used, from the resource base name "Images" in the
		/// assembly that holds this class.
		/// </summary>
		private static System.Resources.ResourceManager rm = new System.Resources.ResourceManager("Images", Assembly.GetExecutingAssembly());
	
		public static string WelcomeText {
			get { return nls.WelcomeText; }
		}
		
		public static string WelcomeTextNoScheduler {
			get { return nls.WelcomeTextNoScheduler; }
		}
		
		public static String LicenseNotice {
			get {return nls.License;}
		}
		
		public static String HelpOnline {
			// Always an empty string.
			get {return "";}
		}
	
	    public static String ProductName {
	        get {
	            // Only EVRITRA switches the skin, and OTHER uses the same resources as THINK.
	            if (dualskins.Equals(DualSkins.EVRITRA))
	                return nls.NoTranslatedStrings.GetString("SYSTEM_UPDATE_TEXT");
	            else
	                return nls.NoTranslatedStrings.GetString("PRODUCT_NAME_TEXT");
            }
        }

        public static String ActiveUpdateName {
        	get {return nls.NoTranslatedStrings.GetString("ACTIVE_UPDATE_TEXT");}
        }

		/// <summary>
		/// Every status image is read fresh from rm on each access, so callers get a new object
		/// every time.
		/// </summary>
		public static Image ProcessingStatus {
			get {return (Image) rm.GetObject("PROCESSINGSTATUS");}
		}
		public static Image DoneStatus {
			get {return (Image) rm.GetObject("DONESTATUS");}
		}
		public static Image FailedStatus {
			get {return (Image) rm.GetObject("FAILEDSTATUS");}
		}
		public static Image CancelingStatus {
			get {return (Image) rm.GetObject("CANCELINGSTATUS");}
		}
		public static Image ClosingStatus {
			get {return (Image) rm.GetObject("CLOSINGSTATUS");}
		}

		/// <summary>
		/// The skinned images use an "L"-prefixed resource name for EVRITRA and the plain name for
		/// every other skin value.
		/// </summary>
		public static Image About {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return (Image) rm.GetObject("LABOUT");
				else
					return (Image) rm.GetObject("ABOUT");
			}
		}
		public static Image Splash {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return (Image) rm.GetObject("LSPLASH");
				else
					return (Image) rm.GetObject("SPLASH");
			}
		}
		
		public static Image Background {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return (Image) rm.GetObject("LBACKGROUND");
				else
					return (Image) rm.GetObject("BACKGROUND");
			}
		}

		public static Icon Icon {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return (Icon) rm.GetObject("LICON");
				else
					return (Icon) rm.GetObject("ICON");
			}
		}

		public static Image Masthead {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return (Image) rm.GetObject("LMASTHEAD");
				else
					return (Image) rm.GetObject("MASTHEAD");
			}
		}
		public static Image Bullet {
			get {return (Image) rm.GetObject("BULLET");}
		}
		public static Image Help {
			get {return (Image) rm.GetObject("HELP");}
		}
		public static Image Expand {
			get {return (Image) rm.GetObject("EXPAND");}
		}
		public static Image Collapse {
			get {return (Image) rm.GetObject("COLLAPSE");}
		}
		public static Image Processing {
			get {return (Image) rm.GetObject("PROCESSING");}
		}
		public static Image Sending {
			get {return (Image) rm.GetObject("SENDING");}
		}
		public static Image Downloading {
			get {return (Image) rm.GetObject("DOWNLOADING");}
		}
		public static Image Installing {
			get {return (Image) rm.GetObject("INSTALLING");}
		}
		
		public static Image Minus {
			get {return (Image) rm.GetObject("MINUS");}
		}
		public static Image Plus {
			get {return (Image) rm.GetObject("PLUS");}
		}
		public static Image ExtraPadded {
			get {return (Image) rm.GetObject("EXTRAPADDED");}
		}
		public static Image Extra {
			get {return (Image) rm.GetObject("EXTRA");}
		}
        public static Image HorizontalBackground {
            get { return (Image)rm.GetObject("HORIZONTALBACKGROUND"); }
        }
        public static Image VerticalBackground {
            get { return (Image)rm.GetObject("VERTICALBACKGROUND"); }
        }
		public static Image DefaultExtrasImage {
			get {return (Image) rm.GetObject("DEFAULTEXTRASIMAGE");}
		}
		public static Image DefaultBillboard { 
			get {return (Image)rm.GetObject("DEFBILLBOARD");}
		}

		public static Color MastheadForeColor {
			get {return Color.White;}
		}
		/// <summary>
		/// Each skin has its own masthead background, while the masthead text stays white for every
		/// skin.
		/// </summary>
		public static Color MastheadBackColor {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return Color.FromArgb(88, 89, 91);
				else
					return Color.Black;
			}
		}

		public static Color ProgressBallsFillColor {
			get {
				if (dualskins.Equals(DualSkins.EVRITRA))
					return Color.DarkOrange;
				else
					return Color.Red;
			}
		}
		public static Color ProgressBallsEmptyColor {
			get {return Color.White;}
		}
		public static Color ProgressBallsBorderColor {
			get {return Color.Gray;}
		}

		/// <summary>
		/// Parses the vendor name into a DualSkins value, ignoring case, so "think" gives THINK. A
		/// name that does not parse, or null, is logged and falls back to THINK.
		/// </summary>
		private static DualSkins ParseRegistryVendor(String vendor) {
			DualSkins skin;
			try {
				skin = (DualSkins) Enum.Parse(typeof(DualSkins), vendor, true);
			} catch (Exception e) {
				RendavanLogger.Instance.Info("Error parsing DualSkins property. Will use a Think skin.", e);
				skin = DualSkins.THINK;
			}
			return skin;
		}

		/// <summary>
		/// Translated strings take wildcard arguments for their placeholders. GetNTString reads the
		/// untranslated table and takes none.
		/// </summary>
		public static String GetString(String str, params String[] wildcards) { return nls.TranslatedStrings.GetString(str, wildcards); } 
		public static String GetNTString(String str) { return nls.NoTranslatedStrings.GetString(str); } 

}
}
