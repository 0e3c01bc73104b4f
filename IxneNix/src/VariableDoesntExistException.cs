/*
 * Exception in the CodeException family for a variable name that does not exist, built from a
 * message plus a line number, the name, or an inner exception, all passed to the base constructor.
 */
using System;

namespace IxneNix
{
    public class VariableDoesntExistException : CodeException
    {
        /// <summary>
        /// Set only by the three-argument constructor; the other constructors leave it null.
        /// </summary>
        private string variableName;

        public VariableDoesntExistException(string message, int line, string variableName) : base(message, line)
        {
            this.variableName = variableName;
        }

        public VariableDoesntExistException(string message, int line) : base(message, line)
        {
        }

        public VariableDoesntExistException(string message) : base(message)
        {
        }

        public VariableDoesntExistException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
