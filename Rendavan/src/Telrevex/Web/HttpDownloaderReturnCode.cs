namespace Telrevex.Web
{
	/// <summary>
	/// Result of an HttpDownloader download. Success is 0, and callers test for it as 0; every
	/// other value names why the download did not finish.
	/// </summary>
	public enum HttpDownloaderReturnCode
	{
		Success = 0,
		UnknownError,
		UserPaused,
		UserCancelled,

		// Failures of the connection (WebExceptionStatus)
		ConnectFailure,
		ConnectionClosed,
		KeepAliveFailure,
		MessageLengthLimitExceeded,
		NameResolutionFailure,
		ReceiveFailure,
		SecureChannelFailure,
		SendFailure,
		ServerProtocolViolation,
		Timeout,
		TrustFailure,
		RequestProhibitedByProxy,

		// Answers of the server (HTTP status)
		BadRequest,
		Unauthorized,
		Forbidden,
		NotFound,
		MethodNotAllowed,
		NotAcceptable,
		ProxyAuthenticationRequired,
		Gone,
		RequestUriTooLong,
		RequestedRangeNotSatisfiable,
		InternalServerError,
		NotImplemented,
		BadGateway,
		ServiceUnavailable,
		GatewayTimeout,
		HttpVersionNotSupported,
		NoData,

		// Failures of the local files
		CreateTempFailure,
		DeleteTempFailure,
		DeleteOriginFailure,
		RenameFailure
	}
}
