/*
 * Evaluates a type 4 function by turning its calculator program into a tree of instructions once,
 * at construction, and interpreting that tree on every call. Parse splits the decoded stream text
 * into tokens, and ParseProcedure turns the outermost braced procedure into a list, attaching
 * nested procedures to the if or ifelse that follows them. Each Evaluate call allocates a fresh
 * stack of two parallel arrays, one for values and one marking booleans, pushes the clipped
 * inputs, and Run walks the instructions, recursing into branches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Type 4: a PostScript calculator program ({ ... } with arithmetic, relational, boolean,
    /// stack operators and if/ifelse). The inputs are pushed in order, the program runs, and the
    /// top n values of the stack are the outputs.
    /// </summary>
    internal class PdfPostScriptFunction : PdfFunction
    {
        /// <summary>
        /// Push carries a literal number, and If and IfElse carry their branch lists rather than
        /// taking them from the stack.
        /// </summary>
        private enum Op
        {
            Push, Abs, Add, Atan, Ceiling, Cos, Cvi, Cvr, Div, Exp, Floor, Idiv, Ln, Log, Mod, Mul,
            Neg, Round, Sin, Sqrt, Sub, Truncate, And, Bitshift, Eq, False, Ge, Gt, Le, Lt, Ne, Not,
            Or, True, Xor, If, IfElse, Copy, Dup, Exch, Index, Pop, Roll
        }

        /// <summary>
        /// Value is used only by Push, Then only by If and IfElse, and Else only by IfElse.
        /// </summary>
        private sealed class Instruction
        {
            internal Op Code;
            internal double Value;
            internal List<Instruction> Then;
            internal List<Instruction> Else;
        }

        /// <summary>
        /// if and ifelse are not listed because ParseProcedure handles them itself to bind the
        /// preceding procedures; a token found neither here nor as a number is dropped.
        /// </summary>
        private static readonly Dictionary<string, Op> Operators = new Dictionary<string, Op>
        {
            { "abs", Op.Abs }, { "add", Op.Add }, { "atan", Op.Atan }, { "ceiling", Op.Ceiling },
            { "cos", Op.Cos }, { "cvi", Op.Cvi }, { "cvr", Op.Cvr }, { "div", Op.Div },
            { "exp", Op.Exp }, { "floor", Op.Floor }, { "idiv", Op.Idiv }, { "ln", Op.Ln },
            { "log", Op.Log }, { "mod", Op.Mod }, { "mul", Op.Mul }, { "neg", Op.Neg },
            { "round", Op.Round }, { "sin", Op.Sin }, { "sqrt", Op.Sqrt }, { "sub", Op.Sub },
            { "truncate", Op.Truncate }, { "and", Op.And }, { "bitshift", Op.Bitshift },
            { "eq", Op.Eq }, { "false", Op.False }, { "ge", Op.Ge }, { "gt", Op.Gt }, { "le", Op.Le },
            { "lt", Op.Lt }, { "ne", Op.Ne }, { "not", Op.Not }, { "or", Op.Or }, { "true", Op.True },
            { "xor", Op.Xor }, { "copy", Op.Copy }, { "dup", Op.Dup }, { "exch", Op.Exch },
            { "index", Op.Index }, { "pop", Op.Pop }, { "roll", Op.Roll }
        };

        private const int StackLimit = 100;

        private readonly List<Instruction> program;

        /// <summary>
        /// One result per /Range pair, or 0 when the function has no /Range, in which case Evaluate
        /// returns an empty array.
        /// </summary>
        private readonly int outputCount;

        internal PdfPostScriptFunction(PdfCosStream stream)
            : base(stream)
        {
            outputCount = Range != null ? Range.Length / 2 : 0;
            // The program is read as ASCII from the decoded stream and parsed once; later calls
            // only run the compiled list.
            string text = Encoding.ASCII.GetString(PdfCosValues.ReadAll(stream.DecodedStream));
            program = Parse(text);
        }

        protected override double[] Evaluate(double[] input)
        {
            // A new stack per call, so evaluations share no state and the compiled program is
            // never changed.
            double[] values = new double[StackLimit];
            bool[] flags = new bool[StackLimit];
            int top = 0;
            // Inputs are pushed in order, so the first input ends deepest and the last is on top;
            // all are marked as numbers.
            for (int i = 0; i < input.Length; i++)
            {
                values[top] = input[i];
                flags[top] = false;
                top++;
            }
            Run(program, values, flags, ref top);
            double[] output = new double[outputCount];
            // The results are the top outputCount entries, bottom to top: with top 5 and two
            // outputs, positions 3 and 4 are read. When fewer values remain, positions below zero
            // give 0.
            int first = top - outputCount;
            for (int j = 0; j < outputCount; j++)
            {
                int position = first + j;
                output[j] = position >= 0 ? values[position] : 0;
            }
            return output;
        }

        // Numbers and booleans share one stack; flags[i] marks a boolean (value 1 or 0).
        private static void Run(List<Instruction> code, double[] values, bool[] flags, ref int top)
        {
            double a;
            double b;
            foreach (Instruction instruction in code)
            {
                switch (instruction.Code)
                {
                    case Op.Push:
                        Push(values, flags, ref top, instruction.Value, false);
                        break;
                    case Op.True:
                        Push(values, flags, ref top, 1, true);
                        break;
                    case Op.False:
                        Push(values, flags, ref top, 0, true);
                        break;
                    case Op.Abs:
                        values[top - 1] = Math.Abs(values[top - 1]);
                        break;
                    case Op.Neg:
                        values[top - 1] = -values[top - 1];
                        break;
                    case Op.Ceiling:
                        values[top - 1] = Math.Ceiling(values[top - 1]);
                        break;
                    case Op.Floor:
                        values[top - 1] = Math.Floor(values[top - 1]);
                        break;
                    // Rounds half up: 2.5 gives 3 and -2.5 gives -2.
                    case Op.Round:
                        values[top - 1] = Math.Floor(values[top - 1] + 0.5);
                        break;
                    case Op.Truncate:
                    // cvi drops the fraction like truncate; cvr changes nothing because every
                    // stack entry is already a double.
                    case Op.Cvi:
                        values[top - 1] = Math.Truncate(values[top - 1]);
                        break;
                    case Op.Cvr:
                        break;
                    case Op.Sqrt:
                        values[top - 1] = Math.Sqrt(values[top - 1]);
                        break;
                    // Angles are in degrees: 90 sin gives 1.
                    case Op.Sin:
                        values[top - 1] = Math.Sin(values[top - 1] * Math.PI / 180);
                        break;
                    case Op.Cos:
                        values[top - 1] = Math.Cos(values[top - 1] * Math.PI / 180);
                        break;
                    // ln is the natural logarithm and log is base 10.
                    case Op.Ln:
                        values[top - 1] = Math.Log(values[top - 1]);
                        break;
                    case Op.Log:
                        values[top - 1] = Math.Log10(values[top - 1]);
                        break;
                    // Binary operators pop the right operand into b and overwrite the left one in
                    // place, so the stack shrinks by one: 7 2 sub leaves 5.
                    case Op.Add:
                        b = values[--top];
                        values[top - 1] += b;
                        break;
                    case Op.Sub:
                        b = values[--top];
                        values[top - 1] -= b;
                        break;
                    case Op.Mul:
                        b = values[--top];
                        values[top - 1] *= b;
                        break;
                    case Op.Div:
                        b = values[--top];
                        // A zero divisor yields 0 instead of infinity.
                        values[top - 1] = b == 0 ? 0 : values[top - 1] / b;
                        break;
                    // Both operands are truncated first and the quotient rounds toward zero: 7 2
                    // idiv gives 3, -7 2 idiv gives -3; a zero divisor yields 0.
                    case Op.Idiv:
                        b = Math.Truncate(values[--top]);
                        a = Math.Truncate(values[top - 1]);
                        values[top - 1] = b == 0 ? 0 : Math.Truncate(a / b);
                        break;
                    // The remainder takes the sign of the dividend, as with the C# operator: -7 3
                    // mod gives -1 and 7 -3 mod gives 1.
                    case Op.Mod:
                        b = Math.Truncate(values[--top]);
                        a = Math.Truncate(values[top - 1]);
                        values[top - 1] = b == 0 ? 0 : a % b;
                        break;
                    case Op.Exp:
                        b = values[--top];
                        values[top - 1] = Math.Pow(values[top - 1], b);
                        break;
                    case Op.Atan:
                        // atan num den: angle in degrees, 0..360.
                        b = values[--top];
                        // The result is moved into 0..360: 1 -1 atan gives 135 and -1 0 atan gives
                        // 270.
                        a = values[top - 1];
                        double angle = Math.Atan2(a, b) * 180 / Math.PI;
                        values[top - 1] = angle < 0 ? angle + 360 : angle;
                        break;
                    // Comparisons replace the left operand with 1 or 0 and mark it as a boolean,
                    // so a following and, or, xor or not treats it logically.
                    case Op.Eq:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] == b);
                        break;
                    case Op.Ne:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] != b);
                        break;
                    case Op.Ge:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] >= b);
                        break;
                    case Op.Gt:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] > b);
                        break;
                    case Op.Le:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] <= b);
                        break;
                    case Op.Lt:
                        b = values[--top];
                        SetBool(values, flags, top - 1, values[top - 1] < b);
                        break;
                    case Op.And:
                    case Op.Or:
                    case Op.Xor:
                        {
                            // The result counts as a boolean only when both operands were
                            // booleans; the operation is done on the values as 64-bit integers,
                            // which for 1 and 0 gives the logical result, while 5 3 and gives 1
                            // and 5 3 or gives 7.
                            bool boolean = flags[top - 1] && flags[top - 2];
                            long y = (long)values[--top];
                            long x = (long)values[top - 1];
                            long r = instruction.Code == Op.And ? (x & y) : (instruction.Code == Op.Or ? (x | y) : (x ^ y));
                            values[top - 1] = r;
                            flags[top - 1] = boolean;
                            break;
                        }
                    // A boolean flips between 1 and 0; a number gets its bitwise complement as an
                    // integer, so 5 not gives -6.
                    case Op.Not:
                        if (flags[top - 1])
                        {
                            values[top - 1] = values[top - 1] != 0 ? 0 : 1;
                        }
                        else
                        {
                            values[top - 1] = ~(long)values[top - 1];
                        }
                        break;
                    // A positive count shifts left and a negative one shifts right: 1 3 bitshift
                    // gives 8, 16 -2 bitshift gives 4.
                    case Op.Bitshift:
                        {
                            int shift = (int)values[--top];
                            long x = (long)values[top - 1];
                            values[top - 1] = shift >= 0 ? (x << shift) : (x >> -shift);
                            break;
                        }
                    // The condition is popped first; any nonzero value, boolean or number, runs
                    // the branch on the same stack.
                    case Op.If:
                        if (values[--top] != 0)
                        {
                            Run(instruction.Then, values, flags, ref top);
                        }
                        break;
                    case Op.IfElse:
                        // Exactly one of the two branches runs, chosen by the popped condition.
                        Run(values[--top] != 0 ? instruction.Then : instruction.Else, values, flags, ref top);
                        break;
                    case Op.Dup:
                        // The duplicate keeps the boolean mark of the original.
                        Push(values, flags, ref top, values[top - 1], flags[top - 1]);
                        break;
                    case Op.Pop:
                        top--;
                        break;
                    case Op.Exch:
                        a = values[top - 1];
                        values[top - 1] = values[top - 2];
                        values[top - 2] = a;
                        bool flag = flags[top - 1];
                        flags[top - 1] = flags[top - 2];
                        flags[top - 2] = flag;
                        break;
                    case Op.Copy:
                        {
                            // n copy pops n and then pushes the top n remaining entries again in
                            // order: a b c 2 copy leaves a b c b c.
                            int count = (int)values[--top];
                            int start = top - count;
                            for (int i = 0; i < count; i++)
                            {
                                Push(values, flags, ref top, values[start + i], flags[start + i]);
                            }
                            break;
                        }
                    case Op.Index:
                        {
                            // n index replaces n with the entry n places below the one just under
                            // it: with a b c 1 on the stack, top is 4 and source is 4 - 2 - 1 = 1,
                            // so the 1 becomes b; 0 index duplicates c.
                            int depth = (int)values[top - 1];
                            int source = top - 2 - depth;
                            values[top - 1] = values[source];
                            flags[top - 1] = flags[source];
                            break;
                        }
                    case Op.Roll:
                        {
                            // The shift is popped before the count because it lies on top; a count
                            // of zero or less leaves the stack as it is after both pops.
                            int shift = (int)values[--top];
                            int count = (int)values[--top];
                            if (count > 0)
                            {
                                Roll(values, flags, top - count, count, shift);
                            }
                            break;
                        }
                }
            }
        }

        // n j roll: the top n elements move j positions up (towards the top), wrapping around.
        private static void Roll(double[] values, bool[] flags, int start, int count, int shift)
        {
            // The shift is reduced into 0..count-1, so a negative shift moves elements down: with
            // count 3, -1 becomes 2. A full turn moves nothing.
            shift %= count;
            if (shift < 0)
            {
                shift += count;
            }
            if (shift == 0)
            {
                return;
            }
            // Temporary arrays keep the old order while the slots are rewritten, and each boolean
            // mark moves with its value.
            double[] v = new double[count];
            bool[] f = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // Element i goes to slot i + shift, wrapping: a b c with shift 1 becomes c a b.
                v[(i + shift) % count] = values[start + i];
                f[(i + shift) % count] = flags[start + i];
            }
            Array.Copy(v, 0, values, start, count);
            Array.Copy(f, 0, flags, start, count);
        }

        private static void Push(double[] values, bool[] flags, ref int top, double value, bool isBool)
        {
            values[top] = value;
            flags[top] = isBool;
            top++;
        }

        private static void SetBool(double[] values, bool[] flags, int position, bool value)
        {
            values[position] = value ? 1 : 0;
            flags[position] = true;
        }

        // Tokenizes the program text and builds the instruction list of the outermost procedure.
        private static List<Instruction> Parse(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                // A % comment runs to the end of the line and yields no token.
                if (c == '%')
                {
                    while (i < text.Length && text[i] != '\n' && text[i] != '\r')
                    {
                        i++;
                    }
                }
                else if (c == '{' || c == '}')
                {
                    // Braces are tokens by themselves even without surrounding whitespace, so {1
                    // add} splits into {, 1, add and }.
                    tokens.Add(c.ToString());
                    i++;
                }
                else if (char.IsWhiteSpace(c) || c == '\0')
                {
                    i++;
                }
                else
                {
                    // Any other run of characters up to whitespace, a NUL, a brace or a % is one
                    // token.
                    int start = i;
                    while (i < text.Length && !char.IsWhiteSpace(text[i]) && text[i] != '{' && text[i] != '}' && text[i] != '%' && text[i] != '\0')
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
            }
            // Everything before the first { is skipped; text without one gives an empty program,
            // so Evaluate then reads back only the inputs.
            int position = 0;
            while (position < tokens.Count && tokens[position] != "{")
            {
                position++;
            }
            if (position >= tokens.Count)
            {
                return new List<Instruction>();
            }
            position++;
            return ParseProcedure(tokens, ref position);
        }

        // Reads instructions up to the matching '}'; a procedure followed by if/ifelse becomes
        // the branch of that instruction.
        private static List<Instruction> ParseProcedure(List<string> tokens, ref int position)
        {
            List<Instruction> code = new List<Instruction>();
            // Procedures parsed but not yet bound to if or ifelse; they produce no instruction of
            // their own.
            List<List<Instruction>> pending = new List<List<Instruction>>();
            while (position < tokens.Count)
            {
                string token = tokens[position++];
                if (token == "}")
                {
                    // The closing brace ends this procedure and the caller continues after it;
                    // running out of tokens ends it too.
                    break;
                }
                if (token == "{")
                {
                    pending.Add(ParseProcedure(tokens, ref position));
                    continue;
                }
                if (token == "if")
                {
                    // if binds the most recent pending procedure and clears the list, so earlier
                    // pending ones are dropped; with none pending the if is ignored.
                    if (pending.Count >= 1)
                    {
                        code.Add(new Instruction { Code = Op.If, Then = pending[pending.Count - 1] });
                        pending.Clear();
                    }
                    continue;
                }
                if (token == "ifelse")
                {
                    // ifelse takes the second-last procedure as the true branch and the last as
                    // the false branch, as in { 1 } { 2 } ifelse.
                    if (pending.Count >= 2)
                    {
                        code.Add(new Instruction { Code = Op.IfElse, Then = pending[pending.Count - 2], Else = pending[pending.Count - 1] });
                        pending.Clear();
                    }
                    continue;
                }
                Op op;
                if (Operators.TryGetValue(token, out op))
                {
                    code.Add(new Instruction { Code = op });
                    continue;
                }
                double number;
                // Numbers use the invariant culture with sign and exponent allowed, so 1.5, -3 and
                // 2e3 parse; any other token is skipped.
                if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    code.Add(new Instruction { Code = Op.Push, Value = number });
                }
            }
            return code;
        }
    }
}
