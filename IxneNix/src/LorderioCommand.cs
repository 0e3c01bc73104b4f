/*
 * Holds one command a script may call: its keyword, parameter types, target and command IDs, and
 * help texts.
 */
using System;
using System.Collections.Generic;

namespace IxneNix
{
    public class LorderioCommand
    {
        public String command;
        public List<String> parameter_types = new List<string>();

        public int target_id;
        public int command_id;
        public String explanation;
        public String parameter_explanation;

        public LorderioCommand()
        {
        }
    }
}
