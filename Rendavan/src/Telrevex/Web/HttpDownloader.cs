using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Rendavan.Util.Log;
using Rendavan.FileDownloader;
using Telrevex.Util;

namespace Telrevex.Web
{
	/// <summary>
	/// The HTTP downloader provides the method to download
	/// files from HTTP server.
	/// </summary>
	public class HttpDownloader
	{
		/// <summary>
		/// Created lazily by Instance without locking, so every caller shares one downloader,
		/// including its source, destination, credentials and the pause and cancel flags.
		/// </summary>
		private static HttpDownloader instance = null;

		/// <summary>
		/// HTTP Header: Accept
		/// </summary>
		public const string Accept = "application/xml,application/xhtml+xml,text/html;q=0.9,text/plain;q=0.8,image/png,*/*;q=0.5";

		/// <summary>
		/// HTTP Header: Accept-Charset
		/// </summary>
		public const string AcceptCharset = "ISO-8859-1,utf-8;q=0.7,*;q=0.3";

		/// <summary>
		/// HTTP Header: Accept-Language
		/// </summary>
		public const string AcceptLanguage = "en-us";

		/// <summary>
		/// HTTP Header: Accept-Encoding
		/// </summary>
		public const string AcceptEncoding = "deflate";

		/// <summary>
		/// HTTP Header: User-Agent
		/// </summary>
		public const string UserAgent = @"Evritra ThinkVantage ThinInstaller v1";

		public const string None = "none";

		/// <summary>
		/// Reads data in the given block size in byte. 
		/// It should be 4KB (Default) or 8KB.
		/// </summary>
		private int blockSize = 4096;
		
		/// <summary>
		/// Timeout value in milliseconds
		/// </summary>
		private int timeOut = 120000;

		/// <summary>
		/// Timeout value for using proxy in milliseconds
		/// </summary>
		private int proxyTimeOut = 300000;

		/// <summary>
		/// Maximum retry count of downloading.
		/// </summary>
		private int retryMax = 3;

		/// <summary>
		/// Waiting time (in milliseconds) between two retries.
		/// </summary>
		private int retryWaitingTime = 60000;

		/// <summary>
		/// Source URI of the file.
		/// </summary>
		private Uri sourceUrl;

		/// <summary>
		/// Path to local copy of downloaded file.
		/// </summary>
		private string localPath;

		/// <summary>
		/// Path to temporary file. This file is allowed to 
		/// be continuously written to the disk.
		/// </summary>
		private string localTempPath;

		/// <summary>
		/// Logger. Logging the runtime information
		/// during the downloading.
		/// </summary>
		private RendavanLogger logger = RendavanLogger.Instance;

		/// <summary>
		/// Stores the credential of access to destination URI
		/// </summary>
		private Credential dstCred;

		/// <summary>
		/// Stores the credential of access to proxy server
		/// </summary>
		private Credential proxyCred;

		/// <summary>
		/// Stops the downloading procedure.
		/// </summary>
		private bool isPaused = false;

		/// <summary>
		/// If the proxy is being used to access the network
		/// </summary>
		private bool usingProxy;

		/// <summary>
		/// Becomes true once a request is sent through the LAN proxy and is never set back to
		/// false.
		/// </summary>
		public bool UsingProxy
		{
			get { return usingProxy; }
		}

		/// <summary>
		/// Pointer to the downloading delegate. This is provided by
		/// the download engine. The downloader package should invoke
		/// this delegate per a downloaded block is written to the
		/// target file. 
		/// </summary>
		private FileDownloader.downloadingDelegate downDelegate = null;

		/// <summary>
		/// Object for manu file downloading. This is provided by
		/// the download engine. The property of this object will
		/// be modified by the downloader package when a downloaded
		/// block is written to the target file.
		/// </summary>
		private FileDownloadInfo downloadinfo = null;

		/// <summary>
		/// Tells if the DNS of the destination URI has been resolved.
		/// </summary>
		private bool isDNSResoleved = false;

		/// <summary>
		/// Tells if the destination file is a temporary file. If so,
		/// do not rename the temporary file when the download is done. 
		/// </summary>
		private bool isDstTemp = false;

		/// <summary>
		/// Tells if the download process should be cancelled.
		/// </summary>
		private bool isCancelSet = false;

