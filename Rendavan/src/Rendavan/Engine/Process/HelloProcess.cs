#region USING DIRECTIVES

using System;
using System.Globalization;
using System.Text;

using Rendavan.Sdk.Event;
using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Util;

using Telrevex.Util;
using Telrevex.Mapping;

using Rendavan.Util.Log;

using Level = Telrevex.Util.Log.Level;

#endregion USING DIRECTIVES

namespace Rendavan.Engine.Process
{
	/// <summary>
	/// <p>H E L L O    P R O C E S S</p>
	/// 
	/// <p>This process set the Quest and OS variables in the environment manager</p>
	/// 
	/// <p>Date: 16/05/2006</p>
	/// 
	/// <p>Process: HelloProcess</p>
	/// 
	/// <p>Group: HelloGroup</p>
	/// </summary>
	public class HelloProcess : AbstractProcess
	{
		#region PRIVATE STATIC FIELD

		/// <summary>
		/// Environment Manager instance for internal use
		/// </summary>
		private static EnvironmentManager em = EnvironmentManager.Instance;

		/// <summary>
		/// The Replace is applied to the literal only, not to the concatenated path, so a doubled
		/// separator coming from ApplicationDirectory is kept.
		/// </summary>
		private static readonly string MAPPING_INTERFACE_FILE = InfoUtilities.ApplicationDirectory + @"\resources\MappingInterface.xml".Replace(@"\\", @"\");
		
		// logger for internal use
		private Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;

		private const string PROCESS_NAME = "HelloProcess";

		private const string GROUP_PROCESS_NAME = "HelloGroup";

		private const string INTERNATIONAL_KEY = @"Control Panel\International";

		private const string SLANGUAGE_VALUE = "sLanguage";

		/// <summary>
		/// Start counts seven steps: three increments in the try block, a jump to 5, one more
		/// increment, then a jump to this total.
		/// </summary>
		private const int TOTAL_MILESTONES = 7;

		// don't look for any other value that INVALID
		private const string INVALID_MTM_TEXT = "INVALID";

		#endregion PRIVATE STATIC FIELD

		#region PRIVATE INSTANCE AREA

		private bool cancel = false;

		private int milestones = 0;

		#endregion PRIVATE INSTANCE AREA

		#region CONSTRUCTORS

		public HelloProcess()
		{
		}

		#endregion CONSTRUCTORS

		#region IProcess Members

		/// <summary>
		/// Progress is milestones out of seven as a truncated percentage; for example 3 of 7 gives
		/// 42, and the total is forced to exactly 100.
		/// </summary>
		public override Rendavan.Sdk.Event.IEvent progress
		{
			get
			{
				CommonProcessEvent processEvent = new CommonProcessEvent();
				processEvent.ProcessName = this.processName;
				processEvent.GroupProcessName = this.GroupProcessName;
				if (milestones == TOTAL_MILESTONES)
				{
					processEvent.Progress = 100;
				}
				else
				{
					processEvent.Progress = (int)(((double)milestones)/((double)TOTAL_MILESTONES)*100.0);
				}
				return processEvent;
			}
		}

		/// <summary>
		/// Perform any data initialization or other setup required for 
		/// the process to run.
		/// </summary>
		public override void PreProcess()
		{
		}

		/// <summary>
		/// Maintenance, logging, roll-up or other "clean-up" tasks required after
		/// the process has terminated.  Also, at the end of this method the calling
		/// thread can check the process object to see if it succeeded.
		/// </summary>
		public override void PostProcess()
		{
		}

		/// <summary>
		/// Each step throws its own typed exception, and the outer catch wraps any failure of the
		/// first three steps in a HelloProcessException. A UserCancelException thrown inside that
		/// block is rethrown as it is.
		/// </summary>
		public override void Start()
		{
			IsProcessCancelled();
			logger.Logger.Log(Level.Info, "HelloProcess Started");
			string osSplit = null;
			string questClientSite = null;
			string windowsOS = null;
			string nativeLPS = null;
            string nativeLCID = null;
			string mtm = null;
			try
			{
				IsProcessCancelled();
				MappingParser mappingParser = null;
				try
				{
					mappingParser = new MappingParser(HelloProcess.MAPPING_INTERFACE_FILE);
					++milestones;
				}
				catch(Exception mae)
				{
					logger.Logger.Log(Level.Severe, "A MappingInterface exception was generated", mae);
					throw new MappingInterfaceException("Error in the ActiveUpdateHelloProcess while using the MappingInteface", mae);
				}
				try
				{
					// The milestone is counted before the MTM read, so progress advances even when
					// this step throws.
					++this.milestones;
					mtm = MiniIA.MTM;
					logger.Logger.Log(Level.Info, "MTM is: " + ((mtm == null) ? "NULL" : mtm));
					// A null, blank or "INVALID" MTM (any case, surrounding spaces ignored)
					// becomes an empty string; any other value is stored upper-cased and trimmed.
					if (mtm == null || mtm.Trim() == string.Empty || mtm.ToUpper(CultureInfo.InvariantCulture).Trim() == INVALID_MTM_TEXT)
						mtm = string.Empty;
					else
						mtm = mtm.ToUpper(CultureInfo.InvariantCulture).Trim();
				}
				catch (Exception eme)
				{
					logger.Logger.Log(Level.Severe, "An error occurred while accessing the egather minimal parser", eme);
					throw new EgatherException("An error occurred while accessing the eGather minimal parser properties", eme);
				}				
				try
				{
					++milestones;
					// The HKCU sLanguage value is the key into the mapping languages; a value with
					// no mapping entry makes this throw, which ends as a HelloProcessException.
					questClientSite = mappingParser.Languages[InternationalValue].Quest;
					nativeLPS = mappingParser.Languages[InternationalValue].LPS;
					nativeLCID = NativeValue;
					osSplit = MiniIA.OS;
					// The same OS string feeds both QOS and NLSOS.
					windowsOS = osSplit;
				}
				catch (Exception mpe)
				{
					logger.Logger.Log(Level.Severe, "An error occurred while using the MappingParser", mpe);
					throw new MappingInterfaceException("Error getting MappingParser properties", mpe);
				}
			}
			catch(UserCancelException)
			{
				throw;
			}
			catch (Exception mpe)
			{
				logger.Logger.Log(Level.Severe, "A value could not be mapped when using the MappingParser or eGather execution failed", mpe);
				throw new HelloProcessException("A fatal error occurred while in the HelloProcess", mpe);
			}
			// Fixed at 5 whatever the earlier increments reached, so the later steps report from a
			// known point.
			milestones = 5;
			IsProcessCancelled();

            logger.Logger.Log(Level.Config, "Data to be set in the Environment Manager to use with Quest: " + System.Environment.NewLine +
				"QOS (Quest OS): " + osSplit + System.Environment.NewLine + 
				"QOSLang (Quest language): " + questClientSite + System.Environment.NewLine +
				"MTM: " + mtm
			);
			try
			{
				++milestones;
				HelloProcess.em.QOS = osSplit;
				HelloProcess.em.QOSLang = questClientSite;
				HelloProcess.em.MTM = mtm;
				HelloProcess.em.NLSOS = windowsOS;
				HelloProcess.em.NLSOSLang = nativeLPS;
				HelloProcess.em.NLSOSNLang = nativeLCID;
				IsProcessCancelled();
			}
			catch(UserCancelException uce)
			{
				// Rethrown on its own so a cancel is not reported as a HelloProcessException;
				// "throw uce" resets the stack trace.
				throw uce;
			}
			catch(Exception emse)
			{
				logger.Logger.Log(Level.Severe, "Can't set Quest values in the Environment Manager", emse);
				throw new HelloProcessException("An error occurred while setting the Quest values in the Environment Manager", emse);
			}
			milestones = HelloProcess.TOTAL_MILESTONES;
            IsProcessCancelled();
		}

		/// <summary>
		/// The user or another application (parent thread) has issued an order to stop
		/// processing.  Cancel all activity immediately and close any connections.
		/// </summary>
		public override void Cancel()
		{
			this.cancel = true;
		}

		/// <summary>
		/// Cancellation only takes effect at these checkpoints; Cancel only sets a flag and never
		/// interrupts a call already running.
		/// </summary>
		private void IsProcessCancelled()
		{
			if(cancel) 
			{
				logger.Logger.Log(Level.Fine, "The user cancelled the Hello Process. " + milestones);
				throw new UserCancelException();
			}
		}

		public override string processName
		{
			get
			{
				return HelloProcess.PROCESS_NAME;
			}
		}

		public override string GroupProcessName
		{
			get
			{
				return HelloProcess.GROUP_PROCESS_NAME;
			}
		}

		private static string InternationalValue
		{
			get
			{
				return RegistryUtilities.ReadSZ(
					RegistryUtilities.REGUTIL_KEYS.HKCU, 
					INTERNATIONAL_KEY, 
					SLANGUAGE_VALUE
					);
			}
		}
        
        [System.Runtime.InteropServices.DllImport("Kernel32.dll",SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetSystemDefaultUILanguage();

        [System.Runtime.InteropServices.DllImport("Kernel32.dll",SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool GetSystemPreferredUILanguages(uint dwFlags, ref ulong pulNumLanguages, System.Text.StringBuilder pwszLanguagesBuffer, ref ulong pcchLanguagesBuffer);
        
        /// <summary>
        /// Due to the API change in Win2008, 
        /// GetNativeLCID is modified to support both win2008 and win XP.
        /// </summary>       
        private static string GetNativeLCID()
        {
            const uint MUI_LANGUAGE_ID = 0x4;   //Use traditional language ID convention.
            const uint MUI_UI_FALLBACK = 0x400;

            int nativeLCID = 0;
            switch (System.Environment.OSVersion.Version.Major)
            {
                case 5: //Win XP
                    {
                        // Only the low 16 bits hold the language ID.
                        nativeLCID = GetSystemDefaultUILanguage()&0xffff;        //get low word
                        RendavanLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + nativeLCID); 
                        break;
                    }
                case 6: //Win Vista / Win 2008
                    {
						try
						{
							ulong nLanguages = 0;
							ulong nBuffSize = 1024;
							// nBuffSize is passed in as the buffer size in characters and comes
							// back as the length actually used.
							StringBuilder strBuilder = new StringBuilder((int)nBuffSize);
							if (GetSystemPreferredUILanguages(MUI_LANGUAGE_ID|MUI_UI_FALLBACK, ref nLanguages, strBuilder, ref nBuffSize))
							{
								string hexNativeLCID = strBuilder.ToString();
								// With MUI_LANGUAGE_ID the list holds hex language IDs, so the
								// leading ID is parsed in base 16; a failed call or a parse error
								// leaves 0.
								nativeLCID = Convert.ToInt32(hexNativeLCID, 16);
								RendavanLogger.Instance.Logger.Log(Level.Fine, "Get Native Language ID successfully, the LCID is:" + strBuilder.ToString());
							}
							else
							{
								RendavanLogger.Instance.Logger.Log(Level.Warning, "Get Native Language ID failed, the error code is:" + System.Runtime.InteropServices.Marshal.GetLastWin32Error());
							}
						}
						catch(Exception getNativeLangExp)
						{
							RendavanLogger.Instance.Logger.Log(Level.Severe, "An exception is occurred when get native language ID, the exception message is: " + getNativeLangExp.Message, getNativeLangExp);
							nativeLCID = 0;
						}
                        break;
                    }
                default:
                    nativeLCID = 0;
                    break;
            }

            //To get the LCID define in setup tool instead of the traditional language ID
			return ((Telrevex.XmlPackageProcessor.NativeLanguage) nativeLCID).ToString();
        }

		private static string NativeValue
		{
			get
			{               
				return GetNativeLCID();
			}
		}

		#endregion

		#region To be Manually Tested

		/// <summary>
		/// Manual entry point: prints both registry and native language values, then runs the whole
		/// process.
		/// </summary>
		private static void Main()
		{
            System.Console.WriteLine( InternationalValue );
			System.Console.WriteLine( NativeValue );

			HelloProcess hp = new HelloProcess();
			hp.PreProcess();
			hp.Start();
			hp.PostProcess();
		}

		#endregion To be Manually Tested
	}
}
