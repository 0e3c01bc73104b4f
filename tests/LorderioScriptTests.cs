/*
 * Runs LorderioScript programs through a small stepper and compares the lines they emit. The tests
 * cover sequencing, line classification, loop, for, if/else and functions. They also cover nested
 * blocks, parse errors and variable sharing in Codeblock. Only "blink" is registered as a
 * satellite command, so it is the one line whose parameters get resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNix;
using Xunit;

namespace Tests
{
    public class LorderioScriptTests
    {
        private static readonly List<LorderioCommand> Commands = new List<LorderioCommand> { new LorderioCommand { command = "blink" } };

        /// <summary>
        /// Steps the script the way the program does: assignments are applied, a known command's
        /// parameters are read through the script, and every line is given as "type: line".
        /// </summary>
        private static List<string> Run(string code, int limit = 50)
        {
            var script = new LorderioScript(code, Commands);
            var result = new List<string>();
            SystemCommand command;
            // The limit stops scripts that never end, such as a bare loop, after a set number of
            // lines.
            while (result.Count < limit && (command = script.NextLine()) != null)
            {
                string[] words = command.line.Split(' ');
                // Assignments arrive as "name = value" with "var" removed. Applying them here lets
                // later lines and conditions see the new value.
                if (command.type == SystemCommandType.Assigment)
                    script.GetVariable(words[0]).value = script.parseVariable(words[2]);
                if (command.type == SystemCommandType.SatelliteCommand)
                    words = words.Take(1).Concat(words.Skip(1).Select(script.parseVariable)).ToArray();
                // The type prints as a number: 0 jump, 1 satellite command, 2 wait, 3 assignment.
                result.Add(command.type + ": " + string.Join(" ", words));
            }
            return result;
        }

        [Fact]
        public void Sequence_RunsToItsLastLineOverBlankLines()
        {
            Assert.Equal(new[] { "1: blink 1", "1: blink 2", "1: blink 3" }, Run("blink 1\n\nblink 2\nblink 3\n"));
        }

        [Fact]
        public void Lines_AreClassified()
        {
            Assert.Equal(new[] { "3: x = 4", "1: blink 4", "0: jump x", "2: wait 1", "2: wait_ms 5" },
                         Run("var x = 4\nblink x\njump x\nwait 1\nwait_ms 5"));
        }

        [Fact]
        public void Loop_RepeatsItsBody()
        {
            // With a limit of 6 the endless loop yields six blinks and never reaches "blink 9".
            Assert.Equal(Enumerable.Repeat("1: blink 1", 6), Run("loop{\nblink 1\n}\nblink 9", 6));
        }

        [Theory]
        [InlineData("n")]
        [InlineData("4")]
        public void For_RunsItsBodyUntilTheCounterReachesTheEnd(string bound)
        {
            // The counter rises before each pass, so counting from 1 to 4 the body sees 2, 3 and
            // 4. The bound may be a variable or a literal.
            Assert.Equal(new[] { "3: i = 1", "3: n = 4", "1: blink 2", "1: blink 3", "1: blink 4", "1: blink 9" },
                         Run("var i = 1\nvar n = 4\nfor i to " + bound + "{\nblink i\n}\nblink 9"));
        }

        [Theory]
        [InlineData("1", "", "1: blink 1")]
        [InlineData("2", "", null)]
        [InlineData("1", "else{\nblink 2\n}", "1: blink 1")]
        [InlineData("2", "else{\nblink 2\n}", "1: blink 2")]
        public void If_RunsTheMatchingBranchThenGoesOn(string x, string elseBranch, string expected)
        {
            // With x = 2 and no else branch, nothing from the if runs. Either way, execution
            // resumes after the block.
            var lines = Run("var x = " + x + "\nif x = 1{\nblink 1\n}" + elseBranch + "\nblink 9\nblink 10\n");

            Assert.Equal(new[] { "3: x = " + x, expected, "1: blink 9", "1: blink 10" }.Where(l => l != null), lines);
        }

        [Fact]
        public void Function_RunsOnlyWhenCalledWithItsArguments()
        {
            // The definition emits nothing. Each call runs the body with a bound to its argument,
            // then returns to the line after the call.
            Assert.Equal(new[] { "1: blink 3", "1: blink 8", "1: blink 4", "1: blink 9" },
                         Run("Function f(a){\nblink a\n}\nf(3)\nblink 8\nf(4)\nblink 9\n"));
        }

        [Theory]
        [InlineData("Function f(n){\nvar i = 0\nfor i to n{\nblink i\n}\n}\nf(2)\nblink 9", "3: i = 0|1: blink 1|1: blink 2|1: blink 9")]
        [InlineData("Function f(x){\nif x = 1{\nblink 1\n}else{\nblink 2\n}\n}\nf(2)\nf(1)\nblink 9", "1: blink 2|1: blink 1|1: blink 9")]
        [InlineData("var x = 1\nif x = 1{\nif x = 1{\nblink 1\n}\nblink 2\n}\nblink 9", "3: x = 1|1: blink 1|1: blink 2|1: blink 9")]
        [InlineData("var i = 0\nvar n = 2\nfor i to n{\nif i = 1{\nblink 1\n}\nblink i\n}\nblink 9", "3: i = 0|3: n = 2|1: blink 1|1: blink 1|1: blink 2|1: blink 9")]
        public void NestedBlock_EndsOnlyItself(string code, string expected)
        {
            // In each case an inner closing brace ends only the inner block, and the outer block,
            // loop or function carries on before "blink 9".
            Assert.Equal(expected.Split('|'), Run(code));
        }

        [Fact]
        public void Function_WithoutABrace_Throws()
        {
            // Parsing happens in the constructor, so a missing opening brace fails before any line
            // is stepped.
            Assert.Throws<ExpectedCharacterException>(() => new LorderioScript("Function f()\nblink 1\n", Commands));
        }

        [Fact]
        public void Codeblock_WithAnUnclosedInnerBlock_Throws()
        {
            var parent = new Codeblock { innerCode = "{\nloop\n{\nblink 1" };

            // The build runs on a task with a five-second wait, so a parse that never finishes
            // fails the test instead of hanging it. Wait wraps the thrown exception in an
            // AggregateException.
            Task build = Task.Run(() => new Codeblock(parent, 0, 4));

            var e = Assert.Throws<AggregateException>(() => build.Wait(5000));
            Assert.IsType<ExpectedCharacterException>(e.InnerException);
        }

        [Fact]
        public void Codeblock_NestedBlocks_ShareTheOuterVariables()
        {
            var parent = new Codeblock { innerCode = "{\nloop\n{\nloop\n{\nblink 1\n}\n}\n}" };

            var block = new Codeblock(parent, 0, 8);

            // Two levels down, the child still holds the very same variables object as the parent,
            // not a copy.
            Assert.Same(parent.variables, block.Children[0].Children[0].variables);
        }
    }
}
