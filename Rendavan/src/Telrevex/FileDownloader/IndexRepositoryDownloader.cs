using System;
using System.IO;
using System.Collections;
using Telrevex.Util;
using Telrevex.Util.Log;
using System.Windows.Forms;
using Telrevex.Web;
using Rendavan.Sdk;

namespace Telrevex.FileDownloader {
	
	/// <summary>
	/// Class ServerPathComparer
	/// Used to sort the list
	/// </summary>
   	public class ServerPathComparer : IComparer  {  
      
      // Compares the server paths of two FileToDownloadBean objects ignoring the case.
      int  IComparer.Compare( Object x, Object  y )  {  
         FileToDownloadBean filex = (FileToDownloadBean) x;
         FileToDownloadBean filey = (FileToDownloadBean) y;

         return( (new CaseInsensitiveComparer()).Compare(  filex.ServerPath, filey.ServerPath ) );  
      }  
      
   }  

	/// <summary>
	/// This class is the RepositoryDownloader downloader itself. This is the class that has all the logic in order
	/// to download the files from  the repository
	/// </summary>
	public class IndexRepositoryDownloader : DownloadReporter
	{
		/// <summary>
		/// This constant is used as the UNC prefix for a file path.
		/// </summary>
		private const string DOUBLE_SLASHES = "\\\\";

		/// <summary>
		/// This Object holds the list of paths to be downloaded
		/// <see cref="FileToDownloadBean"/>.
		/// </summary>
		private IList filetodownloadbeanlist = null;

		/// <summary>
		/// This variable hold the downloaded bytes so far. This variable is updated
		/// in the Download() method. At the end of the process the variables indicates
		/// the total downloaded bytes
		/// </summary>
		private long downloadedbytes = 0;
		
		/// <summary>
		/// This variable hold the total bytes that must be downloaded.
		/// </summary>
		private long totalbytes = 0;

		/// <summary>
		/// The size of the block used to download a file.
		/// </summary>
		private int blockSize = 8192;

		/// <summary>
		/// This variable is used as the indicator for the cancelation of the downloader
		/// process
		/// </summary>
		private bool finished = false;

		/// <summary>
		/// The Logger Used for this class.
		/// </summary>
		private ILogger logger = null;

		/// <summary>
		/// Indicates whether the CRC of the files has to be verified.
		/// </summary>
		private bool needCheckCRC = true;


		public IndexRepositoryDownloader()
		{}

		public IndexRepositoryDownloader(bool checkCRC)
		{
			needCheckCRC = checkCRC;
		}

		/// <summary>
		/// This Property is used to reference the Logger object in charge of the logging.
		/// </summary>
		public ILogger Logger
		{
			set{logger = value;}
			get{return logger;}
		}

		/// <summary>
		/// This property indicates if the downloader process has been finished or not
		/// <value>True if the downloader process was finished otherwise False</value>
		/// <see cref="Cancel()"/>.
		/// </summary>
		public bool Finished
		{
			get {return finished;}
		}

		/// <summary>
		/// This property holds the <see cref="FileToDownloadBean"/> that hs to be downloaded.
		/// </summary>
		/// <value>
		/// The list of <see cref="FileToDownloadBean"/> to be downloaded.
		/// </value>
		public IList FileToDownloadBeanList
		{
			set{filetodownloadbeanlist = value;}
			get{return filetodownloadbeanlist;}

		}
		
		/// <summary>
		/// This property hold the progress in percentage of the downloader process
		/// </summary>
		/// <value>
		/// Percentage
		/// </value>
		public int Progress
		{
			get
			{
				if(totalbytes != 0 )
					return (int)((DownloadedBytes*100)/TotalBytes);
				else
					return 0;
			}
		}


		/// <summary>
		/// The total bytes.
		/// </summary>
		public long TotalBytes
		{
			set{totalbytes = value;}
			get{return totalbytes;}
		}


