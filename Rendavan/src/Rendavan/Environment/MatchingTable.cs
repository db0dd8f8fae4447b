/*
 * Holds a static table of registry-backed settings as four parallel lists, where index i in each
 * list describes one setting. CreateMappingTable, or Table, which calls it, fills the lists
 * through AddItem and must run before GetLevel or WriteOrNot. Until then, GetLevel changes nothing
 * and WriteOrNot returns false. GetLevel records a level from 1 to 6 from the registry location
 * where a value was found, and WriteOrNot reports a setting as writable while its level is 3 or
 * less. Name and path comparisons are trimmed and case-insensitive, and a second fill appends
 * duplicates that lookups never reach, because they stop at the first match.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace Rendavan.Environment
{
	public class MatchingTable
	{
		/// <summary>
		/// KeyName, VariableName, KeyLevel and KeyPath must stay the same length, because every
		/// lookup uses one index across them.
		/// </summary>
		static ArrayList KeyName = new ArrayList ();
		static ArrayList VariableName = new ArrayList ();
		static ArrayList KeyLevel = new ArrayList ();
		static ArrayList KeyPath = new ArrayList ();

		public static void Table ()
		{
			CreateMappingTable ();
		}
		
		public static void AddItem (string variablename, 
									string keyname, 
									string keypath,
									int keylevel )
		{
			// Trim is called on each string, so a null name or path throws a
			// NullReferenceException.
			VariableName.Add (variablename.Trim ());
			KeyName.Add (keyname.Trim ());
			KeyLevel.Add (keylevel);
			KeyPath.Add (keypath.Trim ());
		}
		
		//# <Variable Name>    <KeyName in Registry>            <KeyPath in Registry>                        <Initial Level>
		public static void CreateMappingTable ()
		{
			// Every entry starts at level 0, which WriteOrNot treats as writable.
			AddItem ("askBeforeClosing", 			"askBeforeClosing", 		"UserSettings\\General", 0 );
			AddItem ("displayInformationScreen",    "displayInformationScreen", 			"UserSettings\\General", 0 );
			AddItem ("displayLicenseNotice",        "displayLicenseNotice",				 "UserSettings\\General", 0 );
			AddItem ("displayLicenseNoticeSU",      "displayLicenseNoticeSU",				 "UserSettings\\General", 0 );
			AddItem ("IgnoreRMLicCRCSize",          "IgnoreRMLicCRCSize",                  "UserSettings\\General", 0 );
			// Adds twenty entries, RepositoryLocation1 through RepositoryLocation20.
			for( int i = 1; i <= 20; i ++)
			{
				AddItem ("RepositoryLocation"+i,        "RepositoryLocation"+i,				  "UserSettings\\General", 0 );
			}
			AddItem ("uNCMaxAttempts",              "uNCMaxAttempts",						  "UserSettings\\General", 0 );
			AddItem ("debugEnable",                 "debugEnable",							  "UserSettings\\General", 0 );
			// Here the variable name and registry name differ, and lookups match only on KeyName,
			// never on VariableName.
			AddItem ("extras",                      "ExtrasTab",                           "UserSettings\\General", 0 );
			AddItem ("ignoreLocalLicense",          "IgnoreLocalLicense",                  "UserSettings\\General", 0 );
			AddItem ("ContentMode",                 "ContentMode",						  "UserSettings\\General", 0 );
			AddItem ("notifyInterval",              "NotifyInterval",                      "UserSettings\\General", 0 );

			AddItem ("user",                        "user",								  "UserSettings\\Connection", 0 );
			AddItem ("password",                    "password",                         "UserSettings\\Connection", 0 );
			AddItem ("cSMaxAttempts",               "cSMaxAttempts",                       "UserSettings\\Connection", 0 );

			AddItem ("schedulerAbility",            "schedulerAbility",                     "UserSettings\\Scheduler", 0);
			AddItem ("schedulerLock",               "schedulerLock",                        "UserSettings\\Scheduler", 0);
			AddItem ("schedulerSearchMode",         "SearchMode",                           "UserSettings\\Scheduler", 0);
			AddItem ("schedulerNotifyOptions",      "NotifyOptions",                        "UserSettings\\Scheduler", 0);
			AddItem ("schedulerFrecuency",          "Frequency",                            "UserSettings\\Scheduler", 0);
			AddItem ("schedulerRunOn",              "RunOn",                                "UserSettings\\Scheduler", 0);
			AddItem ("schedulerRunAt",              "RunAt",                                "UserSettings\\Scheduler", 0);

			AddItem ("liveFeed",                    "LiveFeed",                             "UCSettings\\Billboard", 0 );
			
			// The name "blocksize" is also used under HTTPSHelloSettings, so a field name alone is
			// ambiguous, and GetLevel and WriteOrNot also require the key to end with the entry's
			// path.
			AddItem ("localRepositoryBlockSize",    "blocksize",							  "UCSettings\\localRepository", 0 );
			
			AddItem ("disable",                     "disable",								  "UCSettings\\general", 0 );
			AddItem ("activeLanguage",              "activelanguage",                      "UCSettings\\RunTime", 0 );
			AddItem ("recoveryFlag",                "recoveryFlag",						  "UCSettings\\general", 0 );
			AddItem ("clientLevel",                 "ClientLevel",							  "UCSettings\\general", 0 );
			AddItem ("contactQuest",                "contactQuest",						  "UCSettings\\general", 0 );
			AddItem ("helloClientLevel",            "helloClientLevel",                    "UCSettings\\general", 0 );
			
			AddItem ("questTemporarilyUnavailable", "questTemporarilyUnavailable",	          "UCSettings\\Connection", 0 );
			AddItem ("questRetryAfter",             "questRetryAfter",					  "UCSettings\\Connection", 0 );
			AddItem ("questUnavailableStartTime",   "questUnavailableStartTime",		          "UCSettings\\Connection", 0 );
			// This path includes the domains subkey, so only a key ending in Connection\domains
			// matches this entry.
			AddItem ("domains",                     "domain",				          "UCSettings\\Connection\\domains", 0 ); 			
			AddItem ("selectionServer",             "selectionserver",                     "UCSettings\\Connection", 0 );
			
			AddItem ("loggerFileName",              "filename",                            "UCSettings\\log", 0 );
			AddItem ("loggerLevel",                 "level",                               "UCSettings\\log", 0 );
			
			AddItem ("installed",                   "installed",                           "UCSettings\\Scheduler", 0 );
			AddItem ("path",                        "path",                                "UCSettings\\Scheduler", 0 );

			AddItem ("hTTPSPackageBlockSize",       "BlockSize",                            "UCSettings\\HTTPSPackageSettings", 0 );
			AddItem ("hTTPSPackageRetryLimit",      "RetryLimit",                           "UCSettings\\HTTPSPackageSettings", 0 );
			AddItem ("hTTPSPackageRetryWaitTime",   "RetryWaitTime",                        "UCSettings\\HTTPSPackageSettings", 0 );
			AddItem ("hTTPSPackageServerName",      "ServerName",                           "UCSettings\\HTTPSPackageSettings", 0 );
			// "domains" appears under both HTTPSPackageSettings and HTTPSHelloSettings, and only
			// the path suffix separates them.
			AddItem ("hTTPSPackageDomains",			"domains",								  "UCSettings\\HTTPSPackageSettings", 0 );

			AddItem ("hTTPSHelloBlockSize",         "blocksize",                            "UCSettings\\HTTPSHelloSettings", 0 );
			AddItem ("hTTPSHelloRetryLimit",        "retrylimit",                           "UCSettings\\HTTPSHelloSettings", 0 );
			AddItem ("hTTPSHelloRetryWaitTime",     "RetryWaitTime",                        "UCSettings\\HTTPSHelloSettings", 0 );
			AddItem ("hTTPSHelloMaxRedirects",      "MaxRedirects",                         "UCSettings\\HTTPSHelloSettings", 0 );
			AddItem ("hTTPSHelloServerName",        "ServerName",                           "UCSettings\\HTTPSHelloSettings", 0 );
			AddItem ("hTTPSHelloDomains",			"domains",								  "UCSettings\\HTTPSHelloSettings", 0 );

			AddItem("invokeStyle",					"invokeStyle",								"UCSettings\\Runtime", 0);
			AddItem("mTM",							"mTM",								"UCSettings\\Runtime", 0);
			AddItem("nLSOS",						"nLSOS",								"UCSettings\\Runtime", 0);
			AddItem("qOS",							"qOS",								"UCSettings\\Runtime", 0);
			AddItem("nLSOSLang",					"nLSOSLang",								"UCSettings\\Runtime", 0);
			AddItem("qOSLang",						"qOSLang",								"UCSettings\\Runtime", 0);
			AddItem("vendor",						"vendor",								"UCSettings\\Runtime", 0);
			AddItem("helpFileName",					"helpFileName",								"UCSettings\\Runtime", 0);
			AddItem("valid_TimeSpan",				"valid_TimeSpan",							"UCSettings\\DeferredPackages", 0);
		}

		
		/// <summary>
		/// Returns the index of the first entry whose KeyName matches, ignoring case and
		/// surrounding spaces. When nothing matches, it returns KeyName.Count, so a caller must
		/// check the result before indexing. Because the path is ignored, "blocksize" finds the
		/// localRepository entry ahead of the HTTPSHelloSettings one.
		/// </summary>
		public int GetIndexOf (string key)
		{
			int i = 0;
			for ( ; i < KeyName.Count; i++)
			{
				if (KeyName[i].ToString ().Trim ().ToLower () == key.Trim().ToLower ())
					break;
			}
			return i;
		}

		/// <summary>
		/// Finds entries whose KeyName equals field and whose KeyPath ends the key, then sets the
		/// level from the start of root\key. The loop breaks only when a prefix matches, so a key
		/// under none of the six prefixes leaves every level unchanged. Any exception is shown in a
		/// message box instead of reaching the caller.
		/// </summary>
		public static void GetLevel(string root, string key, string field)
		{
			try
			{
				int i = 0;
				for ( i = 0; i < KeyName.Count; i++)
				{ 

					if ((((KeyName[i].ToString ().Trim ().ToLower () == field.Trim().ToLower ())&&(key.Trim().ToLower().EndsWith(KeyPath[i].ToString ().Trim ().ToLower ()))))) 					
					{
						// Both sides are lowercased, so the prefix test is case-insensitive.
						// Example: root "HKEY_LOCAL_MACHINE" with key "Software\Evritra\System
						// Update\UCSettings\log" gives level 3.
						string reg = root.ToLower ().Trim () + "\\" + key.ToLower ().Trim ();
						// A User Defaults subkey is tested before the key that holds it.
						if (reg.StartsWith ("HKEY_LOCAL_MACHINE\\Software\\Policies\\Evritra\\System Update\\User Defaults".ToLower ().Trim ()))
						{
							KeyLevel[i] = 4;
							break;
						}
						else if (reg.StartsWith ("HKEY_LOCAL_MACHINE\\Software\\Policies\\Evritra\\System Update".ToLower ().Trim ()))
						{
							// Policy locations get levels 4 to 6, all above the limit of 3 that
							// WriteOrNot allows.
							KeyLevel[i] = 6;
							break;
						}
						else if (reg.StartsWith ("HKEY_CURRENT_USER\\Software\\Policies\\Evritra\\System Update".ToLower ().Trim ()))
						{
							// Current-user policy sits at 5, between the machine policy defaults
							// (4) and machine policy (6).
							KeyLevel[i] = 5;
							break;
						}
						else if (reg.StartsWith ("HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update\\User Defaults".ToLower ().Trim ()))
						{
							// Non-policy locations get levels 1 to 3, so settings found only there
							// stay writable.
							KeyLevel[i] = 1;
							break;
						}
						else if (reg.StartsWith ("HKEY_LOCAL_MACHINE\\Software\\Evritra\\System Update".ToLower ().Trim ()))
						{
							KeyLevel[i] = 3;
							break;
						}
						else if (reg.StartsWith ("HKEY_CURRENT_USER\\Software\\Evritra\\System Update".ToLower ().Trim ()))
						{
							// A root passed in another form, such as an abbreviation, matches no
							// prefix here.
							KeyLevel[i] = 2;
							break;
						}
					}
				}
			}
			catch (Exception exc)
			{
				// The error is only displayed, and the method still returns normally.
				MessageBox.Show (exc.Message);
			}
		}

		/// <summary>
		/// Uses the same field-and-path match as GetLevel but stops at the first such entry,
		/// whatever its level. If no entry matches, it returns false. For example, an entry still
		/// at 0 gives true, and after GetLevel stores 6 it gives false.
		/// </summary>
		public static bool WriteOrNot(string root, string key, string field)
		{
			int i = 0;
			bool writable = false;
		
			for ( i = 0; i < KeyName.Count; i++)
			{ 
                if ((((KeyName[i].ToString ().Trim ().ToLower () == field.Trim().ToLower ())&&(key.Trim().ToLower().EndsWith(KeyPath[i].ToString ().Trim ().ToLower ()))))) 
				{
					// The boxed level is converted through its decimal string, and a level of 3
					// still counts as writable.
					if (Convert.ToInt32 (KeyLevel[i].ToString (), 10) <= 3) 
						writable = true;
					else 
						writable = false;
					break;
				}
			}
			return writable;
		}
	}
}