		/// <summary>
		/// Gets the singleton instance of HttpDownloader
		/// </summary>
		public static HttpDownloader Instance
		{
			get
			{
				// There is no lock here, so two threads that reach this point together can each
				// create an instance.
				if (instance == null)
					instance = new HttpDownloader();

				return instance;
			}
		}

		/// <summary>
		/// Sets the parameters for downloading from a HTTP server.
		/// </summary>
		/// <param name="src">the source URI</param>
		/// <param name="dst">the destinaiton URI</param>
		/// <param name="dstCred">the credential to access the destination URI</param>
		/// <param name="proxyCred">the credential to access the proxy</param>
		public HttpDownloader SetParams( string src, string dst, Credential dstCred, Credential proxyCred )
		{
			// The scheme delimiter must be present in the source string, otherwise UriBuilder
			// would quietly add an http scheme to a bare host or path.
			if ( src.IndexOf(Uri.SchemeDelimiter) < 0 )
			{
				logger.Severe("HttpDownloader: No URI scheme is found in source string: " + src);
				throw new UriFormatException("No URI scheme is found in source string: " + src);
			}

			///
			/// Sets the source Uri, which must be HTTP or HTTPS.
			///
			UriBuilder u = new UriBuilder(src);
			string strScheme = u.Scheme;
			if (strScheme != Uri.UriSchemeHttp && strScheme != Uri.UriSchemeHttps)
			{
				logger.Severe("HttpDownloader: Invalid URI scheme in source string: " + strScheme);
				throw new UriFormatException("Invalid URI scheme in source string: " + strScheme);
			}

			// A source that ends in a slash has no file name, so it is rejected before any name
			// lookup.
			if (StringUtilities.IsNullOrEmpty(Path.GetFileName(src)))
			{
				logger.Severe("HttpDownloader: Invalid source URI of a file: " + src);
				throw new UriFormatException("Invalid source URI of a file: " + src);
			}

			// The host is resolved once for the lifetime of the singleton; later calls skip the
			// lookup even when the host has changed.
			if ( !isDNSResoleved )
			{
				///
				/// Resolves the source host name.
				///
				string strHost = u.Host;

				try
				{
#pragma warning disable 0618
					Dns.Resolve(strHost);
#pragma warning restore 0618
					isDNSResoleved = true;
				}
				catch ( SocketException e )
				{
					// NoData and HostNotFound are reported as UriFormatException; other socket
					// errors are logged and rethrown unchanged.
					int socketExceptionCode = e.ErrorCode;
				
					///
					/// Stops the downloader if it fails on resolving the host name.
					///
					if ( socketExceptionCode == (int)(SocketError.NoData) ||
						socketExceptionCode == (int)(SocketError.HostNotFound))
					{
						logger.Severe("HttpDownloader: " + e.Message + " " + strHost);
						throw new UriFormatException(e.Message + " " + strHost);
					}
					else 
					{
						logger.Severe("HttpDownloader: Fail to resolve the host name of " +
							src + ". Error: " + (SocketError)Enum.Parse( typeof(SocketError), socketExceptionCode.ToString()));
						throw;
					}
				}
			}

			sourceUrl = u.Uri;

			///
			/// Sets the destination Uri
			/// The destination Uri should be localPath or localTempFile.
			///
			Uri dstUrl = new Uri(dst);
			string dstScheme = dstUrl.Scheme;
			if ( dstScheme != Uri.UriSchemeFile )
			{
				logger.Severe("HttpDownloader: Invalid URI scheme in destination string: " + dstScheme);
				throw new UriFormatException("Invalid URI scheme in destination string: " + dstScheme);
			}

			if ( StringUtilities.IsNullOrEmpty(Path.GetFileName(dst)) )
			{
				logger.Severe("HttpDownloader: Invalid destination URI of a file: " + dst);
				throw new UriFormatException("Invalid destination URI of a file: " + dst);
			}

			localPath = dst;
			// For a normal destination, the temporary path is the destination plus ".$tmp"; for
			// example "a.exe" downloads into "a.exe.$tmp".
			localTempPath = GetTempFileName(dst);

			if ( !dst.EndsWith(DOWNLOADTEMP_EXT) )
			{
				isDstTemp = false;
				localTempPath = GetTempFileName(dst);
				localPath = dst;
			}
			else
			{
				isDstTemp = true;
				// The destination without the suffix; for example "setup.$tmp" becomes "setup".
				localPath = dst.Substring(0, dst.Length - DOWNLOADTEMP_EXT.Length);
				localTempPath = dst;
			}

			///
			/// Sets the credential of the server
			///
			this.dstCred = dstCred;

			///
			/// Sets the proxy credential
			///
			this.proxyCred = proxyCred;

			// This returns the static instance rather than this object; the two are the same only
			// when the object was obtained through Instance.
			return instance;
		}

