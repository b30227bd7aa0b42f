/*
 * Parses a text formula once into a tree of nodes, then works it out with named numbers. Evaluate
 * parses on first use or when the formula text has changed, and caches the tree in fields that are
 * not serialized. It then walks the tree with a lookup delegate that searches the call's argument
 * lists from last to first, then SavedArguments. Parser is a recursive-descent reader with one
 * method per precedence level. FunctionNode checks function names and value counts while the tree
 * is built, so an unknown function or a wrong count throws FormatException out of the first
 * Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A formula set in the data, such as "min(60 + C * 60, 18000)", worked out with named arguments.
/// It knows numbers, arguments (names, case-sensitive: "l" and "L" differ), + - * / % and ^
/// (power), unary minus, parentheses and the functions min, max (any number of values), abs,
/// floor, ceil, round, sqrt, pow, exp, log (natural, or log(x, base)) and clamp(x, min, max).
/// An argument the call does not give is looked up in SavedArguments; one found nowhere counts as 0
/// and is reported.
/// </summary>
[Serializable]
public class Expression
{
    /// <summary>
    /// A named value for a formula.
    /// </summary>
    [Serializable]
    public class Arg
    {
        public string Name;
        public double Value;

        public Arg(string _name, double _value)
        {
            Name = _name;
            Value = _value;
        }
    }

    /// <summary>
    /// Only the formula text is serialized; the parsed tree is rebuilt from it after loading.
    /// </summary>
    [SerializeField]
    private string formula;

    /// <summary>
    /// Values kept with the formula; arguments given to Evaluate come first.
    /// </summary>
    public List<Arg> SavedArguments = new List<Arg>();

    /// <summary>
    /// The cached tree and the text it was built from; comparing parsedFormula with formula lets an
    /// edited formula be parsed again.
    /// </summary>
    [NonSerialized]
    private Node parsed;
    [NonSerialized]
    private string parsedFormula;

    public Expression(string _formula)
    {
        formula = _formula;
    }

    /// <summary>
    /// True when there is a formula to work out.
    /// </summary>
    public bool IsDefined()
    {
        // Text made only of spaces counts as undefined, so "  " evaluates to 0 without being
        // parsed.
        return !string.IsNullOrEmpty(formula) && formula.Trim().Length > 0;
    }

    public double Evaluate(params Arg[] _arguments)
    {
        // Wraps the array as a single list, so a name repeated within it still resolves to its
        // last entry (see Find).
        return Evaluate(new IList<Arg>[] { _arguments });
    }

    /// <summary>
    /// Works the formula out with the arguments of the lists; where a name is given more than
    /// once, the later list wins. An undefined formula gives 0.
    /// </summary>
    public double Evaluate(params IList<Arg>[] _arguments)
    {
        if (!IsDefined())
            return 0;
        // If ParseAll throws FormatException, neither cache field changes, so the next call tries
        // the parse again.
        if (parsed == null || parsedFormula != formula)
        {
            parsed = new Parser(formula).ParseAll();
            parsedFormula = formula;
        }
        // The lambda captures _arguments, so every ArgumentNode in the shared tree resolves
        // against this call's lists.
        return parsed.Evaluate(name => Lookup(name, _arguments));
    }

    /// <summary>
    /// The value with its fraction dropped.
    /// </summary>
    public int EvaluateToInt(params Arg[] _arguments)
    {
        // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        return (int) Evaluate(_arguments);
    }

    private double Lookup(string _name, IList<Arg>[] _arguments)
    {
        if (_arguments != null)
        {
            // Lists are searched from last to first, so with lists A and B both naming C, B's
            // value is used.
            for (int i = _arguments.Length - 1; i >= 0; i--)
            {
                double value;
                if (Find(_arguments[i], _name, out value))
                    return value;
            }
        }
        double saved;
        if (Find(SavedArguments, _name, out saved))
            return saved;
        // Reports through the Unity log without throwing, so evaluation goes on: with C missing,
        // 60 + C * 60 gives 60.
        Debug.LogError("Expression \"" + formula + "\": no value for argument " + _name);
        return 0;
    }

    private static bool Find(IList<Arg> _list, string _name, out double _value)
    {
        if (_list != null)
        {
            // Searches from the end, so the last Arg with a given name wins; null entries are
            // skipped and names compare exactly, case included.
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                Arg arg = _list[i];
                if (arg != null && arg.Name == _name)
                {
                    _value = arg.Value;
                    return true;
                }
            }
        }
        _value = 0;
        return false;
    }

    #region Formula tree

    /// <summary>
    /// Each node gets its value by evaluating its children; only ArgumentNode uses the lookup.
    /// </summary>
    private abstract class Node
    {
        public abstract double Evaluate(Func<string, double> _lookup);
    }

    private class NumberNode : Node
    {
        private readonly double value;

        public NumberNode(double _value)
        {
            value = _value;
        }

        public override double Evaluate(Func<string, double> _lookup)
        {
            return value;
        }
    }

    private class ArgumentNode : Node
    {
        private readonly string name;

        public ArgumentNode(string _name)
        {
            name = _name;
        }

        public override double Evaluate(Func<string, double> _lookup)
        {
            return _lookup(name);
        }
    }

    private class UnaryNode : Node
    {
        private readonly Node operand;

        public UnaryNode(Node _operand)
        {
            operand = _operand;
        }

        public override double Evaluate(Func<string, double> _lookup)
        {
            return -operand.Evaluate(_lookup);
        }
    }

    private class BinaryNode : Node
    {
        private readonly char operation;
        private readonly Node left, right;

        public BinaryNode(char _operation, Node _left, Node _right)
        {
            operation = _operation;
            left = _left;
            right = _right;
        }

        public override double Evaluate(Func<string, double> _lookup)
        {
            // Both sides are worked out before the operator is chosen, left first. Division and
            // remainder follow double rules: 1 / 0 gives infinity and -7 % 3 gives -1.
            double a = left.Evaluate(_lookup), b = right.Evaluate(_lookup);
            switch (operation)
            {
                case '+': return a + b;
                case '-': return a - b;
                case '*': return a * b;
                case '/': return a / b;
                case '%': return a % b;
                // Only '^' reaches the default, since the parser builds BinaryNode with no other
                // operator.
                default: return Math.Pow(a, b);
            }
        }
    }

    private class FunctionNode : Node
    {
        private readonly string name;
        private readonly List<Node> arguments;

        public FunctionNode(string _name, List<Node> _arguments)
        {
            // Function names are matched in lower case, so MIN and min are the same function,
            // unlike argument names.
            name = _name.ToLowerInvariant();
            arguments = _arguments;
            int count = arguments.Count;
            bool valid;
            switch (name)
            {
                case "min":
                case "max":
                    valid = count >= 1;
                    break;
                case "abs":
                case "floor":
                case "ceil":
                case "round":
                case "sqrt":
                case "exp":
                    valid = count == 1;
                    break;
                case "pow":
                    valid = count == 2;
                    break;
                case "log":
                    valid = count == 1 || count == 2;
                    break;
                case "clamp":
                    valid = count == 3;
                    break;
                default:
                    // Checking here makes a bad call fail while the formula is parsed; the message
                    // shows the name as it was written.
                    throw new FormatException("Unknown function " + _name);
            }
            if (!valid)
                throw new FormatException("Wrong number of values for " + _name + ": " + count);
        }

        public override double Evaluate(Func<string, double> _lookup)
        {
            var values = new double[arguments.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = arguments[i].Evaluate(_lookup);
            }
            switch (name)
            {
                case "min":
                {
                    // The constructor allows min and max only with at least one value, so
                    // values[0] always exists.
                    double result = values[0];
                    for (int i = 1; i < values.Length; i++) result = Math.Min(result, values[i]);
                    return result;
                }
                case "max":
                {
                    double result = values[0];
                    for (int i = 1; i < values.Length; i++) result = Math.Max(result, values[i]);
                    return result;
                }
                case "abs": return Math.Abs(values[0]);
                case "floor": return Math.Floor(values[0]);
                case "ceil": return Math.Ceiling(values[0]);
                // AwayFromZero makes 2.5 round to 3 and -2.5 to -3, instead of to the even
                // neighbour.
                case "round": return Math.Round(values[0], MidpointRounding.AwayFromZero);
                case "sqrt": return Math.Sqrt(values[0]);
                case "exp": return Math.Exp(values[0]);
                case "pow": return Math.Pow(values[0], values[1]);
                case "log": return values.Length == 1 ? Math.Log(values[0]) : Math.Log(values[0], values[1]);
                // Only clamp reaches the default. It takes the smaller of x and max, then raises
                // that to at least min: clamp(15, 0, 10) is 10, clamp(-3, 0, 10) is 0, and when
                // min exceeds max the result is min.
                default: return Math.Max(values[1], Math.Min(values[2], values[0]));
            }
        }
    }

    /// <summary>
    /// Reads a formula into a tree: sums of products of powers of signed values.
    /// </summary>
    private class Parser
    {
        private readonly string text;
        /// <summary>
        /// Index of the next unread character; each Parse method leaves it just after what it
        /// consumed.
        /// </summary>
        private int position;

        public Parser(string _text)
        {
            text = _text;
        }

        /// <summary>
        /// The whole text must be used: "2 3" parses 2 and then fails here on the 3.
        /// </summary>
        public Node ParseAll()
        {
            Node result = ParseSum();
            SkipSpace();
            if (position < text.Length)
                throw Error("end of formula");
            return result;
        }

        private FormatException Error(string _expected)
        {
            return new FormatException("Expression \"" + text + "\": " + _expected + " expected at " + position);
        }

        private void SkipSpace()
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
        }

        /// <summary>
        /// Skips whitespace before testing, so spaces may stand between any tokens; it advances
        /// only on a match.
        /// </summary>
        private bool Take(char _symbol)
        {
            SkipSpace();
            if (position < text.Length && text[position] == _symbol)
            {
                position++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loops instead of recursing so that + and - group to the left: 10 - 3 - 2 is (10 - 3) - 2
        /// = 5.
        /// </summary>
        private Node ParseSum()
        {
            Node result = ParseProduct();
            while (true)
            {
                if (Take('+'))
                    result = new BinaryNode('+', result, ParseProduct());
                else if (Take('-'))
                    result = new BinaryNode('-', result, ParseProduct());
                else
                    return result;
            }
        }

        /// <summary>
        /// The same left grouping for *, / and %: 8 / 4 / 2 is (8 / 4) / 2 = 1.
        /// </summary>
        private Node ParseProduct()
        {
            Node result = ParseSigned();
            while (true)
            {
                if (Take('*'))
                    result = new BinaryNode('*', result, ParseSigned());
                else if (Take('/'))
                    result = new BinaryNode('/', result, ParseSigned());
                else if (Take('%'))
                    result = new BinaryNode('%', result, ParseSigned());
                else
                    return result;
            }
        }

        /// <summary>
        /// Signs stack, so --3 is 3 and +-3 is -3. Because the right side of a product is read
        /// here, 2 * -3 is accepted.
        /// </summary>
        private Node ParseSigned()
        {
            if (Take('-'))
                return new UnaryNode(ParseSigned());
            if (Take('+'))
                return ParseSigned();
            return ParsePower();
        }

        /// <summary>
        /// ^ binds tighter than a sign on its left and groups to the right: -2^2 is -4 and
        /// 2^3^2 is 2^9.
        /// </summary>
        private Node ParsePower()
        {
            // The right side goes back through ParseSigned, so an exponent may carry a sign: 2^-1
            // is 0.5.
            Node result = ParsePrimary();
            if (Take('^'))
                return new BinaryNode('^', result, ParseSigned());
            return result;
        }

        private Node ParsePrimary()
        {
            SkipSpace();
            if (position >= text.Length)
                throw Error("value");
            // c is read before Take because SkipSpace has already reached it, and Take('(') would
            // move past it.
            char c = text[position];
            if (Take('('))
            {
                Node inner = ParseSum();
                if (!Take(')'))
                    throw Error("')'");
                return inner;
            }
            // A number is a run of digits and dots, so a second dot, as in 1.2.3, reaches
            // double.Parse and fails with FormatException.
            if (char.IsDigit(c) || c == '.')
            {
                int start = position;
                while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.'))
                    position++;
                // The exponent is taken only when a digit follows the e or its sign. In "2e" the e
                // is left unread, and ParseAll then reports the end of formula expected.
                if (position < text.Length && (text[position] == 'e' || text[position] == 'E'))
                {
                    int exponent = position + 1;
                    if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
                        exponent++;
                    if (exponent < text.Length && char.IsDigit(text[exponent]))
                    {
                        position = exponent;
                        while (position < text.Length && char.IsDigit(text[position]))
                            position++;
                    }
                }
                // Invariant culture makes the dot the decimal separator whatever the device
                // language.
                return new NumberNode(double.Parse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = position;
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                    position++;
                string name = text.Substring(start, position - start);
                // A name followed by '(' is a function call, with spaces allowed between them; any
                // other name is an argument.
                if (!Take('('))
                    return new ArgumentNode(name);
                var arguments = new List<Node>();
                // An empty list, as in max(), gives zero values, which FunctionNode rejects for
                // every function.
                if (!Take(')'))
                {
                    do
                    {
                        // Each value is a full sum, so commas separate only at this level and
                        // nested calls such as min(max(a, b), 3) work.
                        arguments.Add(ParseSum());
                    } while (Take(','));
                    if (!Take(')'))
                        throw Error("')'");
                }
                return new FunctionNode(name, arguments);
            }
            throw Error("value");
        }
    }

    #endregion
}
