using System;

namespace Telrevex.FileDownloader
{
    /// <summary>
    /// This exception is thrown when the connection with the server has timedout
    /// </summary>
    public class ConnectException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConnectException()
			: base()
        {
        }

        /// <summary>
        /// Constructor that inicializes the descrition message
        /// </summary>
        /// <param name="msg"></param>
        public ConnectException(string msg)
			: base(msg)
        {
        }

        /// <summary>
		/// Constructor that inicializes the descrition message and the inner exception
        /// </summary>
        /// <param name="msg"></param>
		/// <param name="inner"></param>
        public ConnectException(string msg, Exception inner)
			: base(msg, inner)
        {
        }
    }
}
