/*
 * Exception in the CodeException family for a missing expected character, built from a message
 * plus a line number, the character, or an inner exception, all handed to the base constructor.
 */
using System;

namespace IxneNix
{
    public class ExpectedCharacterException : CodeException
    {
        /// <summary>
        /// Only the three-argument constructor sets this; the other constructors leave it as '\0'.
        /// </summary>
        private  char missingChar;

        public ExpectedCharacterException(string message, int line, char missingChar) : base(message, line)
        {
            this.missingChar = missingChar;
        }

        public ExpectedCharacterException(string message, int line) : base(message, line)
        {
        }

        public ExpectedCharacterException(string message) : base(message)
        {
        }

        public ExpectedCharacterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
