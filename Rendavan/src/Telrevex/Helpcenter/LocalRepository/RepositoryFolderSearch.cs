namespace Telrevex.Helpcenter.LocalRepository
{
	using System;
	using System.IO;
	using System.Collections;
	using Telrevex.Util.Log;
	
	using Telrevex.Helpcenter.Quest;
	using System.Globalization;

	/// <summary>
	/// This class is used to search in the repository shared resource, for
	/// any immediate subdirectory, containing a set of .xml files. This method only searches for the
	/// packages that are available on the repository and therefore satisfy the procedure call.
	/// </summary>
	/// <remarks>
	/// Here's an example of how to use this class:
	/// <code>
	/// //This call creates a list of packages that's eventually been uploaded for the user.
	///	Descriptor[] packages = 
	///		RepositoryFolderSearch.GetPackagesFromFolder(shareFolder);
	///		  </code>
	/// </remarks>
	public class RepositoryFolderSearch
	{
		//Constants
		private const string XML_EXTENSION = ".xml";

		/// <summary>
		/// General logger to handle what's going on.
		/// </summary>
		static private ILogger logger=null;

		/// <summary>
		/// Current searching folder.
		/// </summary>
		static public string CurrentSearchingFolder=null;

		/// <summary>
		/// The delegate used the notify the current searching folder.
		/// </summary>
		public static searchingFolderDelegate sfolderDelegate=null;

		/// <summary>
		///  The file list found.
		/// </summary>
		static ArrayList FileList;

		/// <summary>
		/// Gets and sets the logger for this class.
		/// </summary>
		static public ILogger Logger
		{
			set{logger = value;}
			get{return logger;}
		}
		
		//Function to search for a set of packages in a shared folder.
		/// <summary>
		/// method to return all the packages under a folder. Returns null if no package could be found.
		/// </summary>
		/// <param name="shareName">the name of the exported folder through a NetShare</param>
		/// <see cref="Telrevex.Helpcenter.Quest.Descriptor"/>.
		/// <returns>a list of Descriptor packs</returns>
		static public Descriptor[] GetPackagesFromFolder(string shareName)
		{
			// get subfolders directories
			string[] fileOrFolderArray = Directory.GetDirectories(shareName);
			FileList = new ArrayList();

			//If there are no folders directly under the root directory, we suppose this pc isn't a repository
			if( fileOrFolderArray.Length == 0 )
			{
				logger.Log(Level.Severe,"The repository folder is empty.");
				return null;
			}

			//Else we scan the repository to see available packages.	
			for(int i=0; i< fileOrFolderArray.Length;i++)
			{
				try
				{
					FindFile(fileOrFolderArray[i], shareName );
				}
				catch(Exception ex)
				{
					logger.Log(Level.Severe,"An error ocurred while accesing a directory under " 
						+shareName + " for the directory " + fileOrFolderArray[i]);
					System.Console.WriteLine("An error ocurred while accesing the repository contents. Message->"+ex.Message);
				}
			}
			return FileList.ToArray(typeof(Descriptor)) as Descriptor[];
		}
		
		static private void FindFile(string folder, string shareName) 
		{		
			#region findFolderDelegate
			if (sfolderDelegate != null)
			{	
				sfolderDelegate(folder);
			}
			#endregion
			DirectoryInfo diFolder = new DirectoryInfo(folder);
			ArrayList fileInfoArray = new ArrayList(diFolder.GetFiles());
		
			//So we create and malform our descriptor packet.
			Descriptor descriptorPack = new Descriptor();

			//We create a flag to see if we found any match in the current folder so we don't have to search the subfolders
			//because the shared folder like is:
			//%repository%(shared folder)=\mydocs\descriptorfiles\
			bool bMatch = false;

			//We identify all the source+xml files in this folder
			foreach (FileInfo file in fileInfoArray)
			{				
				//here theres a match so we handle the .xml file since a file coupled with .bin extensions that name
				//is called a package(see also Quest SuD specs.)
				if(file.Extension.ToLower(CultureInfo.InvariantCulture) == XML_EXTENSION 
					&& file.Name.ToLower(CultureInfo.InvariantCulture).StartsWith(diFolder.Name.ToLower(CultureInfo.InvariantCulture)))
				{
					if(logger.IsLoggeable(Level.Fine))
						logger.Log(Level.Fine,"Adding to candidate list->" +file.FullName);

					//This piece of code creates a new descriptor
					descriptorPack = new Descriptor();


					//we ignore the case because the file paths can come in varying cases(e.g.:E:\Repository, e:\repository)
					string shareLoweredName = file.FullName.ToLower(CultureInfo.InvariantCulture);
					string repositoryLoweredPath = shareName.ToLower(CultureInfo.InvariantCulture);
					// The Url is kept with backslashes, as its readers split it there, also where the
					// file system gives another separator.
					descriptorPack.Url = shareLoweredName.Substring( repositoryLoweredPath.Length ).Replace(Path.DirectorySeparatorChar, '\\');
					//we ensure it the path starts with a \ so that our application may reach the file to be downloaded.
					descriptorPack.Url = (descriptorPack.Url.StartsWith("\\")? 
						descriptorPack.Url:"\\" + descriptorPack.Url);

					//we create the descriptor packet
					descriptorPack.Size = (int)file.Length;
					descriptorPack.FileName = file.Name;

					//And the update the descriptor packets collection.
					FileList.Add(descriptorPack);

					//Update the flag so we don't go through all subfolders.
					bMatch = true;
				}
			}
			
			//If we couldn't find a match, it means the descriptor file must be in a subfolder.
			//So we recursively call this function to search through all folders under this one.
			if(!bMatch)
			{
				string[] subFolderArr = Directory.GetDirectories(folder);
				foreach(string subFolder in subFolderArr)
					FindFile(subFolder, shareName);
			}
		}

		/// <summary>
		/// Gets the .xml files directly under a folder.
		/// </summary>
		static private ArrayList GetFiles(string shareName)
		{
			ArrayList fileNameArray = new ArrayList();
			Descriptor descriptorPack = new  Descriptor();
			
			DirectoryInfo diFolder = new DirectoryInfo(shareName);
			ArrayList fileInfoArray = new ArrayList(diFolder.GetFiles());

			foreach (FileInfo file in fileInfoArray)
			{
				if(file.Extension.ToLower(CultureInfo.InvariantCulture) == XML_EXTENSION )
				{
					descriptorPack = new  Descriptor();
					descriptorPack.Url = file.FullName.ToLower();
					descriptorPack.Size = (int)file.Length;
					descriptorPack.FileName = file.Name.ToLower();
					fileNameArray.Add(descriptorPack);
				}
			}

			return fileNameArray;
		}

		//Function to search for a set of packages in a shared folder.
		static public ArrayList GetPackagesFromSubfolder(string shareName, ArrayList descriptorList )
		{
			// get subfolders directories
			string[] dirs = Directory.GetDirectories(shareName);
			descriptorList.AddRange(GetFiles(shareName));


			foreach(string dir in dirs)					
			{
				//recurrent function where all subfolders will be checked
				//for files			
				descriptorList = GetPackagesFromSubfolder(dir, descriptorList);
			}
			return descriptorList;
		}

		/// <summary>
		/// Check for files under a directory.
		/// </summary>
		static public Descriptor[] GetPackages(string shareName, bool searchPackageInSubfolder)
		{
			ArrayList fileAndFolderArr = new ArrayList();
			if( !searchPackageInSubfolder )
			{
				fileAndFolderArr = GetFiles(shareName);
			}
			else
			{
				fileAndFolderArr = GetPackagesFromSubfolder(shareName, new ArrayList());
			}
			return fileAndFolderArr.ToArray(typeof(Descriptor)) as Descriptor[];
		}
	}

	#region searchingFolderDelegatedefinition
	/// <summary>
	/// This is to let callers to know what folder is searching.
	/// </summary>
	public delegate void searchingFolderDelegate(string searchingFolder);
	#endregion
}
