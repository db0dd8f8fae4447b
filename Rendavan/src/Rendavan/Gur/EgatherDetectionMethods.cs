using System;
using System.Text;

using Rendavan.Environment;
using Rendavan.Egather;
using Rendavan.Util.Log;
using Telrevex.Util;
using Log = Telrevex.Util.Log;

namespace Rendavan.Gur
{
	/// <summary>
	/// Class that calculates the results of the applicability (Rule) tags for the Detect Install and the Severity Override.
	/// </summary>
	public class EgatherDetectionMethods
	{
		/// <summary>
		/// Creates an instanmce using a parser. No hardware scan is performed.
		/// </summary>
		/// <param name="parser">the Parser to use.
		/// <see cref="Rendavan.Egather.EgatherParser"/></param>
		public EgatherDetectionMethods (EgatherParser parser)
		{
			// The parser supplies every host value read by the Eval methods, so the results
			// reflect its data and not a fresh scan.
			this.parser=parser;
		}
		
		// For debugging
		private static string ArrayToString(object[] array)
		{
			if (array == null)
				return "null";
			StringBuilder sb = new StringBuilder();
			sb.Append("{");
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] != null)
					sb.Append("\""+array[i].ToString()+"\", " + System.Environment.NewLine);
			}
			sb.Append("}");
			return sb.ToString();
		}
		
		/// <summary>
		/// Determines if the Egather object has the AddRemoveProgramsProductCode with the format specified.
		/// One or the other will be for a single value and the other for multiple.
		/// </summary>
		/// <param name="productIDs">array of desired Product Codes,</param>
		/// <returns>true true the host contain one of the Products checked for</returns>
		public bool EvalAddRemovePrograms(string[] productIDs)
		{
			// An empty productIDs array leaves the result false, so a rule with no product codes
			// never matches.
			bool result = false;
			string[] productCodes = parser.AddRemoveProgramsProductCodes;
			for (int i = 0; i < productIDs.Length; i++)
			{
				// Stops at the first requested ID found among the installed product codes. The
				// codes are read once above and reused for every ID.
				result= EvalAddRemovePrograms (productIDs [i], productCodes);
				if (result)
					break;
				
			}
			logger.Logger.Log(Log.Level.Info, "Product IDs to search: " + ArrayToString(productIDs) + " Product codes: " + ArrayToString(productCodes));
			return result;
		}
		
		/// <summary>
		/// Compares one product ID with each installed code, ignoring case under the invariant
		/// culture, so the result does not depend on the user's locale.
		/// </summary>
		private bool EvalAddRemovePrograms(string productID, string[] productCodes)
		{
			bool result = false;
			for (int i = 0; i < productCodes.Length; i++)
			{
				result =(string.Compare(productID, productCodes[i], true, System.Globalization.CultureInfo.InvariantCulture) ==0);
				if (result)
					break;
			}
			logger.Logger.Log(Log.Level.Info, "Product: " + productID + " partial result: " + result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of Bios levels contained in the descriptor against the host configurattion.
		/// </summary>
		/// <param name="levelPatterns">array of Strings containing desired values.</param>
		/// <returns>True if the levels match the current host Configuraton</returns>
		public bool EvalBiosByLevel(string[] levelPatterns)
		{
			// Any one matching pattern is enough. An empty pattern array gives false.
			bool result = false;
			for (int i = 0; i < levelPatterns.Length; i++)
				if( EvalBiosByLevel(levelPatterns[i]) ) {
						result = true;
						break;
				}
			logger.Logger.Log(Log.Level.Info, "Result-> "+result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of Bios Versions contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="versionPatterns">array of Strings containing desired values.</param>
		/// <returns>True if the versions match the current host Configuraton</returns>
		public bool EvalBiosByVersion(string[] versionPatterns)
		{
			bool result=false;
			for (int i = 0; i < versionPatterns.Length; i++)
				if( EvalBiosByVersion(versionPatterns[i]) ) {
						result=true;
						break;
			}
			logger.Logger.Log(Log.Level.Info, "Result-> "+result);
			return result;
		}
		
		private bool EvalBiosByLevel(string levelPattern)
		{
			string bios =parser.Bios;
			// Level and version patterns are both checked against the same BIOS string. Only the
			// LevelVersionParser method called differs.
			bool result=LevelVersionParser.parseLevel(levelPattern, bios);
			logger.Logger.Log(Log.Level.Info, "Level pattern-> "+levelPattern+" Bios: "+ bios+ "Partial result-> "+result);
			return result;
		}

		private bool EvalBiosByVersion(string versionPattern)
		{
			string bios =parser.Bios;
			bool result=LevelVersionParser.parseVersion(versionPattern, bios);
			logger.Logger.Log(Log.Level.Info, "Version pattern-> "+versionPattern+" Bios: "+ bios+ "Partial result-> "+result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of Bios Dates contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="dates">array of Strings containing desired values.</param>
		/// <returns>True if the dates match the current host Configuraton</returns>
		public bool EvalBiosDate(string[] dates)
		{
			// The host date is reformatted to yyyy-MM-dd before the comparison. The descriptor
			// dates must therefore be in that exact form, because the match is an ordinal string
			// equality.
			string biosDate = FormatDate(parser.BiosDate);
			bool result=false;
			for (int i = 0; i < dates.Length; i++)
				if (biosDate==dates[i]) {
					result =true;
					break;
			}
			logger.Logger.Log(Log.Level.Info, "Dates-> " +ArrayToString(dates) + " BiosDate-> " + biosDate+ " Result: " + result);
			return result;
		}
		
		/// <summary>
		/// Converts an M/d/yyyy date to yyyy-MM-dd by zero-padding a one-digit month or day. For
		/// example, "3/7/2005" becomes "2005-03-07". The year is copied unchanged.
		/// </summary>
		private static string FormatDate(string date)
		{
			string [] s = date.Split(DATE_SEPARATOR);
			// Input longer than 10 characters, or not split into exactly three parts by '/', is
			// rejected with ArgumentException. This method has no fallback value.
			if (date.Length > 10 ||
				s.Length != 3)
				throw new System.ArgumentException("Invalid date format: " + date);
			
			string MM = s[0];
			string dd = s[1];
			string yyyy = s[2];
			MM = (MM.Length == 1)? "0" + MM: MM;
			dd = (dd.Length == 1)? "0" + dd: dd;

			return yyyy + "-" + MM + "-" + dd;
		}
		
		/// <summary>
		/// A null descriptor date means the rule has no date condition, so any driver date is
		/// accepted.
		/// </summary>
		private bool CompareDate(string date, string timeStampDate)
		{
			bool result=false;
			if(date ==null) {
				result =true;
				return result;
			}
			try {
				// Only the date part of the driver timestamp, before any time part, is used.
				string innerDate = FormatDate(timeStampDate.Split(' ')[0]);
				string [] timeStampParts = innerDate.Split('-');
				string [] dateSplit = date.Split('-');
				// The parts are compared as integers, so "2005-3-7" in the descriptor still equals
				// the host's "2005-03-07". The descriptor date must be in year-month-day order.
				result =  ( Convert.ToInt32(timeStampParts[0]) ==  Convert.ToInt32(dateSplit[0])
					&& Convert.ToInt32(timeStampParts[1]) ==  Convert.ToInt32(dateSplit[1])
					&& Convert.ToInt32(timeStampParts[2]) ==  Convert.ToInt32(dateSplit[2]));
			}catch( Exception e ){
				// Any parse failure, including a short timestamp or non-numeric parts, is logged
				// and counts as no match rather than being thrown.
				logger.Logger.Log(Log.Level.Warn, "Problem parsing date. Egather date: "+ timeStampDate + " descriptor date: "+ date + " Problem: ", e);
			}
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for an individual Driver Information contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="serviceName">Service Name.</param>
		/// <param name="versionPattern">Version pattern.</param>
		/// <param name="date">Date</param>
		/// <returns>True if the driver info is matched</returns>
		public bool EvalDriverByServiceNameByVersion(string serviceName, string versionPattern, string date)
		{
			EgatherParser.DriverInformation[] drivers = parser.DriverInfo;
			bool result=false;
			// The service name is matched without regard to case. The date and version must also
			// match on the same driver entry, not just on any entry.
			for (int i = 0; i < drivers.Length; i++)
				if(String.Compare(serviceName,drivers[i].ServiceName, true, System.Globalization.CultureInfo.InvariantCulture ) ==0
				   && CompareDate( date, drivers[i].ServiceDate )
				   && LevelVersionParser.parseVersion(versionPattern, drivers[i].ServiceVersion)) {
					result =true;
					logger.Logger.Log(Log.Level.Info, "(Service Name: "+ serviceName +" version pattern: "+versionPattern+ " date: "+ date +") match (Service Name: "+ drivers[i].ServiceName +" version: "+ drivers[i].ServiceVersion +" date: "+ drivers[i].ServiceDate +")");
					break;
				}
			logger.Logger.Log(Log.Level.Info, " result: "+result);
			return result;
		}

		/// <summary>
		/// Evaluates an applicability for an individual Driver Information contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="serviceName">Service Name.</param>
		/// <param name="levelPattern">Level pattern.</param>
		/// <param name="date">Date</param>
		/// <returns>True if the driver info is matched</returns>
		public bool EvalDriverByServiceNameByLevel(string serviceName, string levelPattern, string date)
		{
			EgatherParser.DriverInformation[] drivers = parser.DriverInfo;
			bool result=false;
			for (int i = 0; i < drivers.Length; i++)
				if(String.Compare(serviceName,drivers[i].ServiceName, true, System.Globalization.CultureInfo.InvariantCulture ) ==0
				   && CompareDate( date, drivers[i].ServiceDate )
				   && LevelVersionParser.parseLevel(levelPattern, drivers[i].ServiceVersion)) {
					result =true;
					logger.Logger.Log(Log.Level.Info, "(Service Name: "+ serviceName +" version pattern: "+ levelPattern + " date: "+ date +") match (Service Name: "+ drivers[i].ServiceName +" version: "+ drivers[i].ServiceVersion +" date: "+ drivers[i].ServiceDate +")");
					break;
				}
			logger.Logger.Log(Log.Level.Info, " result: "+result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for an individual Driver Information contained in the descriptor against the host configuration.
		/// The file may match either the full driver path or its file name.
		/// </summary>
		/// <param name="file">File name.</param>
		/// <param name="versionPattern">Version pattern.</param>
		/// <param name="date">Date</param>
		/// <returns>True if the driver info is matched</returns>
		public bool EvalDriverByFileByVersion(string file, string versionPattern, string date)
		{
			// Environment references in the descriptor path are expanded before comparing it with
			// the reported driver paths.
			file = PathExpander.getExpandedPath(file);

			EgatherParser.DriverInformation[] drivers = parser.DriverInfo;
			bool result=false;
			for (int i = 0; i < drivers.Length; i++) {
				// A driver whose path contains no backslash is skipped entirely. Otherwise the
				// descriptor may give either the full path or just the file name after the last
				// backslash.
				int separatorIndex = drivers[i].DriverPath.Trim().LastIndexOf('\\');
				if(separatorIndex != -1
				   && (StringUtilities.Compare(file.Trim(),drivers[i].DriverPath.Trim(), true)
				       || StringUtilities.Compare(file.Trim(),drivers[i].DriverPath.Trim().Substring(separatorIndex + 1), true))
				   && LevelVersionParser.parseVersion(versionPattern, drivers[i].ServiceVersion)
				   && CompareDate( date, drivers[i].ServiceDate )) {
					result =true;
					logger.Logger.Log(Log.Level.Info, "(File: "+ file +" version pattern: "+versionPattern+ " date: "+ date + ") match (File: "+ drivers[i].DriverPath +" version: "+ drivers[i].ServiceVersion +" date: "+ drivers[i].ServiceDate + ")");
					break;
				}
			}
			logger.Logger.Log(Log.Level.Info, " result: "+result);
			return result;
		}

		/// <summary>
		/// Evaluates an applicability for an individual Driver Information contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="file">File name.</param>
		/// <param name="levelPattern">Level pattern.</param>
		/// <param name="date">Date</param>
		/// <returns>True if the driver info is matched</returns>
		public bool EvalDriverByFileByLevel(string file, string levelPattern, string date)
		{
			file = PathExpander.getExpandedPath(file);

			EgatherParser.DriverInformation[] drivers = parser.DriverInfo;
			bool result=false;
			// Unlike the version variant, this form matches only the full driver path and never
			// the bare file name.
			for (int i = 0; i < drivers.Length; i++)
				if(StringUtilities.Compare(file.Trim(),drivers[i].DriverPath.Trim(), true)
				   && LevelVersionParser.parseLevel(levelPattern, drivers[i].ServiceVersion)
				   && CompareDate( date, drivers[i].ServiceDate )){
					result =true;
					logger.Logger.Log(Log.Level.Info, "(File: "+ file +" version pattern: "+ levelPattern + " date: "+ date +") match (File: "+ drivers[i].DriverPath +" version: "+ drivers[i].ServiceVersion +" date: "+ drivers[i].ServiceDate + ")");
					break;
				}
			logger.Logger.Log(Log.Level.Info, " result: "+result);
			return result;
		}

		
		/// <summary>
		/// Evaluates an applicability for a set of embedded controller versions contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="versionPatterns">array of Strings containing desired values.</param>
		/// <returns>True if the versions match the current host Configuraton</returns>
		public bool EvalEmbeddedControllerVersionByVersion(string[] versionPatterns)
		{
			bool result =false;
			for(int i=0; i<versionPatterns.Length; i++) {
				// Stops at the first pattern matching the embedded controller version. An empty
				// pattern array gives false.
				result=EvalEmbeddedControllerVersionByVersion(versionPatterns[i]);
				if(result)
					break;
			}
			logger.Logger.Log(Log.Level.Info, "Patterns received: "+ ArrayToString(versionPatterns)+ "Result: "+ result);
				return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of embedded controller versions contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="levelPatterns">array of Strings containing desired values.</param>
		/// <returns>True if the versions match the current host Configuraton</returns>
		public bool EvalEmbeddedControllerVersionByLevel(string[] levelPatterns)
		{
			bool result =false;
			for(int i=0; i<levelPatterns.Length; i++) {
				result=EvalEmbeddedControllerVersionByLevel(levelPatterns[i]);
				if(result)
					break;
			}
			logger.Logger.Log(Log.Level.Info, "Patterns received: "+ ArrayToString(levelPatterns)+ "Result: "+ result);
			return result;
		}
		
		
		private bool EvalEmbeddedControllerVersionByVersion(string versionPattern)
		{
			string embeddedController = parser.EmbededControllerVersion;
			bool result=LevelVersionParser.parseVersion(versionPattern, embeddedController);
			logger.Logger.Log(Log.Level.Info, "versionPattern: "+ versionPattern +" embeddedController: "+embeddedController+" result: "+ result);
			return result;
		}
		
		private bool EvalEmbeddedControllerVersionByLevel(string levelPattern)
		{
			string embeddedController = parser.EmbededControllerVersion;
			bool result=LevelVersionParser.parseLevel(levelPattern, embeddedController);
			logger.Logger.Log(Log.Level.Info, "levelPattern: "+ levelPattern +" embeddedController: "+embeddedController+" result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of HDD Versions contained in the descriptor against the host HDD Model information
		/// values contained in the Egather object.
		/// </summary>
		/// <param name="model">Required model for the HDD.</param>
		/// <param name="versionPattern">Version pattern.</param>
		/// <returns>True if the versions match the current host Configuraton</returns>
		public bool EvalHDDByVersion(string model, string versionPattern)
		{
			string[] hddFirmwares =parser.HDDFirmware;
			string[] hddModels =parser.HDDModel;

			bool result=false;
			// HDDModel and HDDFirmware are parallel arrays, so index i pairs one disk's model with
			// its firmware. The model must match exactly, including case.
			for (int i = 0; i < hddFirmwares.Length; i++)
				if (model==hddModels[i]
				    && LevelVersionParser.parseVersion(versionPattern, hddFirmwares[i])) {
					result=true;
					break;
				}
			logger.Logger.Log(Log.Level.Info, "model: "+model+" versionPattern: "+ versionPattern +" hddModel: "+ArrayToString(hddModels)+" hddFirmware: "+ArrayToString(hddFirmwares)+" result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of HDD Versions contained in the descriptor against the host HDD Model information
		/// values contained in the Egather object.
		/// </summary>
		/// <param name="model">Required model for the HDD.</param>
		/// <param name="levelPattern">Level pattern.</param>
		/// <returns>True if the versions match the current host Configuraton</returns>
		public bool EvalHDDByLevel(string model, string levelPattern)
		{
			string[] hddFirmwares =parser.HDDFirmware;
			string[] hddModels =parser.HDDModel;

			bool result=false;
			for (int i = 0; i < hddFirmwares.Length; i++)
				if (model==hddModels[i]
				    && LevelVersionParser.parseLevel(levelPattern, hddFirmwares[i])){
					result=true;
					break;
				}
			logger.Logger.Log(Log.Level.Info, "model: "+model+" levelPattern: "+ levelPattern +" hddModel: "+ArrayToString(hddModels)+" hddFirmware: "+ArrayToString(hddFirmwares)+" result: "+ result);
			return result;
		}
		
	
		
		/// <summary>
		/// Evaluates an applicability for a set of OS Versions contained in the descriptor against the host OS information.
		/// </summary>
		/// <param name="oSs">array of Strings containing desired values.</param>
		/// <returns>True if the OSs match the current host Configuraton</returns>
		public bool EvalOs(string[] oSs)
		{
			string os=parser.OS;
			bool result=false;

			for (int i = 0; i < oSs.Length; i++) {
				string modos = oSs[i];
				// A trailing ".*" is turned into "*" before matching. For example, "WXP-PRO.*"
				// becomes "WXP-PRO*". The value "*.*" is left as it is, and ".*" alone is too
				// short to be changed.
				if(modos.EndsWith(".*") && modos.Length>2 && modos!="*.*")
					modos = modos.Substring(0, modos.Length - 2) + "*";

				if (LevelVersionParser.parseLevel(modos, os)) {
						result=true;
						break;
					}
			}
			logger.Logger.Log(Log.Level.Info, " oSs: "+ArrayToString(oSs)+" os: "+ os+ " result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of OS Languagues contained in the descriptor against the host OS Language information.
		/// </summary>
		/// <param name="osLangs">array of Strings containing desired values.</param>
		/// <returns>True if the OS Languages match the current host Configuraton</returns>
		public bool EvalOsLangs(string[] osLangs)
		{
			// A missing language is replaced by the text "null", so the parser always receives a
			// string.
			string osLang = EnvironmentManager.Instance.NLSOSLang;
			if( osLang==null )
				osLang="null";
			bool result=false;

			for (int i = 0; i < osLangs.Length; i++)
				if ( LevelVersionParser.parseOsLang(osLangs[i], osLang) ) {
						result=true;
						break;
					}
			
			logger.Logger.Log(Log.Level.Info, "osLangs: "+ArrayToString(osLangs)+" osLang: "+ osLang+ " result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of national OS Languages contained in the descriptor against the host national OS Language information.
		/// </summary>
		/// <param name="osLangs">array of Strings containing desired values.</param>
		/// <returns>True if the OS national Languages match the current host Configuraton</returns>
		public bool EvalOsNLangs(string[] osLangs)
		{
			string osLang = EnvironmentManager.Instance.NLSOSNLang;
			if( osLang==null )
				osLang="null";
			else
				osLang=osLang.Trim();
			bool result=false;

			for (int i = 0; i < osLangs.Length; i++)
				if ( String.Compare(osLangs[i].Trim(), osLang, true)==0 ) {
						result=true;
						break;
					}
			logger.Logger.Log(Log.Level.Info, "osLangs: "+ArrayToString(osLangs)+" osNLang: "+ osLang+ " result: "+ result);
			return result;
		}

			/// <summary>
		/// Evaluates an applicability for a set of PnPIDS. Matches a user specified string against every element in the scanned string.
		/// </summary>
		/// <param name="pnpIDs">The required pnpIDs.</param>
		/// <returns>True if one of the host PNP ids is equal to any one of the supplied values.</returns>
		public bool EvalPnPID(string[] pnpIDs)
		{
			bool result=false;
			for (int i = 0; i < pnpIDs.Length; i++)
				if ( EvalPnPID(pnpIDs[i]) ) {
						result =true;
						break;
				}
			logger.Logger.Log(Log.Level.Info, " result: "+ result);
			return result;
		}
		
		private bool EvalPnPID(string pnpID)
		{
			// A fixed en-US culture makes the lowercasing independent of the user's regional
			// settings.
			System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(US_CULTURE, false);
			string[] pNPIDs = parser.PnPIDs;
			string lookingFor = pnpID.ToLower(culture).Trim();
			bool result = false;
			for (int i =0; i < pNPIDs.Length; i++){
				// This is a prefix match, so a descriptor ID matches any host ID that starts with
				// it. For example, "pci\ven_8086" matches every device of that vendor.
				if( pNPIDs[i].ToLower(culture).Trim().StartsWith(lookingFor) ) {
					result=true;
					logger.Logger.Log(Log.Level.Info, "pnpID: "+ pnpID + " match " + pNPIDs[i]);
					break;
				}
			}
			logger.Logger.Log(Log.Level.Info, "Result for "+ pnpID + " = " + result);
			
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set for supportedSystems contained in the descriptor against the host configuration.
		/// </summary>
		/// <param name="systems">array of Strings containing desired values.</param>
		/// <returns>True if the pnp ids match the current host Configuraton</returns>
		public bool EvalSupportedSystems(string[] systems)
		{
			// The machine type model comes from the environment manager, not from the parser given
			// to this instance.
			string system = EnvironmentManager.Instance.MTM;
			bool result=false;
			for (int i = 0; i < systems.Length; i++)
				if ( LevelVersionParser.parseSypportedSystems(systems[i], system) ) {
						result=true;
						break;
				}
			logger.Logger.Log(Log.Level.Info, "systems: "+ ArrayToString(systems)+" system: "+ system+ " result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of system vendors contained in the descriptor against the host manufacturer of the system
		/// found in the Egather data.
		/// </summary>
		/// <param name="vendors">array of Strings containing desired values.</param>
		/// <returns>True if the system vendors names match the current host Configuraton</returns>
		public bool EvalSystemVendor(string[] vendors)
		{
			// The vendor uses the level pattern syntax, so wildcards in the descriptor apply.
			string vendor = parser.SystemVendor;
			bool result=false;
			for (int i = 0; i < vendors.Length; i++)
				if ( LevelVersionParser.parseLevel(vendors[i], vendor) ) {
						result=true;
						break;
				}
			logger.Logger.Log(Log.Level.Info, "vendors: "+ArrayToString(vendors)+" vendor: "+ vendor+ " result: "+ result);
			return result;
		}
		
		/// <summary>
		/// Evaluates an applicability for a set of system CPUs contained in the descriptor against the host CPU information
		/// found in the Egather data.
		/// </summary>
		/// <param name="cpus">array of Strings containing desired values.</param>
		/// <returns>True if the CPUs names match the current host Configuraton</returns>
		public bool EvalCPU(string[] cpus)
		{
			string CPU = parser.CPU;
			// When the host CPU is unknown, no CPU rule can match.
			if (CPU == null)
				return false;
			bool result = false;
			for (int i = 0; i < cpus.Length; i++) {
				// The CPU must match a whole entry, ignoring case and surrounding spaces.
				if (StringUtilities.Compare(CPU.Trim(), cpus[i].Trim(), true)) {
					result = true;
					break;
				}
			}
			return result;
		}
		
		private static void Main()
		{
			EgatherParser eg = EgatherManager.Egather;
			EgatherDetectionMethods rh = new EgatherDetectionMethods(eg);
			Console.WriteLine(rh.EvalOs(new string[] {"*"}));
			Console.WriteLine(rh.EvalOs(new string[] {"WXP-PRO.SP2"}));
			Console.WriteLine(rh.EvalOs(new string[] {"WXP-HOME.SP1"}));
			Console.WriteLine(rh.EvalOs(new string[] {"WXP-PRO.*"}));
			Console.WriteLine(rh.EvalOs(new string[] {"*.SP1"}));
			Console.WriteLine(rh.EvalOs(new string[] {"*.SP2"}));
			Console.WriteLine(rh.EvalOs(new string[] {"*.*"}));
			Console.WriteLine(rh.EvalSystemVendor(new string[] {"IBM"}));
		}		
		
		private const string US_CULTURE = "en-US";
		
		/// <summary>
		/// Separator for the host BIOS and driver dates, which arrive as month/day/year.
		/// </summary>
		private static readonly char[] DATE_SEPARATOR = new char[]{'/'};

		private static RendavanLogger logger = RendavanLogger.Instance;

		private EgatherParser parser = null;
	}
}