		public int BlockSize
		{
			get { return blockSize; }
			set { 
				// Any positive value up to 8192 is stored as 4096, and anything larger as 8192;
				// for example 5000 gives 4096.
				if (value > 8 * 1024)
					blockSize = 8 * 1024; 
				else if ( value > 0)
					blockSize = 4 * 1024;
				else
					throw new ArgumentOutOfRangeException("value", "The block size value should be 4KB or 8KB.");
			}
		}

		public int TimeOut
		{
			get { return timeOut / 1000; }
			set {
				// The value is in seconds, while the field is used as milliseconds in Download.
				if (value > 300)
					timeOut = 300 * 1000;
				else if ( value > 15)
					timeOut = value * 1000;
				else
					throw new ArgumentOutOfRangeException("value", "The time out value should in the range of 15 and 300 seconds.");
			}
		}

		public int ProxyTimeOut
		{
			get { return proxyTimeOut / 1000; }
			set {
				// Same units as TimeOut: the value of 30 to 600 seconds is kept as milliseconds.
				if ( value > 600)
					proxyTimeOut = 600 * 1000;
				else if ( value > 30)
					proxyTimeOut = value * 1000;
				else
					throw new ArgumentOutOfRangeException("value", "The proxy time out value should in the range of 30 and 600 seconds.");
			}
		}

		public int RetryWaitingTime
		{
			get { return retryWaitingTime / 1000; }
			set {
				// The value is in seconds, while Thread.Sleep reads the field as milliseconds.
				if (value > 300)
					retryWaitingTime = 300 * 1000;
				else if ( value > -1)
					retryWaitingTime = value * 1000;
				else
					throw new ArgumentOutOfRangeException("value", "The waiting time between retries should in the range of 0 and 300 seconds.");
			}
		}

		public int RetryMax
		{
			get { return retryMax; }
			set {
				// Values from 0 to 5 are stored as given, and anything above 5 is stored as 5.
				if ( value > 5 )
					retryMax = 5;
				else if ( value > -1 )
					retryMax = value;
				else
					throw new ArgumentOutOfRangeException("value", "The max retry value should in the range of 0 and 5.");
			}
		}

		#region Downloading

		/// <summary>
		/// Downloads a HTTP file and logs the runtime info
		/// including the error information.
		/// </summary>
		/// <param name="downdelegate">a delegate used to monitor the file downloading process</param>
		/// <param name="info">the information for the downloading task</param>
		/// <returns>information if the file is downloaded successfully</returns>
		public HttpDownloaderReturnCode Download( 
			FileDownloader.downloadingDelegate downdelegate,
				FileDownloadInfo info )
		{
			downloadinfo = info;
			downDelegate = downdelegate;
			// The delegate and info stay on the singleton, so a later parameterless Download
			// reuses them.
			return Download();
		}

