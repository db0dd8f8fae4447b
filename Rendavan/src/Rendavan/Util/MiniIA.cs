/*
 * Reports facts about the local machine and its Windows install through WMI queries and the
 * runtime's OS version: the computer model and a four-character prefix of it, a Windows release
 * name, the OS language as a three-letter Windows name, and short language codes from three enum
 * tables. Results go into static fields shared by all callers, and most getters re-run their query
 * on every read, while MT reuses what an MTM read stored. Most failed queries print to the console
 * and yield the text "Invalid".
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Management;
using Telrevex.Util;

namespace Rendavan.Util
{
	/// <summary>
	/// Summary description for MiniIA.
	/// </summary>
	public class MiniIA
	{
		// Attributes
		private static string mtm;
		/// <summary>
		/// Set only by GetMTM, and only when the model text is longer than five characters;
		/// otherwise it keeps whatever an earlier call stored.
		/// </summary>
		private static string mt;	
		private static string os;
		private static string osLang;
		private static int productType;
		
		// Constants
		private static string WIN2K = "Windows 2000";
		private static string WIN2003 = "Windows 2003";
		private static string WINXP = "Windows XP";
		private static string WINVISTA = "Windows Vista";
		private static string WIN2008 = "Windows 2008";
		private static string WIN7 = "Windows 7";
        private static string WIN8 = "Windows 8";
		private static string INVALID = "Invalid";
		private static int WORKSTATION = 1;
		private static int SERVER = 3;
		

		// Properties
		public static string MTM
		{ 
			get
			{ 
				GetMTM();
				return mtm;
			}
		}

		
		public static string MT
		{ 
			get
			{ 
                // Queries WMI only when no model has been read yet, so after one MTM read this
                // returns the stored prefix with no new query; if that model was five characters
                // or shorter, mt may still be null.
                if ((mtm == null) || (mtm == (string.Empty))) GetMTM();
				return mt;
			}
		}

		public static string OS
		{
			get
			{
				GetOS();
				return os;
			}
		}

		public static string OSLanguage
		{
			get
			{
				GetOSLanguage();
				return osLang;
			}
		}

		public static string NLSLanguage
		{
			get
			{
				return GetNLSLanguage();
			}
		}

		public static string LPSLanguage
		{
			get
			{
				return GetLPSLanguage();
			}
		}

		public static string QuestLanguage
		{
			get
			{
				return GetQuestLanguage();
			}
		}

		// Workers
		private static string GetNLSLanguage()
		{
			int lcid = GetOSLanguageID();
			if (lcid == -1) return INVALID;
			
			// Each enum name ends in decimal language ID digits, and the first name in declaration
			// order that contains the ID's digits wins, returning the text before its first
			// underscore. For example an ID of 1031 matches DE_DEU_1031 and yields "DE", while an
			// ID found in no name falls through to "EN".
			string[] languages = Enum.GetNames(typeof(NLSLanguageList));
			foreach (string s in languages)
				if (s.IndexOf(lcid.ToString())>-1)
				{
					string[] parts = s.Split('_');
					return parts[0];
				}
			
			return "EN";
		}

		private static string GetLPSLanguage()
		{
			int lcid = GetOSLanguageID();
			if (lcid == -1) return INVALID;
			
			// Same lookup against the LPS table, where 1045 gives EN through EN_PLK_1045.
			string[] languages = Enum.GetNames(typeof(LPSLanguageList));
			foreach (string s in languages)
				if (s.IndexOf(lcid.ToString())>-1)
				{
					string[] parts = s.Split('_');
					return parts[0];
				}
			
			return "EN";
		}

		private static string GetQuestLanguage()
		{
			int lcid = GetOSLanguageID();
			if (lcid == -1) return INVALID;
			
			// Same lookup against the Quest table, where 1049 gives RU, unlike EN_RUS_1049 in the
			// NLS table.
			string[] languages = Enum.GetNames(typeof(QuestLanguageList));
			foreach (string s in languages)
				if (s.IndexOf(lcid.ToString())>-1)
				{
					string[] parts = s.Split('_');
					return parts[0];
				}
			
			return "EN";
		}

		private static void GetMTM()
		{
			// 1. We use WMI for now.
			try
			{
				ManagementObjectSearcher query = 
					new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem"); 
				// With several rows, the last row's Model wins. A model such as "ABCD1234" gives
				// mt "ABCD". A null Model makes the Length test throw, and the catch then sets
				// both fields to Invalid.
				foreach (ManagementObject computerSystem in query.Get()) 
				{ 
					mtm = computerSystem["Model"] as string;
					if(mtm.Length > 5)
						mt = mtm.Substring(0, 4);				
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occurred while querying for MTM: " + e.Message);
				mtm = INVALID;
				mt = INVALID;
			}
		}

		private static void GetOS()
		{			
			try
			{
				// Runs first because the 5.2 and 6.0 branches read productType. Unlisted version
				// pairs, and a product type other than 1 or 3 at 5.2 or 6.0, leave os at its
				// previous value, null on first use. A ManagementException there is caught inside
				// and sets productType to 0; any other exception lands below and makes os Invalid.
				GetProductDescription();
				if ((System.Environment.OSVersion.Version.Major==5) && (System.Environment.OSVersion.Version.Minor==0))
					os = WIN2K;
				else if ((System.Environment.OSVersion.Version.Major==5) && (System.Environment.OSVersion.Version.Minor==1))
					os = WINXP;
				else if ((System.Environment.OSVersion.Version.Major==5) && (System.Environment.OSVersion.Version.Minor==2))
				{
					if (productType == WORKSTATION) os = WINXP;
					else if (productType == SERVER) os = WIN2003;
				}
				else if ((System.Environment.OSVersion.Version.Major==6) && (System.Environment.OSVersion.Version.Minor==0))
				{
					if (productType == WORKSTATION) os = WINVISTA;
					else if (productType == SERVER) os = WIN2008;
				}
				else if ((System.Environment.OSVersion.Version.Major==6) && (System.Environment.OSVersion.Version.Minor==1))
					os = WIN7;
                else if ((System.Environment.OSVersion.Version.Major == 6) && (System.Environment.OSVersion.Version.Minor == 2))
                    os = WIN8;
			}
			catch (Exception e)
			{
				Console.WriteLine("An error occurred while querying for OS: " + e.Message);
				os = INVALID;
			}
		}
		
		private static void GetOSLanguage()
		{			
			int lcid = GetOSLanguageID();
			if (lcid == -1) osLang = INVALID;
			else
			{
				// The CultureInfo constructor throws for an ID the runtime doesn't support, and
				// nothing here catches it, so it reaches the OSLanguage caller.
				CultureInfo culture = new CultureInfo(lcid);
				osLang = culture.ThreeLetterWindowsLanguageName;
			}
		}
		
		private static int GetOSLanguageID()
		{
			int lcid = -1;
			try
			{
				ManagementObjectSearcher query = 
					new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem"); 
				// Only the last row's value is kept, and with no rows lcid stays -1. A null or
				// non-numeric value throws, and the catch turns it into -1, which callers map to
				// Invalid.
				foreach (ManagementObject operatingSystem in query.Get()) 
					lcid = int.Parse(operatingSystem["OSLanguage"].ToString());
			}
			catch (Exception e)
			{
				lcid = -1;
				Console.WriteLine("An error occurred while querying for OS Language: " + e.Message);
			}
			return lcid;
		}


		private static void GetProductDescription()
		{			
			try
			{
				ManagementObjectSearcher query = 
					new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem"); 
				foreach (ManagementObject operatingSystem in query.Get()) 
				{
					//<Workstation Description=1,  Domain Controller=2, Server=3>
					productType = int.Parse(operatingSystem["ProductType"].ToString());
				}
			}
			catch (ManagementException e)
			{
				Console.WriteLine("An error occurred while querying for WMI data: " + e.Message);
				productType = 0;
			}
		}

#region Language mapping

		/// <summary>
		/// Only the prefix before the first underscore and the trailing ID digits are read, by
		/// GetLPSLanguage's substring match.
		/// </summary>
		private enum LPSLanguageList {
	              EN_BGR_1026,   
	              EN_ROM_1048,
	              EN_SKY_1051,
	              EN_THA_1054,
	              EN_UKR_1058,
	              EN_SLV_1060,
	              EN_ETI_1061,
	              EN_LVI_1062,
	              EN_LTH_1063,
	              EN_SRL_2074,
	              EN_HRB_4122,
	              CHT_CHT_1028,
	              CHT_CHT_3076,
	              CHS_CHS_2052,
	              PTG_PTG_2070,
	              PTB_PTB_1046, 
	              AR_ARA_1025,
	              DA_DAN_1030, 
	              DE_DEU_1031,
	              EN_ENU_1033, 
	              FI_FIN_1035, 
	              FR_FRA_1036, 
	              IT_ITA_1040, 
	              JP_JPN_1041,
	              KO_KOR_1042,
	              NL_NLD_1043, 
	              NO_NOR_1044, 
	              ES_ESN_3082,
	              CS_CSY_1029,
	              EL_ELL_1032,
	              HE_HEB_1037,
	              HU_HUN_1038,
	              EN_PLK_1045,
	              RU_RUS_1049,
	              SV_SVE_1053,
	              TR_TRK_1055
		}

		private enum NLSLanguageList {
	              EN_BGR_1026,
	              EN_ELL_1032,  
	              EN_HEB_1037,  
	              EN_HUN_1038,  
	              EN_PLK_1045,  
	              EN_ROM_1048,
	              EN_SKY_1051,
	              EN_THA_1054,
	              EN_TRK_1055,  
	              EN_UKR_1058,
	              EN_SLV_1060,
	              EN_ETI_1061,
	              EN_LVI_1062,
	              EN_LTH_1063,
	              EN_SRL_2074,
	              EN_HRB_4122,
	              EN_CSY_1029,
	              EN_SVE_1053,
	              EN_RUS_1049,
	              CHT_CHT_1028,
	              CHT_CHT_3076,
	              CHS_CHS_2052,
	              PT_PTG_2070,
	              PT_PTB_1046,
	              AR_ARA_1025,
	              DA_DAN_1030,
	              DE_DEU_1031,
	              EN_ENU_1033,
	              FI_FIN_1035,
	              FR_FRA_1036,
	              IT_ITA_1040,
	              JP_JPN_1041,
	              KO_KOR_1042,
	              NL_NLD_1043,
	              NO_NOR_1044,
	              ES_ESN_3082
		}

		private enum QuestLanguageList {
	              EN_BGR_1026,
	              EN_ELL_1032,  
	              EN_HEB_1037,  
	              EN_HUN_1038,  
	              EN_PLK_1045,  
	              EN_ROM_1048,
	              EN_SKY_1051,
	              EN_THA_1054,
	              EN_TRK_1055,  
	              EN_UKR_1058,
	              EN_SLV_1060,
	              EN_ETI_1061,
	              EN_LVI_1062,
	              EN_LTH_1063,
	              EN_SRL_2074,
	              EN_HRB_4122,
	              EN_CSY_1029,
	              EN_SVE_1053,
	              CHT_CHT_1028,
	              CHT_CHT_3076,
	              CHS_CHS_2052,
	              PT_PTG_2070,
	              PT_PTB_1046,
	              AR_ARA_1025,
	              DA_DAN_1030,
	              DE_DEU_1031,
	              EN_ENU_1033,
	              FI_FIN_1035,
	              FR_FRA_1036,
	              IT_ITA_1040,
	              JP_JPN_1041,
	              KO_KOR_1042,
	              NL_NLD_1043,
	              NO_NOR_1044,
	              ES_ESN_3082,
	              RU_RUS_1049
		}

		/// <summary>
		/// Writes MappingInterface.xml into the current working directory, creating or overwriting
		/// it, with one Language element per culture the runtime lists, holding its English name,
		/// decimal and hex LCID, three-letter name and chosen LPS code.
		/// </summary>
		private static void GenerateMappingInterface()
		{
			// Supported LPS List. Needs to remain synched with Language Implementation Model
			string[] lpsLanguageList = new string[]
			{
				"EN",
	            "FR",
				"IT", 
				"DE",
				"ES",
				"NO",
				"SV",
				"FI",
				"DA",
				"NL",
				"PTB",
				"PTG",
				"AR",
				"CS",
				"EL",
				"HE",
				"HU",
				"PL",
				"RU",
				"TR",
				"JP",
				"KO",
				"CHS",
				"CHT"
			};

			CultureInfo[] cinfo = CultureInfo.GetCultures(CultureTypes.AllCultures);
			ArrayList lpsList = new ArrayList();
			lpsList.AddRange(lpsLanguageList);
			
			StreamWriter streamWriter = new StreamWriter("MappingInterface.xml");
			streamWriter.WriteLine("<Languages>");
			foreach (CultureInfo c in cinfo)
			{
				string TLA = c.ThreeLetterWindowsLanguageName.ToUpper();
				string strippedTLA = TLA.Substring(0, 2).ToUpper();
				string modTLA = TLA.Substring(0, 2).ToUpper();
				int LCID = c.LCID;
				string LPS;
				// The code is picked in order: the first two letters of the three-letter name if
				// listed, then the LCIDs mapped to CHT or CHS, then PTB or PTG taken whole, else
				// EN. For example "FRA" gives FR, while "PTB" strips to PT, which is not listed,
				// and reaches the PTB branch.
				if (lpsList.Contains(strippedTLA)) LPS = strippedTLA;
				else if ( (LCID == 0x0404) || (LCID == 0x0C04) || (LCID == 0x1404) )
					LPS = "CHT";
				else if ((LCID == 0x0804) || (LCID == 0x1004))
					LPS = "CHS"; 
				else if (TLA == "PTB") LPS = TLA;
				else if (TLA == "PTG") LPS = TLA;
				else LPS = "EN";

				streamWriter.WriteLine("<Language>");
				streamWriter.WriteLine("<EnglishName>" + c.EnglishName + "</EnglishName>");
				streamWriter.WriteLine("<LCID>" + c.LCID + "</LCID>");
				streamWriter.WriteLine("<LCIDHex>0x" + c.LCID.ToString("X") + "</LCIDHex>");
				streamWriter.WriteLine("<TLA>" + TLA + "</TLA>");
				streamWriter.WriteLine("<StrippedTLA>" + strippedTLA + "</StrippedTLA>");
				streamWriter.WriteLine("<ModTLA>" + modTLA + "</ModTLA>");
				streamWriter.WriteLine("<LPS>" + LPS + "</LPS>");
				streamWriter.WriteLine("</Language>");
			}
			streamWriter.WriteLine("</Languages>");
			streamWriter.Flush();
			streamWriter.Close();
		}
		
		#endregion

	}
}
