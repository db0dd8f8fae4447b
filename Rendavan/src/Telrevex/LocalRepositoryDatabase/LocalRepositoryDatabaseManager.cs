using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Telrevex.Util;
using Telrevex.Web;
using Telrevex.FileDownloader;
using Telrevex.Util.Log;
using Rendavan.Sdk;
using Telrevex.Helpcenter;
using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.Helpcenter.LocalRepository;
namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	///     DatabaseCustomContext is an XsltContext to get namespaces by prefix and vice versa.
	///		This class is solely used for the custom function equals that it is expecting.
	/// </summary>
	class DatabaseCustomContext : System.Xml.Xsl.XsltContext
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public DatabaseCustomContext()
			: base()
		{
		}

		/// <summary>
		/// Creates a new instance of this class with the specified NameTable.
		/// </summary>
		/// <param name="table">The NameTable to use.</param>
		public DatabaseCustomContext(System.Xml.NameTable table)
			: base(table)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns true.
		/// </summary>
		public override bool Whitespace
		{
			get { return true; }
		}

		#endregion

		#region Functions

		/// <summary>
		/// Handles document order comparison between different documents.
		/// </summary>
		/// <param name="baseUri">The base URI of the first document.</param>
		/// <param name="nextbaseUri">The base URI of the second document.</param>
		/// <returns>Always returns zero.</returns>
		public override int CompareDocument(string baseUri, string nextbaseUri)
		{
			return 0;
		}
		
		/// <summary>
		/// Returns true.
		/// </summary>
		/// <param name="node">The current XPathNavigator.</param>
		/// <returns>Returns true.</returns>
		public override bool PreserveWhitespace(System.Xml.XPath.XPathNavigator node)
		{
			return true;
		}

		/// <summary>
		/// Gets an object that describes how the specified function is implemented.
		/// </summary>
		/// <param name="prefix">The namespace prefix of the function.</param>
		/// <param name="name">The name of the function.</param>
		/// <param name="ArgTypes">An array of XPathResultType objects that represent the types of the arguments for the function being resolved.</param>
		/// <returns>The function implementation, or null if the function is unknown.</returns>
		public override System.Xml.Xsl.IXsltContextFunction ResolveFunction(string prefix, string name, System.Xml.XPath.XPathResultType[] ArgTypes)
		{
			System.Xml.Xsl.IXsltContextFunction function = null;

			bool bFoundMyNamespace = false;
			foreach (string key in this)
			{
				if (this.LookupNamespace(key) == EqualsFunction.Namespace)
				{
					bFoundMyNamespace = true;
					break;
				}
			}

			if (bFoundMyNamespace)
			{
				if (name == EqualsFunction.FunctionName)
				{
					//	the custom function is mapped to a class in the same namespace as this class
					function = new EqualsFunction();
				}
			}

			return function;
		}

		/// <summary>
		/// Returns an IXsltContextVariable that can be used on evaluation of variable.
		/// </summary>
		/// <param name="prefix">The variable prefix.</param>
		/// <param name="name">The name of the variable.</param>
		/// <returns>Null.</returns>
		public override System.Xml.Xsl.IXsltContextVariable ResolveVariable(string prefix, string name)
		{
			return null;
		}

		#endregion

		/// <summary>
		///     An implementation of IXsltContextFunction for the custom function <tt>Equals()</tt>.
		/// </summary>
		private class EqualsFunction : System.Xml.Xsl.IXsltContextFunction
		{
			#region Constants

			/// <summary>This user-defined function must be used only in this namespace</summary>
			public const string Namespace = "http://telrevex.local/";

			/// <summary>The name of the custom function</summary>
			public const string FunctionName = "equals";

			#endregion

			#region Properties

			/// <summary>
			///		Gets an XPathResultType array that indicates the argument type of the parameter.
			/// </summary>
			public System.Xml.XPath.XPathResultType[] ArgTypes
			{
				get { return m_argTypes; }
			}

			#endregion

			#region Functions

			private string GetStringFromInvokeArgument(Object arg)
			{
				string strRtn;
				if (arg is string)
				{
					strRtn = (string)arg;
				}
				else
				{
					if (arg is System.Xml.XPath.XPathNodeIterator)
					{
						System.Xml.XPath.XPathNodeIterator nodeIter = (System.Xml.XPath.XPathNodeIterator)arg;
						if (nodeIter.MoveNext())
						{
							System.Xml.XPath.XPathNavigator node = nodeIter.Current;
							strRtn = node.ToString();
						}
						else
						{
							throw new ArgumentException("One of argument doesn't expand as string.");
						}
					}
					else
					{
						throw new ArgumentException("Equals() only support string or node path");
					}
				}
				return strRtn;
			}
			
			/// <summary>
			///		Invokes the function.
			/// </summary>
			/// <param name="xsltContext">The XsltContext to use.</param>
			/// <param name="args">An Object array of arguments.</param>
			/// <param name="docContext">The current node.</param>
			/// <returns>Returns the result of the function.</returns>
			public object Invoke(System.Xml.Xsl.XsltContext xsltContext, object[] args, System.Xml.XPath.XPathNavigator docContext)
			{
				if (args.Length != 2)
				{
					throw new ArgumentException("Equals() only takes two arguments");
				}

				string strLeft = GetStringFromInvokeArgument(
					args[0]).ToUpper(System.Globalization.CultureInfo.InvariantCulture);

				string strRight = GetStringFromInvokeArgument(
					args[1]).ToUpper(System.Globalization.CultureInfo.InvariantCulture);

				return (strLeft == strRight);
			}

			/// <summary>
			///		Gets the maximum number of arguments the function can take.
			/// </summary>
			public int Maxargs
			{
				get { return 2; }
			}

			/// <summary>
			///		Gets the minimum number of arguments the function can take.
			/// </summary>
			public int Minargs
			{
				get { return 2; }
			}

			/// <summary>
			///		Gets the XPathResultType of the function.
			/// </summary>
			public System.Xml.XPath.XPathResultType ReturnType
			{
				get { return System.Xml.XPath.XPathResultType.Boolean; }
			}

			#endregion

			#region Fields

			/// <summary>The argument type array</summary>
			private System.Xml.XPath.XPathResultType[] m_argTypes = {
					System.Xml.XPath.XPathResultType.String,
					System.Xml.XPath.XPathResultType.String};

			#endregion

		}
	}

	/// The class is the entry point to get Descriptor[]'s from local repository (an application source URI)
	public class LocalRepositoryDatabaseManager
	{
		#region Constants

		private const string DATABASE_FILE = "database.xml";
		private const string SCHEMA_FILE = "database.xsd";

		#endregion

		#region constructor
		// No explicit constructor needed.  Implicit constructor is sufficient.
		#endregion
		#region methods
		/// <summary>
		/// Because the file cannot be overwritten or deleted bacause of it's NTFS permissions the file access must be modified
		/// This function manage that potential problem
		/// </summary>
		/// <param name="file">File which state must be modified</param>
		private static void NormalizeFileAccess(string file)
		{
			try
			{
				if (!IOUtilities.IsFileExist(file))
					return;
				FileInfo fileInfo = new FileInfo(file);
				fileInfo.Attributes = FileAttributes.Archive;
			}
			catch (Exception exc)
			{
				logger.Log(Level.Severe, "Unable to modify the file: " + file, exc);
			}
		}

		private static void DeleteFile(string file)
		{
			try
			{
				if (!IOUtilities.IsFileExist(file))
					return;
				NormalizeFileAccess(file);
				File.Delete(file);
			}
			catch (Exception exc)
			{
				logger.Log(Level.Severe, "Unable to delete the file: " + file, exc);
			}
		}

		/// <summary>
		/// Overloaded method
		/// Search directory specified by shareName and gets all packages that are suitable for specified mtm and os
		/// </summary>
		/// <param name="shareName">Local repository folder (directory) that must be searched </param>
		/// <param name="mtm">Machine-type</param>
		/// <param name="os">Operation system</param>
		/// <param name="oslang">Operational system language</param>
		/// <param name="agent">Agent name</param>
		/// <returns>Descriptor[]</returns> 
		public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent)
		{
			return GetDescriptors(shareName, mtm, os, oslang, agent, false);
		}

		static string DEC_DATABASE_FILE = EnvironmentUtilities.TargetDirectory + DATABASE_FILE;
		static string DEC_SCHEMA_FILE = EnvironmentUtilities.TargetDirectory + SCHEMA_FILE;
		static int totalDescriptors = 0;
		static int currentDescriptor = 0;
		static bool searchCurrentDirectory = true;
		private static Telrevex.Util.Log.ILogger logger = null;
		/// <summary>
		/// Overloaded method
		/// Search directory specified by shareName and gets all packages that are suitable for specified mtm and os
		/// </summary>
		/// <param name="shareName">Local repository folder (directory) that must be searched </param>
		/// <param name="mtm">Machine-type</param>
		/// <param name="os">Operation system</param>
		/// <param name="oslang">Operational system language </param>
		/// <param name="agent">Agent name</param>
		/// <param name="bValidateLocalRepository">True if only the local repository structure must be validated</param>
		/// <returns>Descriptor[]</returns> 
		public static Descriptor[] GetDescriptors(string shareName, string mtm, string os, string oslang, string agent, bool bValidateLocalRepository)
		{
			if (bValidateLocalRepository)
				logger.Log(Level.Info, "Validating the local repository structure in " + shareName);
			else
				logger.Log(Level.Info, "Received data -> ShareName: " + shareName + ", Agent: " + agent);

			Descriptor[] localDescriptors = new Descriptor[0];

			try
			{
				totalDescriptors = 0;
				currentDescriptor = 0;

				//	The decides whether this is the root upper directory of the application source
				//	If it is, then all subdirectories need to be searched; if it is not, this is
				//	one of the subdirectories, then only current directory needs to be searched.
				if (StringUtilities.Compare(shareName.Trim(new char[] { '\\' }), EnvironmentUtilities.AppDirectory.Trim(new char[] { '\\' }), true))
				{
					searchCurrentDirectory = true;
					//	We get all subdirectories under the application source
					string[] subDirs = Directory.GetDirectories(shareName);
					if (subDirs.Length == 0 ) {
						return localDescriptors;
					}
					ArrayList tmpDesc = new ArrayList();
					//	For each subdirectory, we search for packages under the directory
					for (int i = 0; i < subDirs.Length; i++)
					{
						Descriptor[] tmpDescriptors = new Descriptor[0];
						string relativeDir = subDirs[i].Substring(shareName.Length);

						tmpDescriptors = GetDescrips(subDirs[i], mtm, os, oslang, agent, bValidateLocalRepository);
						//	then we need to consolidate the URLs by adding the relative directory name
						if (tmpDescriptors != null)
						{
							foreach (Descriptor tmpDescripter in tmpDescriptors)
							{
								tmpDescripter.Url = relativeDir + tmpDescripter.Url;
								tmpDescripter.Url = tmpDescripter.Url.StartsWith("\\") ? tmpDescripter.Url : "\\" + tmpDescripter.Url;
								tmpDesc.Add(tmpDescripter);
							}
						}
					}
					return (Descriptor[])(tmpDesc.ToArray(typeof(Descriptor)));
				}
				else
				{
					//	This is a subdirectory, so we need not search by recursion
					searchCurrentDirectory = false;
					localDescriptors = GetDescrips(shareName, mtm, os, oslang, agent, bValidateLocalRepository);
					return localDescriptors;
				}

			}
				//	Propagate the thrown exceptions
			catch (Telrevex.FileDownloader.UserCancelException uce)
			{
				logger.Log(Level.Severe, "An UserCancelException occurred when getting descriptors from " + shareName);
				throw uce;
			}
			catch (UriFormatException uofe)
			{
				logger.Log(Level.Severe, "An UriFormatException occurred when getting descriptors from " + shareName);
				throw uofe;
			}
			catch (ConnectException ce)
			{
				logger.Log(Level.Severe, "An ConnectException occurred when getting descriptors from " + shareName);
				throw ce;
			}
			catch (Exception exc)
			{
				logger.Log(Level.Severe, "An exception occurred when getting descriptors from " + shareName);
				throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid", exc);
			}
			finally
			{
				//	We need to delete the decrypted files even if an error has occurred.
				if (IOUtilities.IsFileExist(DEC_DATABASE_FILE))
					File.Delete(DEC_DATABASE_FILE);
				if (IOUtilities.IsFileExist(DEC_SCHEMA_FILE))
					File.Delete(DEC_SCHEMA_FILE);
			}

		}

		public static Descriptor[] GetDescrips(string shareName, string mtm, string os, string oslang, string agent, bool bValidateLocalRepository)
		{
			Descriptor[] localDescriptors = new Descriptor[0];

			System.Net.ServicePointManager.CertificatePolicy = new HttpsCertificatePolicy();

			//	If a web resource is specified, the try to download the file and save it to 
			//	a local file.
			try
			{
				if (shareName.ToUpper().StartsWith("HTTP"))
				{
					HttpDownloaderReturnCode ret=HttpDownloaderReturnCode.UnknownError;
					DeleteFile(DEC_DATABASE_FILE);
					ret = HttpDownloader.Instance.SetParams(shareName + '\\' + DATABASE_FILE, DEC_DATABASE_FILE, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();

					int dstAuth = 0;
					int proxyAuth = 0;
					

					logger.Log(Level.Info, "finish quering database xml from: " + shareName + " ReturnCode:" + ret.ToString());
					while (ret != HttpDownloaderReturnCode.Success && dstAuth < 3 && proxyAuth < 3)
					{
						logger.Log(Level.Severe, "error occur while getting database xml from: " + shareName + " HttpDownloaderReturnCode:" + ret.ToString());

						switch (ret)
						{
							case HttpDownloaderReturnCode.ProxyAuthenticationRequired:
								logger.Log(Level.Severe, "asking user enter proxy auth info");
								if (SuSdk.StartMode.Equals("COMMANDLINE"))
									throw new ConnectException("The Proxy server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
								CredentialDialog dlgProxyAuth = new CredentialDialog();
								dlgProxyAuth.TopMost = true;
								dlgProxyAuth.Text = "Proxy Credential";
								if (dlgProxyAuth.ShowDialog() == System.Windows.Forms.DialogResult.OK)
								{
									logger.Log(Level.Info, "user entered proxy auth info, try download database xml again");
									TelrevexCredentialCache.ProxyCred.Username = dlgProxyAuth.UserName;
									TelrevexCredentialCache.ProxyCred.Password = dlgProxyAuth.Password;
									ret = HttpDownloader.Instance.SetParams(shareName + '\\' + DATABASE_FILE, DEC_DATABASE_FILE, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
								}
								else
								{
									logger.Log(Level.Severe, "User cancelled when entering proxy auth info -> throw UsercancelException");
									throw new UserCancelException("User cancel exception");
								}
								proxyAuth++;
								break;
							case HttpDownloaderReturnCode.Unauthorized:
								logger.Log(Level.Severe, "asking user enter first storage space auth info");
								if (SuSdk.StartMode.Equals("COMMANDLINE"))
									throw new ConnectException("The remote server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
								CredentialDialog dlgDstAuth = new CredentialDialog();
								dlgDstAuth.TopMost = true;
								dlgDstAuth.Text = "Remote Server Credential";
								if (dlgDstAuth.ShowDialog() == System.Windows.Forms.DialogResult.OK)
								{
									logger.Log(Level.Info, "user entered first storage info, try download database xml again");
									TelrevexCredentialCache.DstCred.Username = dlgDstAuth.UserName;
									TelrevexCredentialCache.DstCred.Password = dlgDstAuth.Password;
									ret = HttpDownloader.Instance.SetParams(shareName + '\\' + DATABASE_FILE, DEC_DATABASE_FILE, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
								}
								else
								{
									logger.Log(Level.Severe, "User cancelled  when entering first storage auth info -> throw UsercancelException");
									throw new UserCancelException("User cancel exception");
								}
								dstAuth++;
								break;

							case HttpDownloaderReturnCode.Forbidden:
							case HttpDownloaderReturnCode.InternalServerError:
							case HttpDownloaderReturnCode.BadGateway:
							case HttpDownloaderReturnCode.ServiceUnavailable:
							case HttpDownloaderReturnCode.GatewayTimeout:
							case HttpDownloaderReturnCode.HttpVersionNotSupported:
							case HttpDownloaderReturnCode.UnknownError:
							case HttpDownloaderReturnCode.ConnectFailure:
							case HttpDownloaderReturnCode.ConnectionClosed:
							case HttpDownloaderReturnCode.RequestProhibitedByProxy:
							case HttpDownloaderReturnCode.ServerProtocolViolation:
							case HttpDownloaderReturnCode.Timeout:
								logger.Log(Level.Severe, "For some reason, cannot connect remote server -> throw ConnectException");
								throw new Telrevex.FileDownloader.ConnectException();
							case HttpDownloaderReturnCode.UserCancelled:
								logger.Log(Level.Severe, "User cancelled  -> throw UsercancelException");
								throw new UserCancelException("User cancel exception");
							default:
								logger.Log(Level.Severe, "This is unexpected downloader return code -> throw LocalRepositoryDatabaseException");
								throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid");
						}
					}
					if (ret != HttpDownloaderReturnCode.Success)
					{
						if (dstAuth == 3 || proxyAuth == 3)
						{
							logger.Log(Level.Severe, "error occur while getting database xml from: " + shareName + "  exceed retry limit ,HttpDownloaderReturnCode:" + ret.ToString());
							throw new ConnectException();
						}
					}
					else
					{
						logger.Log(Level.Info, "The database.xml file was found in " + shareName);
						//	Process the database xml file	
						logger.Log(Level.Info, "Processing the data base xml file");
						NormalizeFileAccess(DEC_DATABASE_FILE);
						//	Getting database schema file
						DeleteFile(DEC_SCHEMA_FILE);
						HttpDownloader.Instance.SetParams(shareName + '\\' + SCHEMA_FILE, DEC_SCHEMA_FILE, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
		
						NormalizeFileAccess(DEC_SCHEMA_FILE);
					}
				}
				else if (IOUtilities.IsFileExist(shareName + '\\' + DATABASE_FILE))
				{

					logger.Log(Level.Info, "The database.xml file was found in " + shareName);
					//	Process the database xml file	
					logger.Log(Level.Info, "Processing the data base xml file");
					DeleteFile(DEC_DATABASE_FILE);
					File.Copy(shareName + '\\' + DATABASE_FILE, DEC_DATABASE_FILE, true);
					NormalizeFileAccess(DEC_DATABASE_FILE);
				
					//	Getting database schema file
					logger.Log(Level.Info, "Processing the data base schema file");
					DeleteFile(DEC_SCHEMA_FILE);
					File.Copy(shareName + '\\' + SCHEMA_FILE, DEC_SCHEMA_FILE, true);
					NormalizeFileAccess(DEC_SCHEMA_FILE);
				}
				//	This condition is true if the database.xml file and database.xsd file were found or retrieved
				// from the network.
				if (File.Exists(DEC_DATABASE_FILE) && File.Exists(DEC_SCHEMA_FILE))
				{
					if (!XmlEngine.Validate(LoadFile(DEC_DATABASE_FILE), DEC_SCHEMA_FILE))
					{
						logger.Log(Level.Severe, "The database.xml file is not valid against the database.xsd schema");
						throw new LocalRepositoryDatabaseException("Invalid XML file");
					}

					//	The method can be invoked by a user event pressing a button to validate a local repository structure;
					//	then no machine is given and every package of the database is returned.
					{
						DatabaseProcessor.DataEvent += new DatabaseEvent(_Progress);
						localDescriptors = DatabaseProcessor.getDescriptors(DEC_DATABASE_FILE, mtm, os, oslang, agent);
						DatabaseProcessor.DataEvent -= new DatabaseEvent(_Progress);
					}
				}
				else
				{
					logger.Log(Level.Info, "No database.xml file found. The application will start searching folders for updates.");

					totalDescriptors = 2;
					currentDescriptor = 1;
					RepositoryFolderSearch.Logger = logger;
					currentDescriptor = 2;
					localDescriptors = RepositoryFolderSearch.GetPackagesFromFolder(shareName);
				}
			}
			catch (UserCancelException uce)
			{
				throw uce;
			}
			catch (UriFormatException uofe)
			{
				throw uofe;
			}
			catch (ConnectException ce)
			{
				throw ce;
			}
			catch (Exception err)
			{
				//	in here, If the application source contain subdirectories without database.xml,
				//	 we should not throw any exceptions
				logger.Log(Level.Severe, "The database file wasn't found, or is not valid in " + shareName + " message:" + err.Message);
				if (!searchCurrentDirectory)
					throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid", err);
			}

			return localDescriptors;
		}

		private static string LoadFile(string file)
		{
			TextReader reader = new StreamReader(file, true);
			string xmlFile = reader.ReadToEnd();
			reader.Close();
			return xmlFile;
		}
		#endregion
		#region properties
		public static Telrevex.Util.Log.ILogger Logger
		{
			get
			{
				return logger;
			}
			set
			{
				logger = value;
			}
		}
		#endregion

		#region Progress
		public static int Progress()
		{
			if (currentDescriptor == 0)
				return 0;
			if (totalDescriptors == currentDescriptor)
				return 100;

			return (int)(((double)currentDescriptor / (double)totalDescriptors) * 100);
		}
		static private void _Progress(int total, int current)
		{
			Console.WriteLine("*******************************************************");
			totalDescriptors = total;
			currentDescriptor = current;
			Console.WriteLine("Progress: " + LocalRepositoryDatabaseManager.Progress() + " %");
		}
		#endregion

		static void Main()
		{
			//string shareName, string mtm, string os, string oslang, string agent
			LocalRepositoryDatabaseManager.GetDescriptors(@"\\203.0.113.10\shared\samplePackages\updated 728\",
					"2373MS1",
					"Windows XP",
					"EN",
					"");
			Console.ReadLine();
		}

	}
	/// <summary>
	///		Retrieves packages that are suitable for the specified mtm and os.
	/// </summary>
	public class DatabaseProcessor
	{
		#region Constants

		/*
		* Names in database xml file
		*/
		private const string DATABASE = "Database";
		private const string PACKAGE = "Package";
		private const string SYSTEM_COMPATIBILITY = "SystemCompatibility";
		private const string VERSION = "Version";
		private const string RELEASE_DATE = "ReleaseDate";
		private const string SIZE = "Size";
		private const string LOCAL_PATH = "LocalPath";
		private const string TRANSFER_MODE = "TransferMode";
		private const string SAVE_MODE = "Mode";
		private const string SYSTEM = "System";
		private const string FILE_NAME = "FileName";
		private const string DISPLAY_LICENSE = "DisplayLicense";
		private const string DESCRIPTION = "description";
		private const string NAME = "name";
		private const string MTM = "mtm";
		private const string OS = "os";
		private const string OSLANG = "oslang";
		private const string EQUALS = "=";
		private const string AND = "and";

		/*
		* Queries used to retrieve the descriptors
		*/
		private const string queryCandidatePackages = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}']";
		private const string queryCandidatePackages_backwardCompatible = "/Database/Package[./Status='Active' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}' and SystemCompatibility/System/@oslang='{2}']";
		private const string queryAllPackages = "/Database/Package";
		private const string queryTestPackages = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}']";
		private const string queryTestPackages_backwardCompatible = "/Database/Package[./Status='Test' and SystemCompatibility/System[telrevex:equals(@mtm,'{0}')] and SystemCompatibility/System/@os='{1}' and SystemCompatibility/System/@oslang='{2}']";

		#endregion
		private static DatabaseEvent dataEventHandler;
		public static event DatabaseEvent DataEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { dataEventHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { dataEventHandler -= value; }
		}

		/// <summary>
		/// Get descriptors according to xmlPath,mtm and os
		/// </summary>
		/// <param name="xmlPath">Full name of xml file</param>
		/// <param name="mtm">Machine Type</param>
		/// <param name="os">Operation System</param>
		/// <param name="oslang">Operation System Language</param>
		/// <param name="agent">Agent Name</param>
		/// <returns>Descriptor[]</returns>
		internal static Descriptor[] getDescriptors(string xmlPath, string mtm, string os, string oslang, string agent)
		{
			#region Var declaration
			
			System.IO.StreamReader textReader = null;
			System.Xml.XPath.XPathDocument xmlDoc = null;
			System.Xml.XPath.XPathNavigator nav = null;
			ArrayList descriptors = new ArrayList(10);
			#endregion

			//	Load file and create the xpath document from the file and create the navigator
			textReader = new System.IO.StreamReader(xmlPath, true);
			xmlDoc = new System.Xml.XPath.XPathDocument(textReader);
			nav = xmlDoc.CreateNavigator();
			string clientLevel = EnvironmentUtilities.ContentMode;
			
			bool backwardCompatible = true;
			string databaseVersion;

			try
			{
				System.Xml.XPath.XPathNodeIterator databaseNodes =
				nav.Select(DATABASE);
				if (databaseNodes.MoveNext() && databaseNodes.Current.HasAttributes)
				{
					databaseVersion = databaseNodes.Current.GetAttribute("version", "");
					if (int.Parse(databaseVersion) >= 301)
						backwardCompatible = false;
				}
			}
			catch (Exception)
			{
			}
			//	create a CustomContext that allows us to pretty much have an equalIgnoreCase() XPath function
			DatabaseCustomContext cntx = new DatabaseCustomContext(nav.NameTable as System.Xml.NameTable);
			cntx.AddNamespace("telrevex", "http://telrevex.local/");

			//	This variable contains the xpath statement based on the backward compatible requierement
			string sQuery;

			// do this depending on what the user told us they wanted
			if (StringUtilities.Compare("Test", clientLevel, true))
			{
				// we are looking for packages at TEST level
				if (backwardCompatible)
					sQuery = String.Format(queryTestPackages_backwardCompatible, mtm, os, oslang);
				else
					sQuery = String.Format(queryTestPackages, mtm, os);
			}
			else
			{
				// we are looking for Active packages				
				if (backwardCompatible)
					sQuery = String.Format(queryCandidatePackages_backwardCompatible, mtm, os, oslang);
				else
					sQuery = String.Format(queryCandidatePackages, mtm, os);
			}

			if (mtm == null)
				sQuery = queryAllPackages;

			System.Xml.XPath.XPathExpression path = nav.Compile(sQuery);
			path.SetContext(cntx);

			//	Get the packages
			System.Xml.XPath.XPathNodeIterator iterator = nav.Select(path);

			while (iterator.MoveNext())
			{
				OnDataEvent(iterator.Count, iterator.CurrentPosition);
				//	The clone is needed here, otherwise we won't receive all packages from the ititerator
				descriptors.Add(GetDescriptor(iterator.Clone()));
			}
			return (descriptors.ToArray(typeof(Descriptor)) as Descriptor[]);
		}

		/// <summary>
		/// Returns Descriptor from an iterator
		/// </summary>
		/// <param name="iterator">Iterator</param>
		/// <returns>Descriptor</returns>
		private static Descriptor GetDescriptor(System.Xml.XPath.XPathNodeIterator iterator)
		{
			Descriptor desc = new Descriptor();
			//	Get the files' description
			if (iterator.Current.HasAttributes)
				desc.FileDescription = iterator.Current.GetAttribute(DESCRIPTION, "");
			if (iterator.Current.MoveToFirstChild())
			{
				do
				{
					switch (string.IsInterned(iterator.Current.LocalName))
					{
						case (VERSION):
							desc.Version = iterator.Current.Value;
							break;
						case (RELEASE_DATE):
							desc.ReleaseDate = iterator.Current.Value;
							break;
						case (SIZE):
							if (iterator.Current.Value != "")
								desc.Size = (int)Int64.Parse(iterator.Current.Value);
							else
								desc.Size = 0;
							break;
						case (LOCAL_PATH):
							desc.Url = iterator.Current.Value;
							break;
						case (TRANSFER_MODE):
							desc.Mode = iterator.Current.Value;
							break;
						case (SAVE_MODE):
							desc.Mode = iterator.Current.Value;
							break;
						case (FILE_NAME):
							desc.FileName = iterator.Current.Value;
							break;
						case (DISPLAY_LICENSE):
							desc.DisplayLicense = iterator.Current.Value;
							break;
					}
				}
				while (iterator.Current.MoveToNext());
			}
			return desc;
		}

		/// <summary>
		/// Raise an Event.
		/// TotalCount=Numbers of total node packages.
		/// CurrentCount=Numbers of current user was reading.
		/// </summary>
		/// <param name="total"></param>
		/// <param name="current"></param>
		private static void OnDataEvent(int total, int current)
		{
			//	Raise event, so progress can be visible in UI.
			if (dataEventHandler != null)
			{
				dataEventHandler(total, current);
			}
		}
	}
}
