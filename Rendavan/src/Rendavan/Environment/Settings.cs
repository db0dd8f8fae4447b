/*
 * Loads and saves installer settings kept as a UTF-16 XML file in the application directory, and
 * reads and writes Windows registry values. The static _settings table drives the XML side. Each
 * entry pairs a key for the caller's Hashtable with an element name and a default. GetSettings
 * fills the Hashtable through ParseDocument and GetElementsList, and SetSettings writes values
 * back under the same element names. The registry readers query through the Wow64 helpers, first
 * after DisableRedirection and then again after EnableRedirection. The writers use Microsoft.Win32
 * keys resolved by getRegistryKey. getRegistryValueSZ and getRegistryValueSZM keep their results
 * in the static val and values fields, which each call overwrites.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using Rendavan.Util;
using Rendavan.Util.Log;
using Microsoft.Win32;

namespace Rendavan.Environment
{
    public class Settings
    {
        // read XML file: CURRENT_DIRECTORY/ThinInstaller.exe.configuration
        private static string CURRENT_DIRECTORY = InfoUtilities.ApplicationDirectory;
        private static string pathOfXML = CURRENT_DIRECTORY + "\\ThinInstaller.exe.configuration";
        private static RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Rebuilt by each ParseDocument call from the element names of _settings, in table order.
        /// </summary>
        private static string[] configElements;
        /// <summary>
        /// Shared results of the string registry readers; a later call replaces whatever an earlier
        /// one left here.
        /// </summary>
        private static string[] values;
        private static string val = "";

        /// <summary>
        /// Order matters: ParseDocument matches the nodes it finds to entries by index, so an
        /// entry's position ties its element name, its default and its ValueSet together. Each
        /// entry gives the Hashtable key, the XML element name, and the default used when the
        /// element is absent or empty; for example, BlockSize falls back to "4096".
        /// </summary>
        protected static KeySetting[] _settings = {
				               new KeySetting(
                                   EnviromentSettingName.LanguageOverride,
                                   "LanguageOverride",
                                   ""),
                               new KeySetting(
                                   EnviromentSettingName.LocalRepositoryBlockSize,
                                   "BlockSize",
                                   "4096"),
                               new KeySetting(
                                   EnviromentSettingName.AskBeforeClosing,
                                   "AskBeforeClosing",
                                   "NO"),
                               new KeySetting(
                                   EnviromentSettingName.DisplayLicenseNotice,
                                   "DisplayLicenseNotice",
                                   "NO"),
                               new KeySetting(
                                   EnviromentSettingName.IgnoreLocalLicense,
                                   "IgnoreLocalLicense",
                                   "YES"),
                               new KeySetting(
                                   EnviromentSettingName.IgnoreRMLicCRCSize,
                                   "IgnoreRMLicCRCSize",
                                   "YES"),
                               new KeySetting(
                                   EnviromentSettingName.DebugEnable,
                                   "DebugEnable",
                                   "NO"),
                               new KeySetting(
                                   EnviromentSettingName.ContentMode,
                                   "ContentMode",
                                   "Active"),
                               new KeySetting(
                                   EnviromentSettingName.RepositoryPath,
                                   "RepositoryPath",
                                   string.Empty),
                               new KeySetting(
                                   EnviromentSettingName.LogPath,
                                   "LogPath",
                                   string.Empty)

				       };


        public Settings()
        {
        }

        /// <summary>
        /// Writes the settings back to ThinInstaller.exe.configuration in the form ParseDocument
        /// reads: UTF-16, one element per setting under the root; other elements are kept.
        /// </summary>
        public static void SetSettings(System.Collections.Hashtable settings)
        {
            // Loading the existing file first keeps any elements that are not in _settings. If the
            // file is missing, a new document with a configuration root is built instead.
            XmlDocument m_xmld = new XmlDocument();
            if (File.Exists(pathOfXML))
            {
                // Read as UTF-16 to match the encoding used by the writer below and by
                // ParseDocument.
                System.IO.TextReader readFile = new StreamReader(pathOfXML, System.Text.Encoding.Unicode);
                m_xmld.LoadXml(readFile.ReadToEnd());
                readFile.Close();
            }
            if (m_xmld.DocumentElement == null)
                m_xmld.AppendChild(m_xmld.CreateElement("configuration"));
            for (int i = 0; i < _settings.Length; i++)
            {
                // The indexer returns the first child element with this name, so an existing
                // element is updated in place and only missing ones are appended.
                XmlNode node = m_xmld.DocumentElement[_settings[i]._node];
                if (node == null)
                    node = m_xmld.DocumentElement.AppendChild(m_xmld.CreateElement(_settings[i]._node));
                // The Hashtable is looked up by the same key GetSettings uses. The stored value
                // must be a string, or the cast throws InvalidCastException.
                node.InnerText = (string)settings[_settings[i]._name];
            }
            // Saves over the same path in UTF-16 with indentation. The reader above was closed
            // first, so the file can be rewritten.
            XmlTextWriter writer = new XmlTextWriter(pathOfXML, System.Text.Encoding.Unicode);
            writer.Formatting = Formatting.Indented;
            m_xmld.Save(writer);
            writer.Close();
        }

        /// <summary>
        /// Fill the Hashtable with the settings read from ThinInstaller.exe.configuration,
        /// or with the default values when the file does not exist
        /// </summary>
        public static void GetSettings(System.Collections.Hashtable settings)
        {

            // ParseDocument returns false only when the file is missing; then every entry gets its
            // default. Hashtable.Add throws on a key already present, so the table passed in must
            // not hold these keys yet, and calling this twice on the same table fails.
            if (!ParseDocument(pathOfXML))
            {
                for (int i = 0; i < _settings.Length; i++)
                {
                    settings.Add(_settings[i]._name, _settings[i]._default);
                }
            }
            else
            {
                for (int i = 0; i < _settings.Length; i++)
                {
                    // ValueSet holds what ParseDocument stored, already defaulted for missing or
                    // empty elements.
                    settings.Add(_settings[i]._name, _settings[i].ValueSet);
                }
            }
        }

        /// <summary>
        /// If the document exists it is parsed and the values of the settings are stored
        /// </summary>
        /// <param name="nodeString"> Path of the configuaration file </param>
        /// 
        private static bool ParseDocument(string nodeString)
        {
            XmlNode[] xmlList;
            // Check if the file is exist di not
            if (!File.Exists(pathOfXML))
            {
                // A missing file makes GetSettings fall back to the defaults.
                return false;
            }
            // create the String list of elements which are need to read
            configElements = new string[_settings.Length];
            // configElements[i] is the element name of _settings[i], which keeps GetElementsList's
            // result aligned with the table.
            for (int i = 0; i < _settings.Length; i++)
                configElements[i] = _settings[i]._node;

            string xmlString;
            System.IO.TextReader readFile = new StreamReader(pathOfXML, System.Text.Encoding.Unicode);
            // The whole file is read into a string first, so the file handle is closed before
            // parsing starts.
            xmlString = readFile.ReadToEnd();
            readFile.Close();
            // feed the string into the XML reader
            System.Xml.XmlTextReader m_xmlr = new System.Xml.XmlTextReader(new System.IO.StringReader(xmlString));
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            m_xmlr.XmlResolver = null;
            System.Xml.XmlDocument m_xmld = new System.Xml.XmlDocument();
            m_xmld.Load(m_xmlr);
            System.Xml.XmlNode root = m_xmld.DocumentElement;
            // A document with no root element leaves every ValueSet as it was, yet the method
            // still returns true.
            if (root != null)
            {
                xmlList = GetElementsList(root, configElements);
                for (int i = 0; i < xmlList.Length; i++)
                {
                    // An absent or empty element gives the default; otherwise the text is trimmed.
                    // For example, <BlockSize> 8192 </BlockSize> gives "8192", and no BlockSize
                    // element gives "4096".
                    _settings[i].ValueSet = (xmlList[i] == null || StringUtil.IsNullOrEmpty(xmlList[i].InnerText)) ?
                        _settings[i]._default : xmlList[i].InnerText.Trim();
                }
            }
            return true;
        }

        /// <summary>
        /// Return list of XmlNode with elementNames[] are node elements
        /// </summary>
        /// <param name="node"> specify the XML node name </param>
        /// <param name="elementNames"> List of interested node element </param>
        /// <returns> List of XmlNode </returns>
        private static XmlNode[] GetElementsList(XmlNode node, string[] elementNames)
        {
            // The result runs parallel to elementNames; a slot stays null when no direct child has
            // that name.
            XmlNode[] elementNodeList = new XmlNode[elementNames.Length];
            XmlNodeList tmpNodeList = node.ChildNodes;
            for (int i = 0; i < elementNames.Length; i++)
            {
                // Only direct children are searched, names compare with case-sensitive ordinal
                // equality, and the first match wins. Text and comment nodes carry names such as
                // #text and #comment, so they never match a setting name.
                for (int j = 0; j < tmpNodeList.Count; j++)
                    if (elementNames[i].Equals(tmpNodeList[j].Name))
                    {
                        elementNodeList[i] = tmpNodeList[j];
                        break;
                    }
            }
            return elementNodeList;
        }

        /// <summary>
        /// Maps a full hive name to its Registry root key. The match is exact and case-sensitive,
        /// so abbreviations such as HKLM, or any other string, give null, which the setters treat
        /// as nothing to do.
        /// </summary>
        public static Microsoft.Win32.RegistryKey getRegistryKey(string root)
        {
            Microsoft.Win32.RegistryKey registryRoot = null;
            switch (root)
            {
                case "HKEY_CLASSES_ROOT":
                    registryRoot = Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                    registryRoot = Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    registryRoot = Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    registryRoot = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    registryRoot = Registry.CurrentConfig;
                    break;
                default:
                    break;
            }
            return registryRoot;
        }

        public static string getRegistryValueSZ(string root, string key, string field)
        {
            // Reset so that a value that is not found returns null rather than a previous result.
            val = null;
            bool exist_flag = false;
            try
            {
                // The value is first looked up with redirection disabled. Only if that open fails
                // is it tried again with redirection enabled, so a value found in the first view
                // wins.
                Rendavan.Gur.Wow64.DisableRedirection();
                exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                if (exist_flag)
                {
                    byte[] val_b = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                            Rendavan.Gur.RegType.STRING);
                    Rendavan.Gur.Wow64.EnableRedirection();
                    if (val_b != null)
                    {
                        // Registry strings come back NUL-terminated. The bytes are decoded with
                        // the system default code page and trailing NULs are dropped; for example,
                        // the bytes for "abc" plus one NUL give "abc".
                        val = System.Text.Encoding.Default.GetString(val_b).TrimEnd(new char[] { '\0' });
                        MatchingTable.GetLevel(root, key, field);
                    }
                    else
                    {
                        // A value that opens but yields no data counts as missing.
                        exist_flag = false;
                    }
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (exist_flag)
                    {
                        byte[] val_b = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                                Rendavan.Gur.RegType.STRING);
                        if (val_b != null)
                        {
                            val = System.Text.Encoding.Default.GetString(val_b).TrimEnd(new char[] { '\0' });
                            MatchingTable.GetLevel(root, key, field);
                        }
                        else
                        {
                            exist_flag = false;
                        }

                    }
                }
                // A missing value returns null, except under HKEY_LOCAL_MACHINE for keys beneath
                // the Preferences path, where it is an error.
                if (!exist_flag && root == "HKEY_LOCAL_MACHINE" && key.StartsWith("Software\\Evritra\\System Update\\Preferences"))
                    throw new Exception("Key not found");
            }
            catch (Exception e)
            {
                // Every failure, including the one thrown just above, is logged at Fine level and
                // passed on to the caller.
                logger.Fine("getRegistryValueSZ exception occured: " + e.Message);
                //throw field doesn't exist exception
                throw e;
            }
            return val;
        }

        public static string[] getRegistryValueSZM(string root, string key, string field)
        {
            bool exist_flag = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                if (exist_flag)
                {
                    byte[] val_b = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                        Rendavan.Gur.RegType.STRINGARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                    val = System.Text.Encoding.Default.GetString(val_b);
                    // A multi-string holds NUL-separated entries ending in NULs. Trimming the
                    // trailing NULs first keeps empty strings off the end; for example, a\0b\0\0
                    // splits into "a" and "b". A null query result makes GetString throw, which
                    // the catch logs and rethrows.
                    values = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (exist_flag)
                    {
                        byte[] val_b = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                                Rendavan.Gur.RegType.STRINGARRAY);
                        val = System.Text.Encoding.Default.GetString(val_b);
                        values = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                    }
                }
                // Unlike getRegistryValueSZ, a missing value is an error for every root and key.
                if (!exist_flag)
                    throw new Exception("Field doesn't exist");
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueSZM exception occured: " + e.Message);
                //throw field doesn't exist exception
                throw e;
            }
            return values;
        }

        public static int getRegistryValueDWord(string root, string key, string field)
        {
            int val = 0;
            bool exist_flag = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                if (exist_flag)
                {
                    try
                    {
                        // BitConverter reads the first four bytes in machine order, so on
                        // little-endian Windows the bytes 01 00 00 00 give 1. A null result or
                        // fewer than four bytes throws.
                        val = BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                        Rendavan.Gur.RegType.INT32), 0);
                        Rendavan.Gur.Wow64.EnableRedirection();
                    }
                    catch (Exception)
                    {
                        // The conversion failure is rethrown with a fixed message, and the outer
                        // catch logs it; redirection is turned back on first.
                        Rendavan.Gur.Wow64.EnableRedirection();
                        throw new Exception(" The convert is not exist");
                    }
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (exist_flag)
                    {
                        try
                        {
                            val = BitConverter.ToInt32(Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                                    Rendavan.Gur.RegType.INT32), 0);
                        }
                        catch (Exception)
                        {
                            throw new Exception(" The convert is not exist");
                        }
                    }
                }
                // A missing value throws, so 0 is never returned for an absent field.
                if (!exist_flag)
                    throw new Exception("Key doesn't exist");
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueDWord exception occured: " + e.Message);
                //throw field doesn't exist exception
                throw e;
            }
            return val;
        }

        public static void setRegistryValueDWord(string root, string key, string field, int val)
        {
            Microsoft.Win32.RegistryKey key_temp_ex, key_temp, key_sub;
            // An unknown root name makes the method return without writing or reporting anything.
            key_temp_ex = getRegistryKey(root);
            if (key_temp_ex != null)
            {
                // The read-only open only tests whether the key exists; the key is closed and
                // reopened writable for SetValue.
                key_temp = key_temp_ex.OpenSubKey(key);
                if (key_temp != null)
                {
                    if (val.Equals(null))
                        val = 0;
                    key_temp.Close();
                    key_sub = key_temp_ex.OpenSubKey(key, true);
                    // An int argument is stored as a REG_DWORD value, replacing any existing value
                    // of that name.
                    key_sub.SetValue(field, val);
                }
                else
                {
                    System.Console.WriteLine("Creating sub Key...");
                    key_temp_ex.CreateSubKey(key).Close();//sub key will not be created automatically!!
                    if (val.Equals(null))
                        val = 0;
                    // Opened writable after creation, because the key returned by CreateSubKey is
                    // closed at once.
                    key_sub = key_temp_ex.OpenSubKey(key, true);
                    key_sub.SetValue(field, val);
                }
                // Both the writable subkey and the root key are closed on either path.
                key_sub.Close();
                key_temp_ex.Close();
            }
        }
        public static byte[] getRegistryValueBinary(string root, string key, string field)
        {
            // Uses the same two-view lookup as the other readers; the raw bytes are returned
            // without decoding.
            byte[] val = null;
            bool exist_flag = false;
            try
            {
                Rendavan.Gur.Wow64.DisableRedirection();
                exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                if (exist_flag)
                {
                    val = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                        Rendavan.Gur.RegType.BYTEARRAY);
                    Rendavan.Gur.Wow64.EnableRedirection();
                }
                else
                {
                    Rendavan.Gur.Wow64.EnableRedirection();
                    exist_flag = Rendavan.Gur.Wow64RegistryKey.OpenRegKey(root, key, field);
                    if (exist_flag)
                    {
                        val = Rendavan.Gur.Wow64RegistryKey.QueryRegValue(root, key, field,
                                Rendavan.Gur.RegType.BYTEARRAY);
                    }
                }
                // A missing value throws instead of returning null.
                if (!exist_flag)
                    throw new Exception("Field doesn't exist");
            }
            catch (Exception e)
            {
                logger.Fine("getRegistryValueBinary exception occured: " + e.Message);
                //throw field doesn't exist exception
                throw e;
            }
            return val;
        }


        /// <summary>
        /// Mirrors setRegistryValueDWord: the byte array is stored as a REG_BINARY value, the key
        /// is created when absent, and an unknown root writes nothing.
        /// </summary>
        public static void setRegistryValueBinary(string root, string key, string field, byte[] val)
        {
            Microsoft.Win32.RegistryKey key_temp_ex, key_temp, key_sub;
            key_temp_ex = getRegistryKey(root);
            if (key_temp_ex != null)
            {
                key_temp = key_temp_ex.OpenSubKey(key);
                if (key_temp != null)
                {
                    if (val.Equals(null))
                        val[0] = 0;
                    key_temp.Close();
                    key_sub = key_temp_ex.OpenSubKey(key, true);
                    key_sub.SetValue(field, val);
                }
                else
                {
                    Console.WriteLine("Creating sub Key...");
                    key_temp_ex.CreateSubKey(key).Close();//sub key will not be created automatically!!
                    if (val.Equals(null))
                        val[0] = 0;
                    key_sub = key_temp_ex.OpenSubKey(key, true);
                    key_sub.SetValue(field, val);
                }
                key_sub.Close();
                key_temp_ex.Close();
            }
        }
    }
}
