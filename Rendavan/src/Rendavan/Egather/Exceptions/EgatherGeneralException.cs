/*
 * Thrown by EgatherExecutor when the gatherer exits with a code other than 0, 1 or -1; the message
 * includes that code.
 */
using System;

namespace Rendavan.Egather.Exceptions
{
    public class EgatherGeneralException : System.Exception
    {
        public EgatherGeneralException()
            : base()
        {
        }

        public EgatherGeneralException(string msg)
            : base(msg)
        {
        }

        public EgatherGeneralException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
