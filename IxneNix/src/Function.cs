/*
 * Turns an already parsed Codeblock into a named script function with a list of parameter names,
 * copying the block's code, line range and parent.
 */
using System;
using System.Collections.Generic;

namespace IxneNix
{
    class Function : Codeblock
    {
        public String name;
        public List<String> parameters = new List<string>();

        private Function() { }

        public Function(Codeblock block, String name) : base()
        {
            this.name = name;
            this.innerCode = block.innerCode;
            this.startLine = block.startLine;
            this.endLine = block.endLine;
            this.Parent = block.Parent;
        }
    }
}
