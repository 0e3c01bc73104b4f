/*
 * Holds one script variable by name, with its value kept as text and an int type code.
 */
using System;

namespace IxneNix
{
    class Variable
    {
        public String name;
        public String value;
        public int type;

        public Variable()
        {
        }

        public Variable(string name, string value)
        {
            this.name = name;
            this.value = value;
            this.type = VariableType.String;
        }
    }
}
