/*
 * Interprets a brace-structured script one command at a time. The constructor normalizes the text
 * into one statement or brace per line, records each Function definition with its body range, and
 * sets up a stack of resume positions. Each NextLine call walks lines from the top frame and
 * handles var, loop, for, if and function calls itself. It returns the next line to be run
 * elsewhere as a SystemCommand, or null once the script ends. The stack, stack_depth and the
 * end-line fields change together: entering a block pushes a frame, and reaching the line before
 * its closing brace pops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxneNix
{
    internal class LorderioScript : Codeblock
    {
        private String[] lines;
        private List<Variable> block_variables = new List<Variable>();

        private List<Function> functions = new List<Function>();

        private List<LorderioCommand> command_list = new List<LorderioCommand>();

        /// <summary>
        /// One resume line per open block; stack[stack_depth] is where the next NextLine call
        /// continues.
        /// </summary>
        private List<int> stack = new List<int>();
        private List<List<Variable>> stack_variables = new List<List<Variable>>();
        private int stack_depth = 0;
        private int stack_end_line;
        /// <summary>
        /// The end lines of the enclosing blocks: stack_end_line is added here when a block is
        /// entered and taken back when it ends.
        /// </summary>
        private List<int> stack_end_lines = new List<int>();

        /// <summary>
        /// Group 1 is the function name and group 2 the raw parameter text, so "Function add(a, b)"
        /// gives add and "a, b".
        /// </summary>
        const string match_function = "Function +(.+?)\\((.*?)\\)";
        const string match_new_variable = "var +.+?= *(new )?.*";
        const string return_variable_name = "adfasdfjklaasdfasdf";


        /// <summary>
        /// Starts at 0 so the first UI element index handed out is 1.
        /// </summary>
        private List<int> uiElements = new List<int>() { 0 };
        private List<String> uiCommandList = new String[] { "ImageFrame" , "MapFrame" }.ToList();
        private List<String> backEndCommandList = new String[] { "wait" , "wait_ms" }.ToList();

        public LorderioScript() { }

        public LorderioScript(String code, List<LorderioCommand> commandlist) 
        {
            innerCode = code;
            startLine = 0;

            command_list = commandlist;

            stack.Add(0);
            // InitializeCode must run before endLine is set, because endLine is the normalized
            // line count; depth 0 then ends at the end of the whole script.
            lines = InitializeCode(code);
            endLine = lines.Length;
            stack_end_line = Length;
        }

        public SystemCommand NextLine()
        {
            int line_num = stack[stack_depth];

            while (line_num < endLine)
            {
                // The resume point is recorded first, so when this line is returned as a command
                // the next call continues after it.
                stack[stack_depth] = line_num + 1;
                String line = lines[line_num];
                stack.ForEach(x => Debug.Write(x + " "));
                Debug.WriteLine("  " + line);
                String[] words = line.Split(' ');

                if (words[0] == "Function")
                {
                    // A definition is not run in place: execution jumps past the closing brace of
                    // the stored body.
                    line_num = GetFunction(Regex.Match(line, match_function).Result("$1")).endLine + 1;
                    continue;
                }

                // Every pass over a var line appends a new Variable, while lookups return the
                // first one with the name; dropping "var" leaves "name = ..." to be classed as an
                // assignment.
                if (words[0] == "var")
                {
                    Variable v = new Variable();
                    v.name = words[1];
                    variables.Add(v);
                    words = words.Skip(1).ToArray();
                }

                // Type 3 is an assignment, type 1 a known command and type 2 a back-end command
                // (wait, wait_ms). Type 1 is checked after type 3, so it wins, and any other line
                // keeps the default 0.
                SystemCommand command = new SystemCommand();
                if (words.Length > 1 && words[1] == "=")
                    command.type = SystemCommandType.Assigment;
                if (command_list.Exists(x => x.command == words[0]))
                    command.type = SystemCommandType.SatelliteCommand;
                if (backEndCommandList.Contains(words[0]))
                    command.type = SystemCommandType.BackEndCommand;

                command.line = string.Join(" ", words);

                // The loop frame starts at the loop line and the outer frame is moved back onto
                // it, so when the body's frame pops, control comes back to this line and the body
                // runs again. The end is searched from the next line, which after normalization
                // holds the '{'.
                if (words[0] == "loop")
                {

                    stack.Add(line_num);
                    stack[stack_depth] = stack[stack_depth]-1;
                    stack_depth++;
                    stack_end_lines.Add(stack_end_line);
                    stack_end_line = FindEndOfCodeBlock(lines, stack[stack_depth] + 1);
                }
                else if (words[0] == "for")
                {
                    stack.Add(line_num);
                    stack[stack_depth] = stack[stack_depth] - 1;
                    stack_depth++;
                    stack_end_lines.Add(stack_end_line);
                    stack_end_line = FindEndOfCodeBlock(lines, stack[stack_depth] + 1);

                    // words[1] names the counter and words[3] is the bound (a number, a quoted
                    // literal or a variable); both must hold integer text.
                    Variable v1 = GetVariable(words[1]);
                    String v2 = parseVariable(words[3]);

                    int i = Int32.Parse(v1.value);
                    int end = Int32.Parse(v2);

                    // The test comes before the increment: with the counter at 0 and bound 3 the
                    // body runs three times, seeing 1, 2 and 3, and the counter ends at 4. On exit
                    // the frame is dropped and execution goes on after the closing brace.
                    if (i >= end)
                    {
                        stack.RemoveAt(stack_depth);
                        stack_depth--;
                        line_num = stack_end_line;
                        stack_end_line = stack_end_lines.Last();
                        stack_end_lines.RemoveAt(stack_end_lines.Count - 1);
                    }

                    i++;
                    v1.value = "" + i;
                }
                else if (words[0] == "if")
                {
                    Variable v1 = GetVariable(words[1]);
                    String v2 = parseVariable(words[3]);
                    // stack[stack_depth] is already the line after the if, its '{', so this finds
                    // the matching brace or the "}else" line that splitting "}else{" produces.
                    int closeBrace = FindEndOfCodeBlock(lines, stack[stack_depth]);

                    // Plain text comparison: the variable's value must equal the other operand
                    // exactly.
                    if (v1.value == v2)
                    {
                        stack.Add(line_num);
                        // The outer frame resumes after the then-block, or at the else-block's
                        // closing brace when an else follows, so a true condition skips the else
                        // branch.
                        stack[stack_depth] = closeBrace + 1;
                        stack_depth++;
                        stack_end_lines.Add(stack_end_line);
                        stack_end_line = closeBrace;

                        if (lines[closeBrace] == "}else")
                        {
                            stack[stack_depth-1] = FindEndOfCodeBlock(lines, closeBrace + 1);
                        }
                    }
                    else
                    {
                        if (lines[closeBrace] == "}else")
                        {
                            // A false condition with an else pushes a frame at the else's '{' and
                            // sets the outer frame to resume at its closing brace; without an
                            // else, execution continues after the if-block's closing brace.
                            stack.Add(closeBrace + 1);
                            line_num = closeBrace + 1;
                            stack_end_lines.Add(stack_end_line);
                            stack_end_line = FindEndOfCodeBlock(lines, closeBrace + 1);
                            stack[stack_depth] = stack_end_line;
                            stack_depth++;
                        }
                        else
                        {
                            line_num = closeBrace;
                        }
                    }
                }
                else
                {
                    if (stack.Count > 1)
                    {
                        // On the line before the block's closing brace the frame pops, and
                        // line_num becomes one before the outer resume point so the increment
                        // below lands on it. The current line is still executed or returned.
                        if (line_num >= stack_end_line - 1)
                        {
                            stack.RemoveAt(stack_depth);
                            stack_depth--;
                            line_num = stack[stack_depth] - 1;
                            stack_end_line = stack_end_lines.Last();
                            stack_end_lines.RemoveAt(stack_end_lines.Count - 1);
                        }
                    }

                    // Call function
                    Function f = GetFunction(words[0]);
                    if (f != null)
                    {
                        // Each parameter takes the value of the matching argument, and is added
                        // to the variables when it is not there yet.
                        String[] arguments = Regex.Match(line, @"\((.*)\)").Groups[1].Value.Replace(" ", "").Split(',');
                        for (int i = 0; i < f.parameters.Count; i++)
                        {
                            String value = parseVariable(arguments[i]);
                            Variable v = GetVariable(f.parameters[i]);
                            if (v == null)
                            {
                                v = new Variable();
                                v.name = f.parameters[i];
                                variables.Add(v);
                            }
                            v.value = value;
                        }
                        // The call frame runs from the body's '{' to its closing brace; the
                        // caller's frame already points past the call line, so that is where it
                        // resumes.
                        stack.Add(f.startLine);
                        line_num = f.startLine;
                        stack_depth++;
                        stack_end_lines.Add(stack_end_line);
                        stack_end_line = f.endLine;
                    }

                    else if (words[0].Length >= 2 || words.Length > 1)
                    {
                        return command;
                    }
                }

                line_num++;
            }

            return null;
        }

        /// <summary>
        /// Integer text comes back as is, a quoted operand yields the text between its first and
        /// last quote, and anything else must name an existing variable.
        /// </summary>
        public String parseVariable(String line)
        {
            Match m = Regex.Match(line, "\"(.*)\"");
            int parse;
            if (Int32.TryParse(line, out parse))
            {
                return line;
            }
            else if (m.Success)
            {
                return m.Result("$1");
            }
            else
            {
                return GetVariable(line).value;
            }
        }

        private LorderioCommand GetLorderioCommand(string command)
        {
            foreach (LorderioCommand c in command_list)
            {
                if (c.command == command)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Hands out the next UI element index, one above the last issued, and returns the command
        /// as a UICommand with its parameter resolved.
        /// </summary>
        private SystemCommand newUICommand(string command, string parameter = "")
        {
            int index = uiElements.Last() + 1;
            uiElements.Add(index);
            SystemCommand sc = new SystemCommand();
            sc.type = SystemCommandType.UICommand;
            sc.line = command;
            sc.parameter = ReadParameter(parameter);
            return sc;
        }

        private string ReadParameter(string parameter)
        {
            Match m = Regex.Match(parameter, "\"(.*)\"");
            if (m.Success)
            {
                return m.Result("$1");
            }
            else
            {
                return GetVariable(parameter).value;
            }
        }

        private String NewObject(String v)
        {
            return "";
        }

        public Function GetFunction(String name)
        {
            Match match = Regex.Match(name, @"(.+)?\(");
            if (match.Success) 
                name = match.Result("$1");
            foreach (Function f in functions)
            {
                if (f.name == name)
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first variable with the name, or null when none matches.
        /// </summary>
        public Variable GetVariable(String name)
        {
            foreach (Variable v in variables)
            {
                if (v.name == name)
                {
                    return v;
                }
            }

            return null;
        }
        
        private String[] InitializeCode(String code)
        {
            //Replace tabs with nothing, and split the string at newline.
            String[] l = code.Split('\n');

            for(int i = 0; i < l.Length; i++)
            {
                // Lines are trimmed and blank lines dropped, so indices count only lines with code
                // or braces.
                l[i] = l[i].Trim();
            }

            l = l.Where(c => c.Length > 0).ToArray();

            List<String> l2 = l.ToList();

            for (int i = 0; i < l2.Count; i++)
            {
                // A trailing brace moves onto its own line: "loop {" becomes "loop " and "{".
                // Lines of one character are skipped, so an inserted brace is not split again.
                if (l2[i].Length > 1 && "{}".ToArray().Contains(l2[i].Last()))
                {
                    l2.Insert(i + 1, l2[i].Last().ToString());
                    l2[i] = l2[i].Substring(0, l2[i].Length - 1);
                }
            }
            // counter is the index in the normalized lines, which GetFollowingCodeblock resolves
            // against innerCode.
            int counter = 0;


            l = l2.ToArray();
            for (int i = 0; i < l.Length; i++)
            {
                l[i] = AddWhiteSpace(l[i], "=+-");
            }

            // innerCode must hold the normalized text before functions are read, because the block
            // search looks it up by line index.
            innerCode = string.Join("\n", l);
            foreach (String line in l)
            {
                Match match = Regex.Match(line, match_function);
                if (match.Success)
                {
                    String name = match.Result("$1");
                    String parameters = match.Result("$2");

                    // The body is the first brace block at or after the definition line, built as
                    // a child of the script; parameter text has its spaces removed and empty
                    // entries dropped, so "a, b" gives a and b.
                    Codeblock block = GetFollowingCodeblock(this, counter);
                    Function f = new Function(block, name);

                    f.parameters = parameters.Replace(" ", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    functions.Add(f);
                }
                counter++;
            }

            // Added once, after every function has been read, under the return_variable_name
            // constant with an empty value.
            variables.Add(new Variable(return_variable_name, ""));
            return l;
        }

        /// <summary>
        /// Puts a space before and after each char from chars wherever one is missing, one char at
        /// a time; a match at index 0 is copied as is, so "x=1" becomes "x = 1".
        /// </summary>
        private String AddWhiteSpace(String str, String chars)
        {
            String temp = "";
            String t = str;
            foreach (char c in chars)
            {
                temp = "";
                for (int i = 0; i < t.Length; i++)
                {
                    char v = t[i];
                    if (v == c && i > 0)
                    {

                        if (t[i-1] != ' ')
                        {
                            temp += " ";
                        }

                        temp += v;
                        if (t.Length > i + 1)
                        {
                            if (t[i + 1] != ' ')
                            {
                                temp += " ";
                            }
                        }
                    }
                    else
                    {
                        temp += v;
                    }
                }

                t = temp;
            }

            return temp;
        }

        /// <summary>
        /// Gets the Codeblock found in Parent.innerCode at line.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        /// <exception cref="ExpectedCharacterException"></exception>
        private static Codeblock GetFollowingCodeblock(Codeblock parent, int line)
        {
            // Both errors report the line the search started from, not the place where the brace
            // was expected.
            int start = FindBeginningOfCodeBlock(parent.innerCode, line);
            if (start == -1) throw new ExpectedCharacterException("Expected character: { to start Codeblock", line, '{');

            int end = FindEndOfCodeBlock(parent.innerCode, start);
            if (end == -1) throw new ExpectedCharacterException("Expected character: } to end Codeblock", line, '}');

            return new Codeblock(parent, start, end);
        }
    }
}