		/// <summary>
		/// The downloaded bytes.
		/// </summary>
		public long DownloadedBytes
		{
			set{downloadedbytes = value;}
			get{return downloadedbytes;}
		}

		/// <summary>
		/// Remaining bytes to be downloaded
		/// </summary>
		/// <value>The integer number of remaining bytes to be downloaded</value>
		public long RemainingBytes
		{
			get{return TotalBytes - downloadedbytes;}
		}

		/// <summary>
		/// Blocksize of download
		/// </summary>
		public int BlockSize
		{
			set{ blockSize = value;}
			get{return  blockSize;}
		}

		/// <summary>
		/// Sets the total size packages to download
		/// </summary>
		public void SetTotalSize()
		{
			FileToDownloadBean beanToDownload = null;
			//Each run counts its own files from zero
			TotalBytes = 0;
			DownloadedBytes = 0;
			//Calculating the total size
			for (int i=0; i < filetodownloadbeanlist.Count; i++)
			{								
				if(!Finished)
				{
					beanToDownload = (FileToDownloadBean) filetodownloadbeanlist[i];
					TotalBytes += beanToDownload.Size; 
				}
				else
					return;
			}

			//verify the total size of the bytes to be downloaded
			if(beanToDownload != null && TotalBytes >= DiskUtilities.AvailableDiskSpace(Path.GetPathRoot(beanToDownload.LocalPath).TrimEnd('\\')))
			{
				//in a network share the AvailableDiskSpacecan't be calculated
				if(beanToDownload.LocalPath.StartsWith(DOUBLE_SLASHES))
					Logger.Log(Level.Info,"The disk space not enough exception was not thrown because the diskspace can not be calculated");
				else
				{
					Logger.Log(Level.Severe,"The disk space is not enough");
					throw new NotEnoughDiskSpace();
				}
			}			
			Logger.Log(Level.Info,"TotalBytes was calculated without any problems");
		}
		
