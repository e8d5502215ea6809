/*
 * Sealed exception type that can only be created with a message, which goes to Exception.
 */
using System;

namespace Valdelio.Core.Analysis
{
    public sealed class AnalysisException : Exception
    {
        public AnalysisException(string message)
            : base(message)
        {
        }
    }
}
