/*
 * Thrown by EgatherExecutor for exit code -1, which RunAsWindowsService also returns when
 * launching the command throws.
 */
using System;

namespace Rendavan.Egather.Exceptions
{
    public class EgatherRuntimeException : System.Exception
    {
        public EgatherRuntimeException()
            : base()
        {
        }

        public EgatherRuntimeException(string msg)
            : base(msg)
        {
        }

        public EgatherRuntimeException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