		public void CacheFiles(FileToDownloadBean bean)
		{
			if(Finished)
				return;

			if(bean.CRC == null)
			{//only deletes the repository files.
				if(IOUtilities.IsFileExist(bean.LocalPath))
				{
					File.Delete(bean.LocalPath);
				}
			}
			else
			{
				//Verify if the file Exist
				if(IOUtilities.IsFileExist(bean.LocalPath))
				{
					//check CRCs if the property, needCheckCRC is true or the bean.serverpath start with https
					if(needCheckCRC || bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS"))
					{
						string bean_crc = CrcGenerator.GetCrc(bean.LocalPath);
						// Verify if the file has already exist and the FILE CRC was verified before
						if(StringUtilities.Compare(bean.CRC,bean_crc,true))
						{
							Logger.Log(Level.Fine,"the File "+ bean.LocalPath +" already Exist in the local path");
							DownloadedBytes+=bean.Size;
							bean.Status = DownloadStatus.AlreadyDownloaded;
							return;
						}
					}
					File.Delete(bean.LocalPath);
				}
			}
		}


		public void CacheAfterFiles(FileToDownloadBean bean)
		{
			//check BLOCK update if property needCheckCRC or the bean.server start with https
			if((!needCheckCRC) && (!bean.ServerPath.Trim().ToUpper().StartsWith("HTTPS")))
			{
				return;
			}

			//it has to verify if the Finsished variable is true in order to exit the process
			if(Finished)
				return;

			if(bean.CRC != null)
			{
				//the file has to exist in order to Verify the CRC
				if(IOUtilities.IsFileExist(bean.LocalPath))
				{
					string bean_crc = CrcGenerator.GetCrc(bean.LocalPath);
					// Verify if the file has the same CRC
					if(!StringUtilities.Compare(bean.CRC,bean_crc,true))
					{
						File.Delete(bean.LocalPath);
						bean.Status = DownloadStatus.Failed;
						Logger.Log(Level.Info,"the File "+ bean.LocalPath +" was deleted after being downloaded because didn't matched with the CRC reveived from the local repository");
					}
				}
			}
		}

		/// <summary>
		/// This method download a FileToDownloadBean from the repository
		/// </summary>
		/// <remarks>
		/// The file is fetched over http when the server path is an http url, otherwise it is copied
		/// block by block from the server path to the local path.
		/// </remarks>
		/// <param name="bean">
		/// The <see cref="FileToDownloadBean"/> to be downloaded
		/// </param>
		/// <exception cref="Exception">
		/// If opening the files or writing where's a problem
		/// </exception>
		public void Download(FileToDownloadBean bean)
		{
			long currentBytes = 0;
			FileStream fstream = null;
			

			FileStream fromFs = null;
			BinaryWriter bw = null;
			BinaryReader br = null;

			// Skip AlreadyDownloaded files.
			if(bean.Status == DownloadStatus.AlreadyDownloaded)
			{
				return;
			}
			try
			{
				if(!IOUtilities.IsFileExist (bean.ServerPath))
					throw new Exception("the file does not exist int the server path");

				//In this case the directory has probably to be created before downloading the file
				if(!Directory.Exists(Path.GetDirectoryName(bean.LocalPath)))
					Directory.CreateDirectory(Path.GetDirectoryName(bean.LocalPath));
				
				if(bean.ServerPath.ToUpper().StartsWith("HTTP"))
				{
					// Create Http Downloader
					HttpDownloaderReturnCode httpDnldCode =HttpDownloader.Instance.
						SetParams(bean.ServerPath,bean.LocalPath, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
					
					logger.Log(Level.Info, "Finish getting file: " + bean.ServerPath + " return code:" + httpDnldCode);
					int httpDstCredTimes = 0; //counter of DestinationCred
					int httpProxyCredTimes = 0;//counter of ProxyCred
					bool jumpOutOfWhile = true;
					while(httpDnldCode != 0 && httpDstCredTimes < 3 && httpProxyCredTimes < 3 && jumpOutOfWhile) 
					{
						logger.Log(Level.Severe,"IndexRepositoryDownloader: Fail to download file" + bean.ServerPath + " return code:" + httpDnldCode);
						switch(httpDnldCode)
						{
							case HttpDownloaderReturnCode.ProxyAuthenticationRequired :
							{
								if (SuSdk.StartMode.Equals("COMMANDLINE"))
									throw new ConnectException("The Proxy server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
								
								CredentialDialog credDialog = new CredentialDialog();
								credDialog.TopMost = true;
								credDialog.Text = "Proxy Credential";
								
								if( credDialog.ShowDialog()== System.Windows.Forms.DialogResult.OK)
								{
									TelrevexCredentialCache.ProxyCred.Username = credDialog.UserName;
									TelrevexCredentialCache.ProxyCred.Password = credDialog.Password;

									httpDnldCode = HttpDownloader.Instance.
										SetParams(bean.ServerPath,bean.LocalPath, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();

									httpDstCredTimes++;
								}
								else
								{
									throw new UserCancelException("User cancel exception");
								}
								break;
							}
							case HttpDownloaderReturnCode.Unauthorized:
							{
								if (SuSdk.StartMode.Equals("COMMANDLINE"))
									throw new ConnectException("The remote server needs authentication, however, in cmd mode TI just terminate the searching and quit.");
								
								CredentialDialog credDialog = new CredentialDialog();
								credDialog.TopMost = true;
								credDialog.Text = "Remote Server Credential";

								if( credDialog.ShowDialog()== System.Windows.Forms.DialogResult.OK)
								{
									TelrevexCredentialCache.DstCred.Username = credDialog.UserName;
									TelrevexCredentialCache.DstCred.Password = credDialog.Password;
									httpDnldCode = HttpDownloader.Instance.
										SetParams(bean.ServerPath,bean.LocalPath, TelrevexCredentialCache.DstCred, TelrevexCredentialCache.ProxyCred).Download();
									httpProxyCredTimes++;
								}
								else
								{
									throw new UserCancelException("User cancel exception");
								}
								break;

							}
							case HttpDownloaderReturnCode.Forbidden:
							case HttpDownloaderReturnCode.InternalServerError:
							case HttpDownloaderReturnCode.BadGateway:
							case HttpDownloaderReturnCode.ServiceUnavailable:
							case HttpDownloaderReturnCode.HttpVersionNotSupported:
							case HttpDownloaderReturnCode.ConnectFailure:
							case HttpDownloaderReturnCode.ConnectionClosed:
							case HttpDownloaderReturnCode.ServerProtocolViolation:
								throw new ConnectException();
							case HttpDownloaderReturnCode.UserCancelled:
								throw new UserCancelException("User cancel exception");
							default:
							{
								jumpOutOfWhile = false;
								bean.Status = DownloadStatus.Failed;
								logger.Log(Level.Severe, "the file did not download file path:" + bean.ServerPath + " some error were found:");
								break;
							}

						}
					}
					
					if(httpDnldCode != 0)
						if(httpDstCredTimes == 3 || httpProxyCredTimes == 3)
							throw new ConnectException();
				}
				else // this code is to deal with the telrevex protocol and the file protocol
				{	
					fstream = new FileStream(bean.LocalPath, System.IO.FileMode.OpenOrCreate);
					bw = new BinaryWriter(fstream);

					//Open Second File
					fromFs = new FileStream(bean.ServerPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					br = new BinaryReader(fromFs);

					//Read and Update the progress
					byte [] buf = br.ReadBytes(BlockSize);
					
					// Verify if the step
					if(Finished)
						return;
					
					while(buf.Length != 0)
					{
						bw.Write(buf);
						DownloadedBytes += buf.Length;
						currentBytes+=buf.Length;
						// Update the progress
						ReturnDownloadedSize(currentBytes);
						
						//updates the Indicators
						buf = br.ReadBytes(BlockSize);
						
						// Verify if the step
						if(Finished)
							return;
					}					
				}
				logger.Log(Level.Info,"the File to download is completed: " + bean.ServerPath);
			}
			catch(UserCancelException ucEx)
			{
			    logger.Log(Level.Severe, "the file did not download, UserCancelException occur", ucEx);
				throw ucEx;
			}
			catch(ConnectException cEx)
			{
				logger.Log(Level.Severe, "the file did not download, ConnectException occur", cEx);
				throw cEx;
			}
			catch(Exception ex)
			{
				logger.Log(Level.Severe,"the file did not download, some error were found",ex);
				bean.Status = DownloadStatus.Failed;
			}
			finally
			{
				if(bw!= null)
					bw.Close();
				if(fromFs!=null)
					fromFs.Close();
				if(fstream!= null)
					fstream.Close();
				if(br != null)
					br.Close();

			}
		}

		/// <summary>
		/// This method is used when the user cancel the downloader process
		/// </summary>
		/// <remarks>
		/// The finished variable is set to true in order to stop the downloader process
		/// in a graceful way
		/// </remarks>
		public void Cancel()
		{
			finished = true;
			if(Logger != null)
				Logger.Log(Level.Info,"the downloader process was cancelled for the user");
		}

		/// <summary>
		/// This method is used to sort the list of files to download.
		/// </summary>
		/// <remarks>
		/// This method sort the file to download list in an ascending order in order
		/// to delete first the .bin file and to delete at the end the .xml files
		/// thru the CacheFiles() method
		/// </remarks>
		/// <see cref="ServerPathComparer"/>.
		public void SortList()
		{
			if(FileToDownloadBeanList.Count > 1)
			{
				ArrayList temp = new ArrayList(FileToDownloadBeanList);

				IComparer comparer = new ServerPathComparer(); 
				temp.Sort( comparer ); 

				FileToDownloadBeanList = temp;
				Logger.Log(Level.Info,"the list was satisfactorily ordered");  
			}
		}

		/// <summary>
		/// This method is used to download only one FileToDownloadBean.
		/// </summary>
		/// <param name="bean">
		/// The file to download bean.
		/// </param>
		public void GeneralDownload(FileToDownloadBean bean, downloadingDelegate downDelegate)
		{
			if(bean != null)
			{
				FileToDownloadBean[] filesToDnldArr = new FileToDownloadBean[]{bean};
				FileToDownloadBeanList = filesToDnldArr ;//add the file to the collection
				this.downDelegate = downDelegate;

				Reset();

				StartDownLoader();
			}
		}

		/// <summary>
		/// This method sets the finished variable to false
		/// </summary>
		private void Reset()
		{
			finished = false;
		}


		/// <summary>
		/// This method Starts the downloader work.
		/// </summary>
		/// <remarks>
		/// This method is run in section in order to download the files that are in the <see cref="FileToDownloadBean"/>
		/// </remarks>
		public void StartDownLoader()
		{
			FileToDownloadBean bean = null;

			try
			{
				//First the list has to be ordered in an ascending order
				SortList();
				
				SetTotalSize();

				if(Finished)
					return;

				for (int i=0; i < filetodownloadbeanlist.Count;i++)
				{
					try
					{					
						//Cast the object to FileToDownloadBean
						bean = (FileToDownloadBean)filetodownloadbeanlist[i];

						//Cacheing the files
						CacheFiles(bean);
						
						//verify if the user has canceled the process
						if(Finished)
							return;

						//Download the file
						Download(bean);

						//verify if the user has canceled the process
						if(Finished)
							return;
					
						//Finally cache the file and check the CRC
						CacheAfterFiles(bean);
											
						//verify if the user has canceled the process
						if(Finished)
							return;
					}
					catch(UserCancelException uCEx)
					{
						throw uCEx;
					}
					catch(ConnectException cEx)
					{
						throw cEx;
					}
					catch(Exception ex)
					{
						logger.Log(Level.Error,"Some errors were found in this package "
							+ bean.ServerPath
							+ " " + ex);
						bean.Status = DownloadStatus.Failed;
					}
				}
			}
			catch(Exception ex)
			{
				Logger.Log(Level.Severe, "Some errors were found during the downloader process and it was cancelled "+ ex, ex);
				throw ex;
			}
			Logger.Log(Level.Info,"the Downloader process was finished without problems");
		}

		/// <summary>
		/// The main class is the main class used in order to run alone the <see cref="IndexRepositoryDownloader"/> class
		/// </summary>
		/// <param name="args">
		/// No args is needed.
		/// </param>
		public static void Main(String []args)
		{
			FileToDownloadBean[] filetodownloadarray = new FileToDownloadBean[10];
			FileToDownloadBean fileBean = null;

			for(int i=0 ; i < 10 ; i++)
			{
				fileBean = new FileToDownloadBean();
				if(i%2 ==0)
					fileBean.ServerPath = "\\\\203.0.113.10\\shared\\userone\\doc"+i + ".txt";
				else
					fileBean.ServerPath = "\\\\203.0.113.10\\shared\\usertwo\\doc"+i + ".txt";
				fileBean.LocalPath = @"C:\Documents and Settings\user\My Documents\localRepository\doc"+i + ".txt";
				if(i < 3)
					fileBean.Size = 60+i;
				fileBean.CRC = "123456789"+i;
				fileBean.Status = DownloadStatus.Downloaded;
					
				filetodownloadarray[i] = fileBean;
			}



			IndexRepositoryDownloader downloader = new IndexRepositoryDownloader(true);
			downloader.FileToDownloadBeanList = filetodownloadarray;
			downloader.Logger = Rendavan.Util.Log.RendavanLogger.Instance.Logger;

			downloader.StartDownLoader();
		}
	}
}
