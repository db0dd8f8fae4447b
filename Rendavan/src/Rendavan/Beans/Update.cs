/*
 * Wraps one parsed package descriptor and answers the questions asked about it: which install or
 * manual-install command fits the current language, which files to download and to where, which
 * version is already installed, and the title, URL and summary to show. The path constructor loads
 * the descriptor through PackageProcessor, picks a schema by descriptor version and splits the
 * path into LocalPath and FileName. Most properties re-read Package on each call, picking a
 * language entry first and falling back to the descriptor default. GetFiles joins LocalPath and
 * ServerURL with each relative file name, so both should be set before files are listed.
 * Serialization writes named values in GetObjectData and restores them by reflection in
 * DeSerialize.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans {

    /// <summary>
    /// This class represents an Update.
    /// </summary>
    [Serializable]
    public class Update : ISerializable {

        /// <summary>
        /// Schema files chosen by the descriptor version in the path constructor; descriptors
        /// marked 200 share the 2.29 schema.
        /// </summary>
        private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";

        //parser-related classes not serializable
        [NonSerialized]
        private PackageProcessor packageProcessor;
        /// <summary>
        /// Filled only by LoadUpdateDetector or LoadUpdateCoreqs, so Detector returns null until
        /// one of them has run.
        /// </summary>
        [NonSerialized]
        private UpdateDetector detector;
        /// <summary>
        /// The parameterless, typed and path constructors start it as CANDIDATE; the
        /// deserialization constructor takes it from the stream instead.
        /// </summary>
        private UpdateStatus status;
        /// <summary>
        /// The parsed descriptor root. Id, Title, the install commands and the file lists all
        /// dereference it, so on an Update built without a path they throw until Package is set.
        /// </summary>
        private PackageElement packageElement;
        private string fileName;
        /// <summary>
        /// Prefix for every server path built in GetFiles and GetXmlDescriptorFile; the setter
        /// normalizes its slashes.
        /// </summary>
        private string serverURL;
        /// <summary>
        /// Prefix for every local path built in GetFiles; GetFiles itself may replace it when the
        /// repository is not writable.
        /// </summary>
        private string localPath;
        /// <summary>
        /// Static, so one language is shared by every Update in the process, yet it is still
        /// written into each serialized instance.
        /// </summary>
        private static string language;
        /// <summary>
        /// Caches the last title Title resolved; it is what Title returns when no entry matches.
        /// </summary>
        private string title;
        /// <summary>
        /// Caches the last version found by InstalledVersion and is serialized, so a deserialized
        /// Update can still report it.
        /// </summary>
        private string installedVersion;
        private long installDate;
        /// <summary>
        /// Used only as the Size of the descriptor entry built by GetXmlDescriptorFile.
        /// </summary>
        private long xMLFileSize = 0;
        /// <summary>
        /// PRELOAD suppresses extract commands and empties the installer and external file lists;
        /// the initializer value also applies before DeSerialize runs.
        /// </summary>
        private RepositoryTypes repositoryType = RepositoryTypes.UNKNOWN;
        /// <summary>
        /// Gates LicenseAvailable only; GetLicenseFiles ignores it.
        /// </summary>
        private bool displayLicense = true;
        /// <summary>
        /// Not serialized, so it reads false again after deserialization.
        /// </summary>
        [NonSerialized]
        private bool isSpecified = false;
        /// <summary>
        /// Starts empty, and the setter ignores null, so it stays non-null unless the stream
        /// restores a null.
        /// </summary>
        private string repositoryLocation = string.Empty;

        /// <summary>
        /// Creates a new instance of the class Update.
        /// </summary>
        public Update() {
            // Leaves Package null, so Package must be set before most members are read.
            Status = UpdateStatus.CANDIDATE;
        }

        /// <summary>
        /// Same as the parameterless constructor, with the repository kind set so the PRELOAD
        /// checks apply.
        /// </summary>
        public Update(RepositoryTypes type) {
            Status = UpdateStatus.CANDIDATE;
            RepositoryType = type;
        }

        /// <summary>
        /// Creates a new instance of the class Update.
        /// </summary>
        /// <param name="path">The path where the Update is.</param>
        public Update(string path) {
            // Loading must finish before the descriptor version is read in the switch below.
            packageProcessor = new PackageProcessor();
            packageProcessor.File = path;
            packageProcessor.LoadFromFile();
            Status = UpdateStatus.CANDIDATE;

            string schema;
            // An unknown version leaves the schema as the bare application directory.
            switch (packageProcessor.Package.PCDDescriptorVersion.ToUpper()) {
                case "200":
                case "229":
                    schema = SCHEMA229;
                    break;
                case "230":
                    schema = SCHEMA230;
                    break;
                case "230X":
                    schema = SCHEMA230X;
                    break;
                default:
                    schema = "";
                    break;
            }

            // Concatenated with no separator added, e.g. version "229" gives ApplicationDirectory
            // followed directly by PCDSchema2_29.xsd.
            packageProcessor.Schema = Rendavan.Util.InfoUtilities.ApplicationDirectory + schema;
            Package = packageProcessor.Package;
            // Everything up to and including the last backslash; a path with no backslash gives an
            // empty LocalPath.
            LocalPath = path.Substring(0, path.LastIndexOf("\\") + 1);
            // Everything after the last backslash, e.g. "C:\\pkg\\a.xml" gives "a.xml" with
            // LocalPath "C:\\pkg\\".
            FileName = path.Substring(path.LastIndexOf("\\") + 1);
        }

        /// <summary>
        /// Field initializers still run before this body, so any field missing from the stream
        /// keeps its initializer value, e.g. displayLicense stays true.
        /// </summary>
        public Update(SerializationInfo info, StreamingContext context) {
            DeSerialize(info, context, this);
        }

        /// <summary>
        /// Restores every instance field by its own name; a name missing from the stream throws and
        /// that field keeps its default, which covers the non-serialized parser, detector and flag
        /// fields.
        /// </summary>
        public void DeSerialize(SerializationInfo info, StreamingContext context, object obj) {
            // Only instance fields are listed, so the static language and the const schema names
            // are never returned here, even though GetObjectData writes them.
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                try {
                    string name = field.Name;
                    // GetValue converts to the field's type; a failed conversion is caught like a
                    // missing name.
                    object value = info.GetValue(name, field.FieldType);
                    field.SetValue(obj, value);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Names must match the field names because DeSerialize looks fields up by name;
        /// isSpecified is not written, so it comes back as false.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("status", status);
            info.AddValue("packageElement", packageElement);
            info.AddValue("fileName", fileName);
            info.AddValue("serverURL", serverURL);
            info.AddValue("localPath", localPath);
            // language is static, so DeSerialize's instance-field lookup never reads this value
            // back; the process-wide Language is left as it is.
            info.AddValue("language", language);
            info.AddValue("title", title);
            info.AddValue("installedVersion", installedVersion);
            // The three schema names are constants and are written only for the stream; no field
            // receives them on the way back.
            info.AddValue("SCHEMA229", SCHEMA229);
            info.AddValue("SCHEMA230", SCHEMA230);
            info.AddValue("SCHEMA230X", SCHEMA230X);
            info.AddValue("installDate", installDate);
            info.AddValue("xMLFileSize", xMLFileSize);
            info.AddValue("repositoryType", repositoryType);
            info.AddValue("repositoryLocation", repositoryLocation);
            info.AddValue("displayLicense", displayLicense);
        }

        public bool IsSpecified {
            get { return isSpecified; }
            set { isSpecified = value; }
        }

        /// <summary>
        /// Throws when Package is null, which also makes ToString and GetFiles throw for external
        /// lists on a non-writable repository.
        /// </summary>
        public string Id {
            get { return packageElement.Id; }
        }

        public UpdateDetector Detector {
            get { return detector; }
        }

        public UpdateStatus Status {
            get { return status; }
            set { status = value; }
        }

        public PackageElement Package {
            get { return packageElement; }
            set { packageElement = value; }
        }

        /// <summary>
        /// This value is copied into each FileToDownloadBean built by GetFiles.
        /// </summary>
        public string RepositoryLocation {
            get {
                return repositoryLocation;
            }

            set {
                // A null value is ignored and the old location kept; HTTP addresses get forward
                // slashes, others get backslashes.
                if (value != null)
                    if (value.ToUpper().StartsWith("HTTP"))
                        repositoryLocation = value.Replace("\\", "/");
                    else
                        repositoryLocation = value.Replace("/", "\\");
            }
        }

        public string FileName {
            get { return fileName; }
            set { fileName = value; }
        }

        public string ServerURL {
            get {
                return serverURL;
            }

            set {
                // Same slash rule as RepositoryLocation; GetFiles appends names straight after
                // this value, so it is expected to end with a separator.
                if (value != null)
                    if (value.ToUpper().StartsWith("HTTP"))
                        serverURL = value.Replace("\\", "/");
                    else
                        serverURL = value.Replace("/", "\\");
            }
        }

        /// <summary>
        /// GetFiles may overwrite this, and later file lists, install commands and the descriptor
        /// entry then use the new value.
        /// </summary>
        public string LocalPath {
            get { return localPath; }
            set { localPath = value; }
        }

        /// <summary>
        /// One value is shared by all instances; none of the language choices in this class read
        /// it.
        /// </summary>
        public static string Language {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Tries each detect entry in order and keeps the first non-empty version; a found version
        /// is also written back into the descriptor element. Any exception gives null.
        /// </summary>
        public string InstalledVersion {
            get {
                try {
                    // The same element object as Package.DetectVersion, so versions written here
                    // land in the descriptor; a missing DetectVersion throws and the catch returns
                    // null.
                    DetectVersionElement detectVersion = Package.DetectVersion;
                    // Passed as the first argument of the version helpers; the 32-bit lookup is
                    // tried before the 64-bit one.
                    bool is32 = false;
                    bool is64 = true;

                    // Only File, Inf and Registry are handled; any other type returns
                    // installedVersion unchanged.
                    switch (Package.DetectVersion.Type) {
                        case DetectVersionType.File:
                            // On a 64-bit OS both views are tried through GetVersionByFile64; on a
                            // 32-bit OS only GetVersionByFile32 is asked.
                            if (Rendavan.Gur.Wow64.Is64bitOS) {
                                for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++) {
                                    StringBuilder version = new StringBuilder();
                                    // Substitute expands percent tags; a null FilePath throws
                                    // inside it, and the whole getter then returns null.
                                    string filePath = Substitute(detectVersion.DetectFileVersion[i].FilePath);

                                    if (Rendavan.Util.VersionUtilities.GetVersionByFile64(is32, filePath, version))
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();
                                    else if (Rendavan.Util.VersionUtilities.GetVersionByFile64(is64, filePath, version))
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();

                                    // An entry that already held a version in the descriptor is
                                    // taken as found even when the file lookup fails.
                                    if (detectVersion.DetectFileVersion[i].Version != null && detectVersion.DetectFileVersion[i].Version.Length > 0) {
                                        // The loop stops at the first entry with a version, e.g.
                                        // entries A (lookup fails, no stored version) and B (found
                                        // "1.2") give "1.2".
                                        installedVersion = Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            } else {
                                for (int i = 0; i < detectVersion.DetectFileVersion.Length; i++) {
                                    StringBuilder version = new StringBuilder();
                                    string filePath = Substitute(detectVersion.DetectFileVersion[i].FilePath);
                                    // On a 32-bit OS there is no second lookup; a failure leaves
                                    // any version already stored in the entry.
                                    if (Rendavan.Util.VersionUtilities.GetVersionByFile32(filePath, version))
                                        detectVersion.DetectFileVersion[i].Version = version.ToString();

                                    if (detectVersion.DetectFileVersion[i].Version != null && detectVersion.DetectFileVersion[i].Version.Length > 0) {
                                        installedVersion = Package.DetectVersion.DetectFileVersion[i].Version;
                                        break;
                                    }
                                }
                            }
                            break;

                        case DetectVersionType.Inf:
                            for (int i = 0; i < detectVersion.DetectInfVersion.Length; i++) {
                                StringBuilder version = new StringBuilder();
                                // Looks up by Plug and Play ID; no OS-bitness check is made in
                                // this branch.
                                string pnpID = detectVersion.DetectInfVersion[i].PnPID;
                                if (Rendavan.Util.VersionUtilities.GetVersionByPnPID(pnpID, version))
                                    detectVersion.DetectInfVersion[i].Version = version.ToString();

                                if (detectVersion.DetectInfVersion[i].Version != null && detectVersion.DetectInfVersion[i].Version.Length > 0) {
                                    installedVersion = detectVersion.DetectInfVersion[i].Version;
                                    break;
                                }
                            }
                            break;

                        case DetectVersionType.Registry:
                            for (int i = 0; i < detectVersion.DetectRegistryVersion.Length; i++) {
                                StringBuilder registryVersion = new StringBuilder();
                                string registryKey = detectVersion.DetectRegistryVersion[i].Key;
                                string registryValue = detectVersion.DetectRegistryVersion[i].ValueName;
                                // The same two-step lookup as the 64-bit file branch, done
                                // whatever the OS bitness.
                                if (Rendavan.Util.VersionUtilities.GetVersionByReg(registryKey, registryValue, is32, registryVersion))
                                    detectVersion.DetectRegistryVersion[i].Version = registryVersion.ToString();
                                else if (Rendavan.Util.VersionUtilities.GetVersionByReg(registryKey, registryValue, is64, registryVersion))
                                    detectVersion.DetectRegistryVersion[i].Version = registryVersion.ToString();

                                if (detectVersion.DetectRegistryVersion[i].Version != null && detectVersion.DetectRegistryVersion[i].Version.Length > 0) {
                                    installedVersion = detectVersion.DetectRegistryVersion[i].Version;
                                    break;
                                }
                            }
                            break;
                    }

                    // When nothing matches, the value from a previous read or from deserialization
                    // is returned.
                    return installedVersion;
                } catch (Exception) {
                    // The cached installedVersion field is left as it was; only this call reports
                    // null.
                    return null;
                }
            }
        }

        /// <summary>
        /// Throws when the descriptor has no DiskSpaceNeeded element.
        /// </summary>
        public long DiskSpaceNeeded {
            get { return Package.DiskSpaceNeeded.Space; }
        }

        /// <summary>
        /// E.g. installers of size 100 and 250 give 350; with no installer list the result is 0.
        /// </summary>
        public long DownloadSize {
            get {
                long downloadSize = 0;

                // Sums only installer files; externals, readmes and licenses are not counted.
                if (Package.Files.Installers != null) {
                    foreach (FileElement file in Package.Files.Installers)
                        downloadSize += file.Size;
                }

                return downloadSize;
            }
        }

        /// <summary>
        /// A title in the readme language wins at once; otherwise the last entry matching the
        /// default language is kept. With no match, the previous title is returned.
        /// </summary>
        public string Title {
            get {
                // Throws when the descriptor has no Title element; the caught-nowhere exception
                // reaches the caller, including ToString.
                for (int counter = 0; counter < Package.Title.Descs.Length; counter++) {
                    // With descs EN, FR, DE, default EN and readme language FR, EN is cached first
                    // and then FR is returned; with readme language JP the EN value stays.
                    if (StringUtilities.Compare(Rendavan.Nls.NlsResources.Instance.LanguageForReadmeAndLicense, Package.Title.Descs[counter].Id.ToString(), true))
                        return title = Package.Title.Descs[counter].Value;
                    if (StringUtilities.Compare(Package.Title.Default.ToString(), Package.Title.Descs[counter].Id.ToString(), true))
                        title = Package.Title.Descs[counter].Value;
                }

                return title;
            }
        }

        public ManualInstallCommands GetManualInstallCommands {
            get {
                // Stays null when the descriptor has no ManualInstall element, so callers must
                // check for null.
                ManualInstallCommands manualInstallCommands = null;

                if (Package.ManualInstall != null) {
                    manualInstallCommands = new ManualInstallCommands();

                    // Preload repositories get no extract command.
                    if (Package.ExtractCommand != null && RepositoryType != RepositoryTypes.PRELOAD)
                        manualInstallCommands.ExtractCommand = Rendavan.Gur.PathExpander.getExpandedPath(Package.ExtractCommand.Command, true);

                    // The type is copied as given; it does not change which command line is
                    // picked.
                    manualInstallCommands.Type = Package.ManualInstall.Type;

                    CmdlineElement cmdline = ManualCmdlineElement;
                    // Throws when no command line matches either the readme language or the
                    // default.
                    manualInstallCommands.ManualInstallCommand = Rendavan.Gur.PathExpander.getExpandedPath(cmdline.Commad, true);
                    // Taken from the same command line as the command, so language choice decides
                    // both.
                    manualInstallCommands.UserContext = cmdline.UserContext;
                }

                return manualInstallCommands;
            }
        }

        /// <summary>
        /// Gets the proper ManualInstall, based in the OSLang
        /// </summary>
        private CmdlineElement ManualCmdlineElement {
            // Returns the first command line in the readme language, or else the last one in the
            // default language, or null.
            get {
                CmdlineElement result = null;
                // Ids are compared with ==, so this match is case-sensitive, unlike Title, which
                // goes through StringUtilities.Compare.
                Language defLang = packageElement.ManualInstall.Default;

                foreach (CmdlineElement cmd in packageElement.ManualInstall.Cmdline) {
                    if (cmd.Id.ToString() == Rendavan.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                        return cmd;
                    if (cmd.Id == defLang)
                        result = cmd;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the proper Install Elements {Cmd, SystemCmd, Inf} based on the OSLang
        /// </summary>
        public InstallCommands GetInstallCommands {
            get {
                // Stays null when the descriptor has no Install element.
                InstallCommands installCommands = null;

                if (Package.Install != null) {
                    installCommands = new InstallCommands();

                    if (Package.ExtractCommand != null && RepositoryType != RepositoryTypes.PRELOAD)
                        installCommands.ExtractCommand = Rendavan.Gur.PathExpander.getExpandedPath(Package.ExtractCommand.Command, true);

                    // Copied at call time, so a later GetFiles that changes LocalPath does not
                    // reach commands already built.
                    installCommands.LocalPath = LocalPath;
                    installCommands.Type = Package.Install.Type;

                    installCommands.ReturnType = Package.Install.ReturnType;
                    // Only the code set that matches the return type is kept; the other is set to
                    // null. For nulltype both stay empty.
                    if (Package.Install.ReturnType == ReturnCodeType.rc) {
                        installCommands.RC = Package.Install.RC;
                        installCommands.RCfailure = null;
                    } else if (Package.Install.ReturnType == ReturnCodeType.rcfailure) {
                        installCommands.RCfailure = Package.Install.RCfailure;
                        installCommands.RC = null;
                    }

                    // Only inf uses the INF entry; every other install type takes a command line.
                    if (Package.Install.Type == InstallType.inf) {
                        INFCmdElement infCmd = InfLineElement;
                        // Throws when the package has no INF command or none matches the language.
                        installCommands.InfFile = Rendavan.Gur.PathExpander.getExpandedPath(infCmd.INFfile);
                        installCommands.Manufacturer = infCmd.MFG;
                        installCommands.DeviceDescriptors = infCmd.DeviceDesc;
                    } else {
                        // With no matching command line this is null and the next line throws;
                        // nothing in this getter catches it.
                        CmdlineElement cmdline = CmdlineElement;
                        installCommands.InstallCommand = Rendavan.Gur.PathExpander.getExpandedPath(cmdline.Commad, true);
                        installCommands.UserContext = cmdline.UserContext;
                    }
                }

                return installCommands;
            }
        }

        /// <summary>
        /// Gets the proper CmdlineElement, based the OSLang
        /// </summary>
        private CmdlineElement CmdlineElement {
            get {
                CmdlineElement result = null;
                Language defLang = packageElement.Install.Default;

                foreach (CmdlineElement cmd in packageElement.Install.Cmdline) {
                    if (cmd.Id.ToString() == Rendavan.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                        return cmd;
                    if (cmd.Id == defLang)
                        result = cmd;
                }

                return result;
            }
        }

        /// <summary>
        /// Same language rule as CmdlineElement, applied to the INF commands; null when the package
        /// lists none.
        /// </summary>
        private INFCmdElement InfLineElement {
            get {
                // A null list returns null, which the inf branch of GetInstallCommands then
                // dereferences.
                if (packageElement.Install.INFCmd == null)
                    return null;

                INFCmdElement[] infCmds = packageElement.Install.INFCmd;
                Language defLang = packageElement.Install.Default;
                INFCmdElement result = null;

                foreach (INFCmdElement infCmd in infCmds) {
                    if (infCmd.Id.ToString() == Rendavan.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                        return infCmd;
                    if (infCmd.Id == defLang)
                        result = infCmd;
                }

                return result;
            }
        }

        /// <summary>
        /// Counts only relative names in the readme language or the default language, as GetFiles
        /// filters them.
        /// </summary>
        public bool LicenseAvailable {
            get {
                // Turning off DisplayLicense hides licenses even when the package lists some.
                if (!DisplayLicense)
                    return false;
                else if (GetFiles(Package.Files.Licenses).Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public bool IsReadmeExist {
            get {
                // Checks the server paths, so this depends on ServerURL being set.
                IList files = GetFiles(Package.Files.Readmes);
                // Stops at the first server path that exists; an empty list gives false.
                foreach (FileToDownloadBean item in files)
                    if (IOUtilities.IsFileExist(item.ServerPath))
                        return true;

                return false;
            }
        }

        public long InstallDate {
            get { return installDate; }
            set { installDate = value; }
        }

        public long XMLFileSize {
            get { return xMLFileSize; }
            set { xMLFileSize = value; }
        }

        public string URL {
            get {
                if (Package.Url == null)
                    return string.Empty;

                string tmpURL = string.Empty;
                string defaultURL = string.Empty;
                // The first OS-language match ends the loop; the default entry keeps the last
                // match seen before that.
                for (int i = 0; i < Package.Url.Descs.Length; i++) {
                    // Matching here uses the OS language; Title and files use the readme language
                    // instead.
                    if (Rendavan.Gur.LevelVersionParser.parseOsLang(Package.Url.Descs[i].Id.ToString(), Rendavan.Environment.EnvironmentManager.Instance.NLSOSLang)) {
                        tmpURL = Package.Url.Descs[i].Desc;
                        break;
                    }
                    if (StringUtilities.Compare(Package.Url.Descs[i].Id.ToString(), Package.Url.Default.ToString(), true))
                        defaultURL = Package.Url.Descs[i].Desc;
                }

                // A matching OS-language entry with an empty Desc still falls back to the default
                // text.
                if (tmpURL.Length > 0)
                    return tmpURL;
                else
                    return defaultURL;
            }
        }

        /// <summary>
        /// Same choice as URL: first OS-language match, else the default, else empty.
        /// </summary>
        public string Summary {
            get {
                if (Package.Summary == null)
                    return string.Empty;

                string tmpSUM = string.Empty;
                string defaultSUM = string.Empty;
                for (int i = 0; i < Package.Summary.Descs.Length; i++) {
                    if (Rendavan.Gur.LevelVersionParser.parseOsLang(Package.Summary.Descs[i].Id.ToString(), Rendavan.Environment.EnvironmentManager.Instance.NLSOSLang)) {
                        tmpSUM = Package.Summary.Descs[i].Desc;
                        break;
                    }
                    if (StringUtilities.Compare(Package.Summary.Descs[i].Id.ToString(), Package.Summary.Default.ToString(), true))
                        defaultSUM = Package.Summary.Descs[i].Desc;
                }

                if (tmpSUM.Length > 0)
                    return tmpSUM;
                else
                    return defaultSUM;
            }
        }

        public RepositoryTypes RepositoryType {
            get { return repositoryType; }
            set { repositoryType = value; }
        }

        public bool DisplayLicense {
            get { return displayLicense; }
            set { displayLicense = value; }
        }

        /// <summary>
        /// Not read-only: for external or all lists it may overwrite LocalPath with a folder under
        /// the install repository named by the package id.
        /// </summary>
        private IList GetFiles(FileList fileType) {
            // A missing list yields an empty ArrayList, so callers can always iterate the result.
            if (fileType == null)
                return new ArrayList();

            // E.g. with Id "abc12" LocalPath becomes InstallRepository followed by "abc12\\"; the
            // change persists on this instance.
            if (fileType.Type == FileListType.External || fileType.Type == FileListType.All) {
                if (!Rendavan.Util.InfoUtilities.IsRepositoryWritable)
                    LocalPath = string.Concat(Rendavan.Util.InfoUtilities.InstallRepository, Id, "\\");
            }

            if (fileType.Type == FileListType.All || fileType.Type == FileListType.External) {
                IList executableFiles = new ArrayList();
                for (int i = 0; i < fileType.Count; i++) {
                    // Preload repositories return an empty list here; names that are not relative
                    // are dropped.
                    if (RepositoryType != RepositoryTypes.PRELOAD && IsRelativeFileName(fileType[i].Name)) {
                        FileToDownloadBean ftd = new FileToDownloadBean();
                        // No separator is added, e.g. LocalPath "C:\\pkg\\" and name "a.exe" give
                        // "C:\\pkg\\a.exe".
                        ftd.LocalPath = string.Concat(LocalPath, fileType[i].Name);
                        ftd.ServerPath = string.Concat(serverURL, fileType[i].Name);
                        ftd.CRC = fileType[i].CRC;
                        ftd.Size = fileType[i].Size;
                        ftd.RepositoryLocation = RepositoryLocation;

                        executableFiles.Add(ftd);
                    }
                }

                return executableFiles;
            } else if (fileType.Type == FileListType.Readme || fileType.Type == FileListType.License) {
                IList filesOSLANG = new ArrayList();
                IList filesDefault = new ArrayList();

                for (int i = 0; i < fileType.Count; i++) {
                    if (!IsRelativeFileName(fileType[i].Name))
                        continue;

                    // An entry matching both the readme language and the default goes only to the
                    // readme-language list.
                    if (StringUtilities.Compare(Rendavan.Nls.NlsResources.Instance.LanguageForReadmeAndLicense, fileType[i].Id.ToString(), true)) {
                        FileToDownloadBean ftd = new FileToDownloadBean();
                        ftd.LocalPath = string.Concat(LocalPath, fileType[i].Name);
                        ftd.ServerPath = string.Concat(serverURL, fileType[i].Name);
                        ftd.CRC = fileType[i].CRC;
                        ftd.Size = fileType[i].Size;
                        ftd.RepositoryLocation = RepositoryLocation;

                        filesOSLANG.Add(ftd);
                    } else if (StringUtilities.Compare(fileType[i].Id.ToString(), fileType.Default.ToString(), true)) {
                        FileToDownloadBean ftd = new FileToDownloadBean();
                        ftd.LocalPath = string.Concat(LocalPath, fileType[i].Name);
                        ftd.ServerPath = string.Concat(serverURL, fileType[i].Name);
                        ftd.CRC = fileType[i].CRC;
                        ftd.Size = fileType[i].Size;
                        ftd.RepositoryLocation = RepositoryLocation;

                        filesDefault.Add(ftd);
                    }
                }

                // E.g. readme files FR and EN with default EN and readme language FR return only
                // the FR file; with readme language DE only the EN file.
                if (filesOSLANG.Count > 0)
                    return filesOSLANG;
                else
                    return filesDefault;
            } else {
                // Any other list type gives an empty list.
                return new ArrayList();
            }
        }

        /// <summary>
        /// Rejects rooted names, bad path characters and any segment made only of dots and spaces
        /// with at least two dots, such as "..". An empty name counts as relative.
        /// </summary>
        private static bool IsRelativeFileName(string name) {
            if (string.IsNullOrEmpty(name))
                return true;

            // Rooted names such as "C:\\x" or "\\x" are rejected.
            if (name.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0 || System.IO.Path.IsPathRooted(name))
                return false;

            foreach (string segment in name.Split('\\', '/')) {
                // E.g. "a/../b" splits into "a", "..", "b" and is rejected, while "..a" trims to
                // "a" and is kept.
                if (segment.IndexOf("..") > -1 && segment.Trim().Trim('.', ' ').Length == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The entry has no CRC set, only paths and size.
        /// </summary>
        public IList GetXmlDescriptorFile() {
            FileToDownloadBean ftd = new FileToDownloadBean();
            // Adds a backslash although LocalPath from the path constructor already ends with one,
            // so the path gets a double separator.
            ftd.LocalPath = LocalPath + "\\" + FileName;
            ftd.ServerPath = ServerURL + FileName;
            ftd.Size = XMLFileSize;

            IList descriptorFile = new ArrayList();
            descriptorFile.Add(ftd);

            return descriptorFile;
        }

        /// <summary>
        /// The detector is not serialized, so it is created again on first use after
        /// deserialization.
        /// </summary>
        public void LoadUpdateDetector() {
            if (detector == null)
                detector = new UpdateDetector(this);

            // Goes through the Detector property, which now returns the detector just created.
            Detector.LoadCoreqDependency();
        }

        /// <summary>
        /// Creates the detector the same lazy way, so either loader can be called first.
        /// </summary>
        public void LoadUpdateCoreqs() {
            if (detector == null)
                detector = new UpdateDetector(this);

            Detector.LoadCoreqs();
        }

        public IList GetInstallerFiles() {
            return GetFiles(Package.Files.Installers);
        }

        public IList GetExternalFiles() {
            // The merged list is External, so GetFiles applies the repository-writable check and
            // the PRELOAD rule to it.
            FileList fileList = MergeExtrasImagesAndExternal(Package.ExtrasImages, Package.Files.Externals);
            return GetFiles(fileList);
        }

        /// <summary>
        /// External files come first, then the image files; the result uses the extras default
        /// language.
        /// </summary>
        private FileList MergeExtrasImagesAndExternal(ExtrasImagesElement extras, FileList external) {
            // Extras alone are merged into a fresh empty external list.
            if (extras != null && external == null)
                external = new FileList(FileListType.External);

            if (extras == null && external == null)
                return null;
            else if (extras == null && external != null)
                return external;
            else {
                FileList result = new FileList(FileListType.External);
                ArrayList files = new ArrayList();
                // The default language is taken from extras, not from the external list.
                result.Default = extras.Default;

                for (int x = 0; x < external.Count; x++)
                    files.Add(external[x]);

                // Throws when extras lists no image files as a null array.
                foreach (FileElement imageFile in extras.ImageFiles)
                    files.Add(imageFile);

                for (int x = 0; x < files.Count; x++)
                    result[x] = (FileElement)files[x];

                return result;
            }
        }

        public IList GetReadmeFiles() {
            return GetFiles(Package.Files.Readmes);
        }

        public IList GetLicenseFiles() {
            return GetFiles(Package.Files.Licenses);
        }

        /// <summary>
        /// Status, paths and flags can change on the clone independently, but version lookups write
        /// into the shared package element.
        /// </summary>
        public Update CloneUpdate() {
            // Shallow copy: the package element and detector are shared with the original.
            return (Update)MemberwiseClone();
        }

        /// <summary>
        /// Reads Id, LicenseAvailable and Title, so it throws when Package is null.
        /// </summary>
        public override string ToString() {
            StringBuilder updateString = new StringBuilder();
            updateString.Append(FileName + System.Environment.NewLine);
            updateString.Append(Id.ToString() + System.Environment.NewLine);
            updateString.Append(LicenseAvailable.ToString() + System.Environment.NewLine);
            updateString.Append(LocalPath + System.Environment.NewLine);
            updateString.Append(ServerURL + System.Environment.NewLine);
            updateString.Append(RepositoryLocation + System.Environment.NewLine);
            updateString.Append(Status.ToString() + System.Environment.NewLine);
            updateString.Append(Title + System.Environment.NewLine);

            return updateString.ToString();
        }

        /// <summary>
        /// Only whole path segments wrapped in percent signs are replaced; unknown tags stay as
        /// they are. Replaced segments are upper-cased.
        /// </summary>
        private static string Substitute(string path) {
            // A null path throws here; InstalledVersion then returns null.
            path = path.Trim();

            if (path.IndexOf('%') > -1) {
                StringBuilder expandedPath = new StringBuilder();
                // Splits on backslashes only, so a forward-slash path is handled as one segment.
                string[] split = path.Split('\\');
                for (int counter = 0; counter < split.Length; counter++) {
                    // Any percent sign selects the segment, but only an exact tag matches below,
                    // e.g. "%TEMP%x" falls to the default and is kept.
                    if (split[counter].IndexOf('%') > -1) {
                        // Upper-casing lets "%temp%" match "%TEMP%".
                        string tag = split[counter].ToUpper();
                        string replaceValue = "";

                        switch (tag) {
                            case "%DESKTOP%":
                                // On failure the stack trace is printed and the segment becomes
                                // empty.
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%MYDOCUMENTS%":
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%PROGRAMS%":
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%STARTUP%":
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%TEMP%":
                                try {
                                    replaceValue = System.IO.Path.GetTempPath();
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%WINDOWS%":
                                try {
                                    // An unset variable returns null, and the ToUpper below then
                                    // throws.
                                    replaceValue = System.Environment.GetEnvironmentVariable("windir");
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%SYSTEM%":
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%ALLUSERS%":
                                try {
                                    replaceValue = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                                } catch (Exception ex) {
                                    Console.WriteLine(ex.StackTrace);
                                }
                                break;
                            case "%IBMTOOLS%":
                                // A fixed literal, not read from the machine.
                                replaceValue = "C:\\IBMTOOLS";
                                break;
                            case "%PACKAGEPATH%":
                                // Depends on the process working directory at the moment of the
                                // call.
                                replaceValue = System.Environment.CurrentDirectory;
                                break;
                            case "%SWDISTAPP%":
                                replaceValue = Rendavan.Util.InfoUtilities.ApplicationDirectory;
                                break;
                            default:
                                // Unknown tags are kept but still upper-cased below.
                                replaceValue = split[counter];
                                break;
                        }

                        // E.g. "%WINDOWS%\\System32\\x.dll" with windir "C:\\Windows" gives
                        // "C:\\WINDOWS\\System32\\x.dll".
                        split[counter] = replaceValue.ToUpper();
                    }

                    expandedPath.Append(split[counter]);
                    // Each segment is followed by a backslash, including the last one.
                    expandedPath.Append("\\");
                }

                // Drops the separator left after the last segment.
                expandedPath.Remove(expandedPath.Length - 1, 1);

                // Matches only upper-case text, which a replaced segment always is; the result is
                // pointed at System32.
                if (expandedPath.ToString().IndexOf("\\SYSWOW64") > -1)
                    expandedPath.Replace("\\SYSWOW64", "\\System32");

                return expandedPath.ToString();
            } else {
                // A path with no percent sign is returned trimmed and otherwise unchanged.
                return path;
            }
        }

        // Quick test of this class
        public static void Main() {
            Update update = new Update("C:\\coreq.xml");
            // The selection logic in this class reads the readme language and the OS language, not
            // this value.
            Language = "ES";
            // The private CmdlineElement is reachable from inside the class; it throws when no
            // command line matches.
            Console.WriteLine(update.CmdlineElement.Commad.ToString());
            Console.WriteLine(update.FileName);
            Console.WriteLine(update.Id.ToString());
            // A null INF entry prints an empty line.
            Console.WriteLine(update.InfLineElement);
            Console.WriteLine(update.LicenseAvailable.ToString());
            Console.WriteLine(update.LocalPath);
            Console.WriteLine(update.Package.ToString());
            Console.WriteLine(update.ServerURL);
            Console.WriteLine(update.Status.ToString());
            Console.WriteLine(update.Title.ToString());

            // The external list may replace LocalPath first, so the later lists print the new
            // local paths.
            foreach (FileToDownloadBean file in update.GetExternalFiles())
                update.printFileToDownloadBean(file);

            foreach (FileToDownloadBean file in update.GetInstallerFiles())
                update.printFileToDownloadBean(file);

            foreach (FileToDownloadBean file in update.GetLicenseFiles())
                update.printFileToDownloadBean(file);

            foreach (FileToDownloadBean file in update.GetReadmeFiles())
                update.printFileToDownloadBean(file);

            // Prints the descriptor entry built from LocalPath, ServerURL and FileName.
            foreach (FileToDownloadBean file in update.GetXmlDescriptorFile())
                update.printFileToDownloadBean(file);
        }

        /// <summary>
        /// Status is printed as the bean holds it; nothing in this class sets it.
        /// </summary>
        private void printFileToDownloadBean(FileToDownloadBean file) {
            Console.WriteLine(file.CRC);
            Console.WriteLine(file.LocalPath);
            Console.WriteLine(file.ServerPath);
            Console.WriteLine(file.Size);
            Console.WriteLine(file.Status);
        }
    }
}
