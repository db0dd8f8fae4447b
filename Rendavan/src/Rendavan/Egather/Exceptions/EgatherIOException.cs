/*
 * Thrown by EgatherExecutor when the gatherer exits with code 1, logged as failing to open or
 * write its output file.
 */
using System;

namespace Rendavan.Egather.Exceptions
{
    public class EgatherIOException : System.Exception
    {
        public EgatherIOException()
            : base()
        {
        }

        public EgatherIOException(string msg)
            : base(msg)
        {
        }

        public EgatherIOException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