		/// <summary>
		/// Downloads a HTTP file and logs the runtime info
		/// including the error information.
		/// </summary>
		/// <returns>information if the file is downloaded successfully</returns>
		public HttpDownloaderReturnCode Download()
		{
			// Holds the status of the last attempt; it is returned when every retry fails, and
			// stays UnknownError when RetryMax is 0 and the loop never runs.
			HttpDownloaderReturnCode httpCode = HttpDownloaderReturnCode.UnknownError;
			HttpWebResponse response = null;
			// Each pass builds a new request; retryable failures sleep and then continue, while
			// fatal ones return at once.
			for (int retry = retryMax; retry > 0; retry--)
			{
				///
				/// Changes the status of item to downloading.
				///
				if ( downloadinfo != null )
					downloadinfo.Begin();

				if( isPaused )
					return HttpDownloaderReturnCode.UserPaused;

				///
				/// Downloads the file with stream.
				/// Because the file size is not fixed, the code
				/// reads and writes in small chunks.
				///
				httpCode = HttpDownloaderReturnCode.Success;

				///
				/// Initializes an HttpWebRequest
				///
				HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(sourceUrl);
				wReq.Accept = Accept;
				wReq.Headers.Add("Accept-Charset", AcceptCharset);
				wReq.Headers.Add("Accept-Encoding", AcceptEncoding);
				wReq.Headers.Add("Accept-Language", AcceptLanguage);
				wReq.UserAgent = UserAgent;
				wReq.AllowAutoRedirect = true;

				if( isPaused )
					return HttpDownloaderReturnCode.UserPaused;

				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				///
				/// Authentication Information
				/// Is setup for the server
				///
				if (dstCred != null)
				{
					logger.Info("HttpDownloader: Credential is applied.");
					CredentialCache wrCache = new CredentialCache();
					wrCache.Add(sourceUrl, "Basic", new NetworkCredential(dstCred.Username, dstCred.Password));
					wrCache.Add(sourceUrl, "Digest", new NetworkCredential(dstCred.Username, dstCred.Password));
					wrCache.Add(sourceUrl, "NTLM", new NetworkCredential(dstCred.Username, dstCred.Password));
					wReq.Credentials = wrCache;
				}

				if( isPaused )
					return HttpDownloaderReturnCode.UserPaused;

				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				///
				/// LAN-SETTINGS Information
				/// Retreives from the operating system.
				///
				Proxy proxy = new Proxy();
				// The URI scheme text ("http" or "https") is parsed case-insensitively into a
				// Wininet proxy type.
				if ( proxy.IfLanProxyApplied((Win32.Wininet.ProxyTypes)Enum.Parse(typeof(Win32.Wininet.ProxyTypes), sourceUrl.Scheme, true)))
				{
					logger.Info("HttpDownloader: Proxy is enabled for " + sourceUrl.Scheme);
					WebProxy wProxy = new WebProxy();
					wProxy.Address = (sourceUrl.Scheme == Uri.UriSchemeHttp) ?
						new Uri("http://" + proxy.Http) : new Uri("https://" + proxy.Https);

					///
					/// The password will should be provided if
					/// the server requires password authentication
					///
					if ( proxyCred != null )
					{
						logger.Info("HttpDownloader: Credential of proxy server is applied.");
						// One NetworkCredential serves Basic, Digest and NTLM alike; Mono would look a
						// CredentialCache up by the request's address, not the proxy's.
						wProxy.Credentials = new NetworkCredential(proxyCred.Username, proxyCred.Password);
					}
					// Local addresses go directly to the server and skip the proxy.
					wProxy.BypassProxyOnLocal = true;

					wReq.Proxy = wProxy;

					usingProxy = true;

					///
					/// Proxy.
					///
					wReq.Timeout = proxyTimeOut;
				}
				else
					wReq.Timeout = timeOut;

				// Wininet's proxy entry is host:port without a scheme, so a scheme is prepended
				// above to make a valid Uri.
				logger.Info("HttpDownloader: Timeout is " + (wReq.Timeout / 1000) + " seconds");

				if( isPaused )
					return HttpDownloaderReturnCode.UserPaused;

				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				/// Gets a response
				logger.Info("HttpDownloader: Getting HttpWebResponse...");
				response = null;
				try
				{
					if( isPaused )
						return HttpDownloaderReturnCode.UserPaused;

					response = (HttpWebResponse)wReq.GetResponse();

					if ( isCancelSet )
						return HttpDownloaderReturnCode.UserCancelled;

					/// Deletes the exist temp file
					/// and HttpWebResponse succeeded.
					if ( File.Exists(localTempPath) )
					{
						// Any earlier partial temp file is discarded only after the server has
						// answered, so a failed attempt keeps it until the next response. The
						// progress is wound back by the bytes already counted.
						if ( GetCurrentPosition(localTempPath) > 0 )
						{
							try
							{
								File.Delete(localTempPath);
								if ( downDelegate != null )
								{
									downDelegate( -downloadinfo.DownloadSize );
									downloadinfo.DownloadSize = 0;
								}
							}
							catch ( Exception )
							{
							}
						}
					}
				
					if ( isCancelSet )
					{
						logger.Severe("HttpDownloader: Download is canceled manually.");
						return HttpDownloaderReturnCode.UserCancelled;
					}

					if( isPaused )
						return HttpDownloaderReturnCode.UserPaused;
				}
				catch (IOException e)
				{
					logger.Severe("HttpDownloader: Caught IOException when getting HttpWebResponse: " + e.Message);
				}
				catch (WebException e)
				{
					logger.Severe("HttpDownloader: Caught WebException when getting HttpWebResponse: " + e.Message + " Status: " + e.Status);

					// Connection-level faults sleep and retry, while name, trust and protocol
					// faults end the download at once.
					switch ( e.Status )
					{
							///
							/// Network Exception
							///

							///
							/// No server response
							///
						case WebExceptionStatus.ConnectFailure:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.ConnectFailure;
							break;

							///
							/// Server close the connection
							///
						case WebExceptionStatus.ConnectionClosed:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.ConnectionClosed;
							break;

						case WebExceptionStatus.KeepAliveFailure:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.KeepAliveFailure;
							break;

						case WebExceptionStatus.MessageLengthLimitExceeded:
							return HttpDownloaderReturnCode.MessageLengthLimitExceeded;

						case WebExceptionStatus.NameResolutionFailure:
							return HttpDownloaderReturnCode.NameResolutionFailure;

						case WebExceptionStatus.ProxyNameResolutionFailure:
							return HttpDownloaderReturnCode.NameResolutionFailure;

						case WebExceptionStatus.ReceiveFailure:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.ReceiveFailure;
							break;

						case WebExceptionStatus.SecureChannelFailure:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.SecureChannelFailure;
							break;

						case WebExceptionStatus.SendFailure:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.SendFailure;
							break;

						case WebExceptionStatus.ServerProtocolViolation:
							return HttpDownloaderReturnCode.ServerProtocolViolation;

						case WebExceptionStatus.Timeout:
							System.Threading.Thread.Sleep(retryWaitingTime);
							// This only changes the request that is about to be discarded; the
							// next pass sets its timeout again from the field.
							wReq.Timeout += 30000;
							httpCode = HttpDownloaderReturnCode.Timeout;
							break;

						case WebExceptionStatus.TrustFailure:
							return HttpDownloaderReturnCode.TrustFailure;

						case WebExceptionStatus.PipelineFailure:
						case WebExceptionStatus.RequestCanceled:
						case WebExceptionStatus.Pending:
						case WebExceptionStatus.UnknownError:
							System.Threading.Thread.Sleep(this.retryWaitingTime);
							httpCode = HttpDownloaderReturnCode.UnknownError;
							break;

						case WebExceptionStatus.ProtocolError:

							System.Net.HttpStatusCode httpStatus;
							// With ProtocolError, e.Response holds the server's HttpWebResponse,
							// which carries the status code.
							httpStatus = ((HttpWebResponse)(e.Response)).StatusCode;
							logger.Severe("HttpDownloader: Receive HTTP Protocol status code: " + (int)httpStatus + " " + httpStatus);

							switch ( httpStatus )
							{
									///
									/// The request could not be understood by the server. 
									///
								case System.Net.HttpStatusCode.BadRequest:
									System.Threading.Thread.Sleep(this.retryWaitingTime);
									httpCode = HttpDownloaderReturnCode.BadRequest;
									break;

									///
									/// The requested resource requires user authentication.
									///
								case System.Net.HttpStatusCode.Unauthorized:
									return HttpDownloaderReturnCode.Unauthorized;

									///
									/// Forbidden | Server refuses to respond
									///
								case System.Net.HttpStatusCode.Forbidden:
									return HttpDownloaderReturnCode.Forbidden;

									///
									/// Not Found | The requested resource does not exist.
									///					
								case System.Net.HttpStatusCode.NotFound:
									return HttpDownloaderReturnCode.NotFound;

								case System.Net.HttpStatusCode.MethodNotAllowed:
									return HttpDownloaderReturnCode.MethodNotAllowed;

								case System.Net.HttpStatusCode.NotAcceptable:
									return HttpDownloaderReturnCode.NotAcceptable;

								case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
									return HttpDownloaderReturnCode.ProxyAuthenticationRequired;

								case System.Net.HttpStatusCode.RequestTimeout:
								case System.Net.HttpStatusCode.Conflict:
								case System.Net.HttpStatusCode.LengthRequired:
								case System.Net.HttpStatusCode.PreconditionFailed:
								case System.Net.HttpStatusCode.RequestEntityTooLarge:
								case System.Net.HttpStatusCode.UnsupportedMediaType:
								case System.Net.HttpStatusCode.ExpectationFailed:
									return HttpDownloaderReturnCode.UnknownError;

								case HttpStatusCode.Gone:
									return HttpDownloaderReturnCode.Gone;

								case HttpStatusCode.RequestUriTooLong:
									return HttpDownloaderReturnCode.RequestUriTooLong;

								// The temp file is deleted so that the next pass starts from an
								// empty file.
								case System.Net.HttpStatusCode.RequestedRangeNotSatisfiable:
									FileInfo tempFile = new FileInfo(localTempPath);
									if ( tempFile.Exists )
									{
										try
										{
											tempFile.Delete();
										}
										catch (IOException)
										{
											return HttpDownloaderReturnCode.DeleteTempFailure;
										}
									}
									System.Threading.Thread.Sleep(this.retryWaitingTime);
									httpCode = HttpDownloaderReturnCode.RequestedRangeNotSatisfiable;
									break;

									///
									/// Something went wrong while building the response to this request
									///
								case System.Net.HttpStatusCode.InternalServerError:
									return HttpDownloaderReturnCode.InternalServerError;

								case System.Net.HttpStatusCode.NotImplemented:
									return HttpDownloaderReturnCode.NotImplemented;

									///
									/// The server may be down or overloaded.
									///
								case System.Net.HttpStatusCode.BadGateway:
									System.Threading.Thread.Sleep(this.retryWaitingTime);
									httpCode = HttpDownloaderReturnCode.BadGateway;
									break;

								case System.Net.HttpStatusCode.ServiceUnavailable:
									return HttpDownloaderReturnCode.ServiceUnavailable;

								case System.Net.HttpStatusCode.GatewayTimeout:
									System.Threading.Thread.Sleep(this.retryWaitingTime);
									httpCode = HttpDownloaderReturnCode.GatewayTimeout;
									break;

								case System.Net.HttpStatusCode.HttpVersionNotSupported:
									return HttpDownloaderReturnCode.HttpVersionNotSupported;
				
								default:
									return HttpDownloaderReturnCode.UnknownError;
							}
							// Reached after a retryable HTTP status; the outer break leads to the
							// continue below.
							break;

						default:
							return HttpDownloaderReturnCode.UnknownError;
					}
				}

				if ( httpCode != HttpDownloaderReturnCode.Success )
					continue;

				logger.Info("HttpDownloader: Getting HttpWebResponse...Done");

				// This check runs only after Success, and execution still goes on to
				// GetResponseStream with the NoData code set.
				if (response == null)
				{
					logger.Warning("HttpDownloader: HttpWebResponse is null. Maybe there is no data. HttpDownloader is exiting");
					httpCode = HttpDownloaderReturnCode.NoData;
				}

				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				if( isPaused )
					return HttpDownloaderReturnCode.UserPaused;

				Stream responseStream = null;
				FileStream fStream = null;
				try
				{
					///
					/// Writes the returned reader to the local temp file.
					///
					logger.Info("HttpDownloader: Getting the Response Stream from the server.");
					using( responseStream = response.GetResponseStream() )
					{
						/// 
						/// IO Exception when creating temp file
						/// During downloading, HTTP 404 error
						/// may happen if file temp exists and is
						/// deleted during download.
						///
						FileInfo fileInfo = new FileInfo(localTempPath);
						// Creates the temp file's folder if it is missing, before the file is
						// opened.
						fileInfo.Directory.Create();
						// OpenOrCreate does not truncate, so if a longer old file is left over,
						// its trailing bytes remain after the new data.
						using( fStream = new FileStream(localTempPath, FileMode.OpenOrCreate, FileAccess.Write) )
						{
							byte[] buffer = new byte[blockSize];
							try
							{
								logger.Info("HttpDownloader: Start to write the Response Stream to FileStream.");
								int readBytes = 0x00;
								// Read may return fewer bytes than blockSize; only readBytes is
								// written and counted, and a return of 0 marks the end of the
								// stream.
								while ((readBytes = responseStream.Read(buffer, 0x00, blockSize)) > 0x00)
								{
									if ( isPaused )
										return HttpDownloaderReturnCode.UserPaused;
									
									/// (1) writing data to local file.
									fStream.Write(buffer, 0x00, readBytes);

									/// (2) logging information
									if ( downloadinfo != null )
										downloadinfo.DownloadSize += readBytes;

									/// (3) notifying the progress
									if ( downDelegate != null )
										downDelegate( downloadinfo.DownloadSize );

									if ( isCancelSet )
									{
										logger.Severe("HttpDownloader: Download is canceled manually.");
										return HttpDownloaderReturnCode.UserCancelled;
									}
								}
								logger.Finest("HttpDownloader: Finish writing the Response Stream to FileStream.");
							}
							catch ( Exception e )
							{
								logger.Severe("HttpDownloader: Caught IOException when writing the Response Stream to FileStream: " + e.Message);
								if ( downDelegate != null )
									downDelegate( -downloadinfo.DownloadSize );

								// The continue goes through the finally below, so the response and
								// both streams are closed before the retry.
								continue;
							}
						}
					}
				}
				catch (ProtocolViolationException e)
				{
					logger.Severe("HttpDownloader: Caught ProtocolViolationException when getting the Response Stream: " + e.Message);
					httpCode = HttpDownloaderReturnCode.NoData;
				}
				catch (IOException e)
				{
					logger.Severe("HttpDownloader: Caught IOException when creating temporary file or its folder: " + e.Message);
					httpCode = HttpDownloaderReturnCode.CreateTempFailure;
				}
				catch (Exception e)
				{
					logger.Severe("HttpDownloader: Caught IOException when creating temporary file or its folder: " + e.Message);
					httpCode = HttpDownloaderReturnCode.CreateTempFailure;
				}
				finally
				{
					logger.Fine("HttpDownloader: Finally, releasing the resources.");
					// Close is safe to call again on streams already disposed by the using blocks.
					if ( response != null )
						response.Close();
					if ( responseStream != null )
						responseStream.Close();
					if ( fStream != null )
						fStream.Close();
					
				}
				if ( httpCode != HttpDownloaderReturnCode.Success )
					continue;
	
				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				/// 
				/// Deletes the file at destination
				///
				try
				{
					// The old destination is removed first because File.Move fails when the target
					// exists.
					if ( File.Exists(localPath) )
					{
						logger.Info("HttpDownloader: " + Path.GetFileName(localPath) + " exists. Delete it.");
						File.Delete(localPath);
					}
				}
				catch(IOException e)
				{
					logger.Severe("HttpDownloader: Caught IOException when deleting at destination file path: " + e.Message);
					// After a failed delete, the move is still tried, but the return code stays
					// non-Success, so the loop retries.
					httpCode = HttpDownloaderReturnCode.DeleteOriginFailure;
				}

				if ( isCancelSet )
				{
					logger.Severe("HttpDownloader: Download is canceled manually.");
					return HttpDownloaderReturnCode.UserCancelled;
				}

				/// 
				/// Renames the temporary file to the file at destination path
				///
				try
				{
					// When the caller asked for the ".$tmp" path itself, the file is left under
					// that name.
					if ( !isDstTemp )
					{
						logger.Info("HttpDownloader: Finally, renaming temporary file to destination file name.");
						File.Move(localTempPath, localPath);
					}
				}
				catch(IOException e)
				{
					logger.Severe("HttpDownloader: Caught IOException when renaming temporary file: " + e.Message);
					httpCode = HttpDownloaderReturnCode.RenameFailure;
				}

				if ( httpCode == HttpDownloaderReturnCode.Success )
				{
					logger.Finest("HttpDownloader: Download is finished successfully.");
					return HttpDownloaderReturnCode.Success;
				}
			}
			logger.Finest("HttpDownloader: Download finished unsuccessfully with return code :" + httpCode.ToString());
			return httpCode;
		}

		/// <summary>
		/// Sets the Cancel switch on
		/// </summary>
		public void Cancel()
		{
			isCancelSet = true;
		}

		/// <summary>
		/// Sets the cancel switch off
		/// </summary>
		public void Reset()
		{
			isCancelSet = false;
		}

		public void Pause()
		{
			isPaused = true;
		}

		public void Continue()
		{
			isPaused = false;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Suffix added to the destination to form the temporary download path; a destination
		/// ending in it is treated as the temp file itself.
		/// </summary>
		private const string DOWNLOADTEMP_EXT = ".$tmp";
		private static string GetTempFileName(string origin)
		{
			return origin + DOWNLOADTEMP_EXT;
		}

		private static int GetCurrentPosition( string filePath )
		{
			FileInfo fileInfo = new FileInfo(filePath);
			// The length is cast to int, which overflows for files of 2 GB or larger; only a value
			// above 0 is used by the caller.
			if ( fileInfo.Exists && fileInfo.Length > 0x00 )
				return (int)fileInfo.Length;
			else
				return 0x00;
		}

		public static void Main( string[] args )
		{
			HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create("http://downloads.example/pub/7xwc21ww_2_.xml");
			HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();

		    int ret = int.Parse(null);
		}

		#endregion
	}
}
