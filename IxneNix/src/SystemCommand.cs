using System;

namespace IxneNix
{
    public class SystemCommand
    {
        /// <summary>
        /// Type 0 is a UI command or an unclassified line, type 1 a known command, type 2 a
        /// back-end command (wait, wait_ms), and type 3 an assignment.
        /// </summary>
        public int type;
        public String line;
        public String parameter;

        public SystemCommand()
        {
        }

        public SystemCommand(int type, string line)
        {
            this.type = type;
            this.line = line;
        }
    }
}
