/*
 * Splits script text into a tree of brace-delimited blocks. A Codeblock built from a parent and a
 * line range takes those lines of the parent's inner code and strips the opening brace. It then
 * finds each nested block the same way and builds it as its own child, so building the root block
 * builds the whole tree. The static helpers find the first line holding '{' and the line where
 * braces balance. Slice cuts out the line range, and CodeException carries a message with an
 * optional line number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxneNix
{
    public static class Extensions
    {
        /// <summary>
        /// Copies source[start..end) into a new array; a negative end counts back from the length,
        /// so on 10 elements Slice(2, -3) returns indices 2 through 6.
        /// </summary>
        public static T[] Slice<T>(this T[] source, int start, int end)
        {
            // Handles negative ends.
            if (end < 0)
            {
                end = source.Length + end;
            }
            int length = end - start;

            // Return new array.
            T[] res = new T[length];
            for (int i = 0; i < length; i++)
            {
                res[i] = source[i + start];
            }
            return res;
        }
    }

    public class CodeException : Exception
    {
        /// <summary>
        /// Stays -1 unless the (message, line) constructor is used.
        /// </summary>
        private int line = -1;

        public CodeException(String message, int line) : base(message)
        {
            this.line = line;
        }

        public CodeException(string message)
                : base(message)
        {
        }

        public CodeException(string message, Exception innerException)
        : base(message, innerException)
        {
        }
    }

    class Codeblock
    {
        public int Length { get { return endLine - startLine; } }
        public int startLine = -1;
        public int endLine = -1;
        public String innerCode = "";
        public List<Variable> variables = new List<Variable>();
        public Codeblock Parent;
        public List<Codeblock> Children = new List<Codeblock>();


        public Codeblock()
        {

        }

        public Codeblock(Codeblock parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// The variables list is the parent's own list object, not a copy, and this block joins the
        /// parent's Children only after its nested blocks have been built by InitializeInnerCode.
        /// </summary>
        public Codeblock(Codeblock parent, int start, int end)
        {
            this.Parent = parent;
            this.startLine = start;
            this.endLine = end;
            variables = parent.variables;
            this.InitializeInnerCode();

            Parent.Children.Add(this);
        } 

        public void InitializeInnerCode()
        {
            // Takes lines startLine up to but not including endLine; since endLine is the
            // closing-brace line, that line is left out.
            String[] lines = Parent.innerCode.Split('\n').Slice(startLine, endLine);

            for (int j = 0; j < lines.Length; j++)
            {
                lines[j] = lines[j].Trim();
            }

            // Drops everything up to and including the first '{' on the opening line, keeping any
            // code written after it.
            lines[0] = Regex.Match(lines[0], @"{(.*)").Result("$1");

            lines = lines.Where(c => c.Length != 0).ToArray();

            innerCode = string.Join("\n", lines).Trim("\n\r ".ToCharArray());
            lines = innerCode.Split('\n');
            // Nested line indices refer to this block's innerCode, which each child reads back as
            // Parent.innerCode; the child's end line is where the search for the next sibling
            // resumes.
            for (int i = 0; i < lines.Length; i++)
            {
                int start = FindBeginningOfCodeBlock(innerCode, i);
                // No further '{' means there are no more children to build.
                if (start == -1) return;
                i = FindEndOfCodeBlock(innerCode, start);
                if (i == -1) throw new ExpectedCharacterException("Expected character: } to end Codeblock", start, '}');
                new Codeblock(this, start, i);
            }

            //If there exist any codeblocks then they already have been added as children.
            //So not have to do anything
        }

        public SystemCommand nextLine()
        {
            int line = 0;

            while (line < Length)
            {
                line++;
            }

            return null;
        }


        /// <summary>
        ///     Finds the beginning of a codeblock by looking for the first occurence of {
        /// </summary>
        /// <param name="code">The cods as a string</param>
        /// <param name="offset">Where to start searching.</param>
        /// <returns></returns>
        public static int FindBeginningOfCodeBlock(String code, int offset)
        {
            String[] lines = code.Split('\n');
            int i = offset;
            
            for (; i < lines.Length; i++)
            {
                if (lines[i].IndexOf('{') != -1)
                {
                    return i;
                }
            }
            return -1;

        }

        /// <summary>
        /// Sums '{' minus '}' line by line from line and returns the first line where the total is
        /// zero or less; for "a {", "b", "}" from 0 the totals are 1, 1, 0, giving 2. A start line
        /// without '{' is returned at once, and -1 means the braces never balance.
        /// </summary>
        public static int FindEndOfCodeBlock(String[] lines, int line)
        {
            int closures = 0;

            for (int i = line; i < lines.Length; i++)
            {
                closures += lines[i].Count((f) => f == '{');
                closures -= lines[i].Count((f) => f == '}');
                if (closures <= 0)
                {
                    return i;
                }
            }

            return -1;
        }

        public static int FindEndOfCodeBlock(String code, int line)
        {
            String[] lines = code.Split('\n');
            return FindEndOfCodeBlock(lines, line);
        }
    }
}
