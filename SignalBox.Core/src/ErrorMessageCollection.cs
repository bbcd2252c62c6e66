using System;
using System.Collections.Generic;

namespace SignalBox.Core
{
    /// <summary>
    /// The messages of a failed validation, shown one a line.
    /// </summary>
    public class ErrorMessageCollection : List<string>
    {
        public override string ToString()
        {
            return string.Join(Environment.NewLine, this);
        }
    }
}
