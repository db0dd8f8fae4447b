/*
 * Startup entry point for the installer: Main requires administrator rights and a single running
 * instance, preloads Tools.dll and a RichTextBox, then fills the shared static InfoUtilities
 * settings (application, log, egather and repository paths, build date and version) before passing
 * the arguments to LaunchApplication. LaunchApplication lets the configuration file and then a
 * -log argument override the log location, and lets the environment manager's path or a
 * REPOSITORY/CONTINUEINSTALL argument override the repository. It then dispatches on the first
 * argument to one of the GUI, command-line, continue-after-reboot or relevancy starters. The order
 * matters because each step overwrites defaults written by the one before it.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Rendavan;
using Rendavan.Util;
using Rendavan.Environment;
using Rendavan.Sdk;
using Rendavan.Gui;
using Rendavan.Gui.Util;
using Telrevex;
using Telrevex.Util;
using System.Xml;
using Rendavan.CommandLine;
using Rendavan.GenericPackageInstaller;


namespace Rendavan
{
	/// <summary>
	/// Owns startup; per-run state is the command-line and relevancy objects and the repository
	/// path, while most settings live in static InfoUtilities and EnvironmentUtilities members.
	/// </summary>
	public class Startup
	{
		private const string GUI = "GUI";
		private const string REPOSITORY = "REPOSITORY";
		private const string LOG = "LOG";
		private const string APPNAME = "ThinInstaller";
		/// <summary>
		/// The first argument is compared to these after every '/' and '-' is stripped, so "/CM"
		/// and "-CM" both select command-line mode.
		/// </summary>
		private const string COMMANDLINE      = "CM";
		private const string RELEVANCY        = "relevancy";
        private const string CONTINUE_INSTALLING = "CONTINUEINSTALL";
		private const string LOGS_FOLDER = "logs";

		private CommandLineParameters cmdLine = null;
		private RelevancyEntry relEntry       = null;
		/// <summary>
		/// Filled from EnvironmentManager in LaunchApplication and passed by value to
		/// ParsePathOfRepo, so changes made there don't reach this field.
		/// </summary>
		private string repoPath    = string.Empty;
		private string logPath     = string.Empty;

        /// <summary>
        /// Call to this dummy method forces .net loader to load the Tools.dll file in the same directory of the executable.
        /// </summary>
        /// <returns>Zero(0).</returns>
		[DllImport( "Tools.dll" )]
		private static extern int DoNothing();

		/// <summary>
		/// Application entry point.
		/// </summary>
		/// <param name="args"></param>
		/// <returns>Returns the application's exit code.</returns>
		[STAThread]
		public static int Main( string[] args )
		{
            /* Use the folder of the executable as the working directory. */
            System.Environment.CurrentDirectory = Directory.GetParent( 
                System.Windows.Forms.Application.ExecutablePath).FullName;

            // A non-administrator run returns 1 before the singleton is claimed, so the finally
            // block with Singleton.Dispose is not reached.
            if (!EnvironmentUtilities.IsAdministrator)
                return 1;
            
            try 
            {
				// A second instance shows a message (unless in command-line mode) and returns 1;
				// the finally still runs Singleton.Dispose.
				if( !Singleton.AmIFirst( APPNAME ) ) {
					
					ShowSingletonMessage( args );
					return 1;
				}
				
				try
				{
					/* Force .net to load Tools.dll in directory same as the exe case ... */
					DoNothing();
                    
					/* ... forces RichTextBox reference to load ...*/
					System.Windows.Forms.RichTextBox rtb = new System.Windows.Forms.RichTextBox();
				}
				catch ( Exception exception ) {
                    
					// A failure to preload Tools.dll or RichTextBox is only printed; startup
					// continues.
					Console.WriteLine(exception.Message);
				}

                // Must run before LaunchApplication, which overwrites the log and repository
                // defaults set here.
                SetDirectoryInfo();
				GetBuildDateVersion();

				Startup objStartup = new Startup();
				objStartup.LaunchApplication( args );

				// The exit code is read from the static AppReturnCode whichever mode ran.
				return Rendavan.CommandLine.CommandLineParameters.AppReturnCode;
			}
			catch( Exception exception ) {
				
				// Any exception escaping startup gives exit code 1.
				Console.WriteLine(exception.Message);				
				return 1;

			}
			finally {
				
				Singleton.Dispose();
			}
		}

		/// <summary>
		/// Reads ThinInstaller.exe.configuration next to the assembly; a LogPath child of the root
		/// element whose text is non-empty and not "DEFAULT" in any letter case overrides the log
		/// location. Malformed XML returns silently and keeps the defaults from SetDirectoryInfo.
		/// </summary>
		private static void GetConfigLogPath()
		{
			/* see if the configuration file exists */
			string filepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "ThinInstaller.exe.configuration";
			if (IOUtilities.IsFileExist(filepath))
			{
				string content;
				TextReader textReader = new StreamReader(filepath);
				content = textReader.ReadToEnd();
				textReader.Close();
				XmlTextReader reader = new XmlTextReader(new StringReader(content));
				// With no resolver, external entities and DTDs are not fetched while parsing.
				reader.XmlResolver = null;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.Load(reader);
				}
				catch(Exception)
				{
					return;
				}

				/* SelectSingleNode is on DocumentElement, which is <configuration> in the xml */
				string logNode = "";
				if (doc.DocumentElement.SelectSingleNode(@"LogPath") != null)
					logNode = doc.DocumentElement.SelectSingleNode(@"LogPath").InnerText;

				if ((logNode != string.Empty) && (logNode.ToUpper() != "DEFAULT"))
				{
					try
					{
						//if it is a file, set LogDirectory and LogName
						if (Path.HasExtension(logNode))
						{
							InfoUtilities.LogDirectory = Path.GetDirectoryName(logNode) + Path.DirectorySeparatorChar;
							InfoUtilities.LogName = Path.GetFileName(logNode);
						}
						//else it is just a directory, set LogDirectory only
						else
						{
							// Appending a backslash keeps the last segment:
							// GetDirectoryName("C:\Logs\") is "C:\Logs", and the separator is then
							// added back.
							InfoUtilities.LogDirectory = Path.GetDirectoryName(logNode + "\\") + Path.DirectorySeparatorChar;
							InfoUtilities.LogName = string.Empty;
						}
					}
					catch (Exception)
					{
						// A path the Path methods reject falls back to ThinInstallerLog under the
						// common application data folder with no log name.
						InfoUtilities.LogDirectory = Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), "ThinInstallerLog" ) ;
						InfoUtilities.LogName = string.Empty;
					}
				}
			}
		}
	

		/// <summary>
		/// The message box appears unless the first argument, with '/' and '-' removed, is "CM", so
		/// a second command-line instance exits without a dialog; the GUI is initialized in both
		/// cases.
		/// </summary>
		private static void ShowSingletonMessage( string[] args )
		{
			string invocationMode = "";
			if( args.Length > 0 )
			{
				invocationMode = args[ 0 ].Replace( "/", "");
				invocationMode = invocationMode.Replace( "-", "");
			}
			
			GUIManager.InitializeGUI();
			
			if( StringUtilities.Compare( invocationMode, COMMANDLINE, true ) == false )
				Rendavan.Gui.FlowScreens.Messages.ShowStaticMessage( 
					ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), 
					ResourceManager.ProductName, 
					"", 
					Rendavan.Gui.FlowScreens.Messages.MessageType.INFORMATION, 
					false );
		}

		/// <summary>
		/// Returns an empty string if reading the current directory throws.
		/// </summary>
		private static string GetCurrentDirectory
		{
			get
			{
				try{
					return System.Environment.CurrentDirectory;
				}catch(Exception exception){
					System.Console.WriteLine("Error while reading the registry." + exception.StackTrace );
				}
				return "";
			}
		}


		#region START GUI

		private void LaunchGUI()
		{
			System.Console.Error.WriteLine( "launchGUI" );
			// StartMode records for SuSdk how the run was started: "MANUAL" for GUI modes,
			// "COMMANDLINE" for command-line mode.
			SuSdk.StartMode = "MANUAL";
			GUIManager.StartSearchProgressGUI();
		}
		#endregion

		#region START GUI WITH REPOSITORY

		private void LaunchGuiRepo( string[] arguments )
		{
			PrintArray( "Launching GUI with parameters", arguments );
			SuSdk.StartMode = "MANUAL";
			// Drops the trailing backslash that the repository setters add, so "D:\Repo\" is
			// passed as "D:\Repo".
			GUIManager.StartGUI( InfoUtilities.SearchRepository.Substring(0, InfoUtilities.SearchRepository.Length-1 ));
		}

		#endregion

		#region START GUI WITH LOG FILE
		private void LaunchGuiLog( string[] arguments )
		{
			PrintArray( "Launching GUI with parameters", arguments );
			SuSdk.StartMode = "MANUAL";
			// When LogName is empty, the GUI gets only the log directory.
			GUIManager.StartGUI( Path.Combine(InfoUtilities.LogDirectory, InfoUtilities.LogName) );
		}

		#endregion

		#region START 'Command Line Mode'

		private void LaunchCommandLine( string[] arguments )
		{
			PrintArray( "Launching COMMAND LINE with parameters", arguments );
			SuSdk.StartMode = "COMMANDLINE";

			cmdLine = new CommandLineParameters();
			// The arguments here exclude the mode switch itself.
			cmdLine.StartCommanLineParameters( arguments );
		}

		#endregion

		#region START 'Relevancy'

		private void LaunchRelevancy( string [] arguments )
		{
			SuSdk.StartMode = "MANUAL";
			relEntry = new RelevancyEntry();
			relEntry.StartRelevancy( arguments ); 
		}

		#endregion

        #region START 'ContinueInstallingAfterReboot'

        /// <summary>
        /// StartMode is not set here, so SuSdk keeps whatever value it already has.
        /// </summary>
        private void LaunchContinueInstallingAfterReboot(string[] arguments)
        {
            ContinueAfterReboot continueAfterReboot = new ContinueAfterReboot();
            continueAfterReboot.StartAfterReboot(arguments);
        }
	
	    #endregion

        #region PRINT ARRAY
		/// <summary>
		/// Prints the contents of an array.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="arrayPrint">The array print.</param>
		private void PrintArray(string title, string[] arrayPrint)
		{
			// Writes the title and each item, separated by spaces, to standard error; any
			// exception, such as a null array, is printed and swallowed.
			try{
                
				System.Text.StringBuilder builder = new System.Text.StringBuilder( title );
                builder.Append(" ");
				for( int i = 0; i < arrayPrint.Length; i++ )
                {
                    builder.Append(arrayPrint[i]);
                    builder.Append(" ");
                }
				System.Console.Error.WriteLine( builder.ToString() );
			}catch( Exception exception ) {
				System.Console.Error.WriteLine( "This error should not halt the application. " + exception.Message );
			}
		}
		#endregion PRINT ARRAY

		#region GET LOG FILE NAME
		/// <summary>
		/// Joins every argument after position with spaces, rebuilding a path the shell split:
		/// {"-log","C:\My","Logs\a.txt"} at 0 gives "C:\My Logs\a.txt ", so directory "C:\My Logs\"
		/// and name "a.txt". With no backslash, the directory is empty and the whole trimmed text
		/// is the name.
		/// </summary>
		private void GetLogFileName(string[] args, int position)
		{
			string path = "";
			position++;

			for(;position < args.Length; position++)
				path += args[position] + " ";

			if (path != "")
			{
				InfoUtilities.LogDirectory	= path.Substring(0, path.LastIndexOf("\\") + 1);
				InfoUtilities.LogName 		= path.Trim().Substring(path.LastIndexOf("\\") + 1);
			}
		}
		#endregion

		#region GET REPOSITORY
		/// <summary>
		/// Joins the arguments after position into one path and stores it with a trailing
		/// backslash; installs go there if it is writable, otherwise to a ThinInstaller folder
		/// under the temp path.
		/// </summary>
		private void GetRepository(string[] args, int position)
		{
			string path = "";
			position++;

			for(;position < args.Length; position++)
				path += args[position] + " ";

			if (path != "")
			{
				if (path.Trim().EndsWith("\\"))
					InfoUtilities.SearchRepository = path.Trim();
				else
					InfoUtilities.SearchRepository = path.Trim() + "\\";

				InfoUtilities.IsRepositoryWritable = InfoUtilities.IfWritable(path.Trim());
				if (InfoUtilities.IsRepositoryWritable)
					InfoUtilities.InstallRepository = InfoUtilities.SearchRepository;
				else
					InfoUtilities.InstallRepository = Path.GetTempPath() + "\\ThinInstaller\\" ;
			}
		}
		#endregion

		#region SET DIRECTORY INFORMATION
		/// <summary>
		/// A writable application folder holds logs and egather; otherwise logs go to the common
		/// application data folder and egather and the target go under temp. If the assembly
		/// location throws, applicationDirectory stays empty and the CD and writability checks run
		/// on an empty string.
		/// </summary>
		private static void SetDirectoryInfo()
		{
			string applicationDirectory = string.Empty;
			try{
				applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + "\\";
                
				InfoUtilities.ApplicationDirectory = applicationDirectory ;
				EnvironmentUtilities.AppDirectory = applicationDirectory;
                
			}catch(Exception exception){
				System.Console.WriteLine("Error while getting the application directory."  + exception.StackTrace);
			}
            
			InfoUtilities.IsAppCDPath = InfoUtilities.IfCDPath(applicationDirectory);
			InfoUtilities.IsAppDirWritable = InfoUtilities.IfWritable(applicationDirectory);
			if (InfoUtilities.IsAppDirWritable)
			{
				InfoUtilities.LogDirectory	= InfoUtilities.ApplicationDirectory + "logs\\";
				InfoUtilities.EgatherFilePath	= InfoUtilities.ApplicationDirectory + "egather\\";
				EnvironmentUtilities.TargetDirectory = applicationDirectory;
                
			}
			else
			{
				// change log directory to the common application data folder
				InfoUtilities.LogDirectory	= Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), "ThinInstallerLog" );
				InfoUtilities.EgatherFilePath	= Path.GetTempPath() + "\\ThinInstaller\\" ;
				EnvironmentUtilities.TargetDirectory = Path.GetTempPath() + "\\ThinInstaller\\";
			}

			//init search repository to all
			InfoUtilities.SearchRepository = InfoUtilities.ApplicationDirectory;
			InfoUtilities.IsRepositoryWritable = InfoUtilities.IsAppDirWritable;
			if (InfoUtilities.IsRepositoryWritable)
				InfoUtilities.InstallRepository = InfoUtilities.SearchRepository;
			else
				InfoUtilities.InstallRepository = Path.GetTempPath() + "\\ThinInstaller\\" ;
		}
		#endregion

		#region GET BUILD DATE VERSION
		/// <summary>
		/// Expects ApplicationInfo.txt to start with two "key:value" lines, build date then
		/// version, and keeps the text after the first colon: "Version: 1.2" gives "1.2". A missing
		/// file, fewer lines or a line with no colon throws, and the exception is only printed.
		/// </summary>
		private static void GetBuildDateVersion()
		{
			TextReader fileReader = null;
			try
			{
				string applicationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).TrimEnd('\\') + "\\";
				string path = applicationDirectory + "ApplicationInfo.txt";
				fileReader  = new StreamReader(path);
				string[,] data = new string[2,2];
				for (int index = 0; index < 2; index ++)
				{
					string line = fileReader.ReadLine();
					string[] subString = line.Split ( new Char [] {':'} );
					data[index, 0] = subString[0];
					data[index, 1] = subString[1];
				}

				string buildTime = data[0, 1].Trim();				
				string buildVersion = data[1, 1].Trim();

				// Empty values leave the existing BuildDate and BuildVersion unchanged.
				if(buildTime.Length >0)
					InfoUtilities.BuildDate = buildTime;
				if(buildVersion.Length >0)
					InfoUtilities.BuildVersion = buildVersion;
			}
			catch(Exception exception)
			{
				System.Console.WriteLine(exception.Message);
			}
			finally
			{
				if (fileReader != null)
					fileReader.Close();
			}
		}
		#endregion

		#region PARSE PATH OF REPO
		/// <summary>
		/// Takes the value after the first REPOSITORY or CONTINUEINSTALL switch, if that value does
		/// not start with '-', and stops scanning; with no match, the environment manager's path
		/// passed in is kept.
		/// </summary>
		private static void ParsePathOfRepo(string[] arguments, string repoPath)
		{
			for(int index = 0; index < arguments.Length; index ++)
			{
				string mode = arguments[index].Replace( "-", "").Replace( "/", "");  
				if(StringUtilities.Compare( mode, REPOSITORY, true ))
				{
					if(index < arguments.Length - 1 && !arguments[index+1].StartsWith("-"))
					{
						repoPath = arguments[index+1];
						index ++;
						break;
					}
				}
                else if (StringUtilities.Compare(mode, CONTINUE_INSTALLING, true))
                {
                    if (index < arguments.Length - 1 && !arguments[index + 1].StartsWith("-"))
                    {
                        repoPath = arguments[index + 1];

                        if (!repoPath.EndsWith("\\"))
                            repoPath += "\\";

                        index++;
                        break;
                    }
                }
			}
			
			// A non-empty path becomes the search repository with a trailing backslash; installs
			// use it when writable, otherwise the temp ThinInstaller folder.
			if (!StringUtil.IsNullOrEmpty(repoPath))
			{
				InfoUtilities.SearchRepository = repoPath.EndsWith("\\") ? repoPath : repoPath + "\\";
				InfoUtilities.IsRepositoryWritable = InfoUtilities.IfWritable(repoPath);
				InfoUtilities.InstallRepository = InfoUtilities.IsRepositoryWritable ? InfoUtilities.SearchRepository : Path.GetTempPath() + "\\ThinInstaller\\";
			}
		}
		#endregion

		#region LAUNCH APPLICATION
		private void LaunchApplication( string[] args )
		{
			// Runs before the argument scan, so a -log argument wins over the configuration file.
			GetConfigLogPath();

			// See if the log option is yes
			if (args != null)
			{
				// Only the first -log or /log followed by a value that starts with neither '-' nor
				// '/' is applied.
				for (int index = 0; index < args.Length; index ++)
				{
					if (StringUtilities.Compare( args[index].Trim(), "-log", true  ) || StringUtilities.Compare( args[index].Trim(), "/log", true  ))
						if(index < args.Length - 1 && !args[index+1].StartsWith("-") && !args[index+1].StartsWith("/"))
						{
							try{
								string log = args[index+1];
								/* if it is a file, set LogDirectory and LogName */
								if (Path.HasExtension(log))
								{
									InfoUtilities.LogDirectory = Path.GetDirectoryName(log) + Path.DirectorySeparatorChar;
									InfoUtilities.LogName = Path.GetFileName(log);
								}
									/* else it is just a directory, set LogDirectory only */
								else
								{
									InfoUtilities.LogDirectory = Path.GetDirectoryName(log + "\\") + Path.DirectorySeparatorChar;
									InfoUtilities.LogName = string.Empty;
								}
							} catch (Exception) {
								InfoUtilities.LogDirectory = Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), "ThinInstallerLog" ) ;
								InfoUtilities.LogName = string.Empty;
							}
							break;
						}
				}
			}

			EnvironmentManager envMgr = EnvironmentManager.Instance;
			// The environment manager's repository is the default that a repository argument can
			// replace.
			repoPath = envMgr.RepositoryPath;
			ParsePathOfRepo(args, repoPath);

			if( args == null ||  args.Length == 0 ) {

				System.Console.Error.WriteLine( "The user did not send arguments" );
				LaunchGUI();
			}
			else {

				PrintArray( "User Parameters: ", args );
				
				// The mode is the first argument with all '/' and '-' removed.
				string invocationMode = args[ 0 ];
				invocationMode = invocationMode.Replace( "/", "");
				invocationMode = invocationMode.Replace( "-", "");

				ArrayList realArgs = new ArrayList( args );
				// This removes the stripped text, which matches args[0] only when it had no
				// prefix; for {"/CM","-x"} nothing is removed here, and the later Remove(args[0])
				// leaves {"-x"}. For {"CM"} the list empties here and no parameters are sent.
				realArgs.Remove( invocationMode );

				System.Console.Error.WriteLine( "Launching the application in mode: " + invocationMode );
				
				string[] extraParameters;
				if( realArgs.Count == 0 ) {
				    
					System.Console.Error.WriteLine( "Send zero parameters to the application" );
					extraParameters = new string[0];
				}
				else {
				    
					// The printed list can still include the original first argument; it is
					// removed on the next line.
					PrintArray( "Send the following parameters to the application:", (string[]) realArgs.ToArray( typeof( string ) ) );
					realArgs.Remove( args[ 0 ] );
					extraParameters = (string[]) realArgs.ToArray( typeof( string ) );
				}
		
				// An unknown mode is only reported on standard error, and Main then returns
				// AppReturnCode.
				if( StringUtilities.Compare( REPOSITORY, invocationMode, true ) )
					LaunchGuiRepo( extraParameters );
				else if( StringUtilities.Compare( LOG, invocationMode, true ) )
					LaunchGuiLog( extraParameters );
				else if( StringUtilities.Compare( COMMANDLINE, invocationMode, true ) )
					LaunchCommandLine( extraParameters );
                else if (StringUtilities.Compare(CONTINUE_INSTALLING, invocationMode, true))
                    LaunchContinueInstallingAfterReboot(extraParameters);
				else if( StringUtilities.Compare( RELEVANCY, invocationMode, true ) )
					LaunchRelevancy( extraParameters );
				else
					System.Console.Error.WriteLine( "You should not see this message, invalid invocation style " + invocationMode);
			}
		}
		#endregion
	}
}
