// Stands in for the ExpnParseEval library (class ExpnParseEval.ExpnParseEval), which no package
// registry here serves. It evaluates the formula of a document field over the other fields of the
// document: MCommonController.EvaluateExpression (fields = Dictionary<string, MimizField>) and the
// document save of MCommonController.SaveDocument (fields = the view model's fldDict, label -> control).
//
// Syntax (case-insensitive):
//   numbers 12, 12.5, .5; strings "text" or 'text'; TRUE, FALSE
//   fields  [Field Name]  {Field Name}  $Field Name$  @Field Name@  @Name  or the bare name; a bare
//           name may contain spaces when the whole of it is a field (the longest field name wins)
//   + - * / % ^, unary - + ! NOT, comparisons = == != <> < > <= >=,
//   logical & && AND, | || OR, cond ? a : b, parentheses
//   functions IF(c, a, b) (or IIF), ROUND(x[, n]), ABS, MIN, MAX, FLOOR, CEILING (CEIL), SQRT; arguments are
//   separated by ',' or ';'
// A field's value is its Value, SelectedValue, Text or Date member (or the value itself); an empty
// value counts as 0 in arithmetic; dates count as OLE automation dates. '+' joins text when a side
// is not a number. Comparisons and logic give 1 or 0; a whole number comes back as long, any other
// number as double, text as string. An unknown field or a syntax error throws ArgumentException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace ExpnParseEval
{
    public class ExpnParseEval
    {
        private static readonly string[] ValueMembers = { "Value", "SelectedValue", "Text", "Date" };

        private string text;
        private int pos;
        private Dictionary<string, object> fields;

        public object EvaluateExpression(string Expression, ref object Fields)
        {
            text = Expression ?? string.Empty;
            pos = 0;
            fields = ReadFields(Fields);

            object result = Conditional();
            SkipSpaces();
            if (pos < text.Length)
            {
                throw Error("Unexpected '" + text[pos] + "'");
            }
            return Result(result);
        }

        private static Dictionary<string, object> ReadFields(object Fields)
        {
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            IDictionary dict = Fields as IDictionary;
            if (dict != null)
            {
                foreach (DictionaryEntry entry in dict)
                {
                    if (entry.Key != null)
                    {
                        values[entry.Key.ToString().Trim()] = FieldValue(entry.Value);
                    }
                }
            }
            return values;
        }

        // The value of a field object: a plain value as it is, else its first value member that is set.
        private static object FieldValue(object field)
        {
            if (field == null || field is string || field is DateTime || field.GetType().IsPrimitive || field is decimal)
            {
                return field;
            }
            foreach (string name in ValueMembers)
            {
                PropertyInfo property = field.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    object value = property.GetValue(field, null);
                    if (value != null && !(value is string && ((string)value).Length == 0))
                    {
                        return FieldValue(value);
                    }
                }
            }
            return null;
        }

        private static object Result(object value)
        {
            if (value is double)
            {
                double d = (double)value;
                if (Math.Floor(d) == d && Math.Abs(d) < 9e15)
                {
                    return (long)d;
                }
                return d;
            }
            return value;
        }

        #region Parser

        private object Conditional()
        {
            object condition = Or();
            if (Accept("?"))
            {
                object whenTrue = Conditional();
                Expect(":");
                object whenFalse = Conditional();
                return IsTrue(condition) ? whenTrue : whenFalse;
            }
            return condition;
        }

        private object Or()
        {
            object left = And();
            while (Accept("||") || Accept("|") || AcceptWord("OR"))
            {
                object right = And();
                left = Bool(IsTrue(left) || IsTrue(right));
            }
            return left;
        }

        private object And()
        {
            object left = Not();
            while (Accept("&&") || Accept("&") || AcceptWord("AND"))
            {
                object right = Not();
                left = Bool(IsTrue(left) && IsTrue(right));
            }
            return left;
        }

        private object Not()
        {
            if (AcceptWord("NOT") || (Peek("!") && !Peek("!=") && Accept("!")))
            {
                return Bool(!IsTrue(Not()));
            }
            return Comparison();
        }

        private object Comparison()
        {
            object left = Additive();
            string[] operators = { "==", "!=", "<>", "<=", ">=", "=", "<", ">" };
            foreach (string op in operators)
            {
                if (Accept(op))
                {
                    int c = Compare(left, Additive());
                    switch (op)
                    {
                        case "==":
                        case "=": return Bool(c == 0);
                        case "!=":
                        case "<>": return Bool(c != 0);
                        case "<=": return Bool(c <= 0);
                        case ">=": return Bool(c >= 0);
                        case "<": return Bool(c < 0);
                        default: return Bool(c > 0);
                    }
                }
            }
            return left;
        }

        private object Additive()
        {
            object left = Multiplicative();
            while (true)
            {
                if (Accept("+"))
                {
                    object right = Multiplicative();
                    double a, b;
                    if (TryNumber(left, out a) && TryNumber(right, out b))
                    {
                        left = a + b;
                    }
                    else
                    {
                        left = AsText(left) + AsText(right);
                    }
                }
                else if (Accept("-"))
                {
                    left = Number(left) - Number(Multiplicative());
                }
                else
                {
                    return left;
                }
            }
        }

        private object Multiplicative()
        {
            object left = Unary();
            while (true)
            {
                if (Accept("*"))
                {
                    left = Number(left) * Number(Unary());
                }
                else if (Accept("/"))
                {
                    double divisor = Number(Unary());
                    if (divisor == 0)
                    {
                        throw Error("Division by zero");
                    }
                    left = Number(left) / divisor;
                }
                else if (Accept("%"))
                {
                    double divisor = Number(Unary());
                    if (divisor == 0)
                    {
                        throw Error("Division by zero");
                    }
                    left = Number(left) % divisor;
                }
                else
                {
                    return left;
                }
            }
        }

        private object Unary()
        {
            if (Accept("-"))
            {
                return -Number(Unary());
            }
            if (Accept("+"))
            {
                return Number(Unary());
            }
            object value = Primary();
            if (Accept("^"))
            {
                return Math.Pow(Number(value), Number(Unary()));
            }
            return value;
        }

        private object Primary()
        {
            SkipSpaces();
            if (pos >= text.Length)
            {
                throw Error("Unexpected end of formula");
            }

            char c = text[pos];
            if (c == '(')
            {
                pos++;
                object value = Conditional();
                Expect(")");
                return value;
            }
            if (char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
            {
                int start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                {
                    pos++;
                }
                double number;
                if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw Error("Bad number '" + text.Substring(start, pos - start) + "'");
                }
                return number;
            }
            if (c == '"' || c == '\'')
            {
                int end = text.IndexOf(c, pos + 1);
                if (end < 0)
                {
                    throw Error("Unclosed text");
                }
                string value = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return value;
            }
            if (c == '[' || c == '{' || c == '$' || c == '@')
            {
                char close = c == '[' ? ']' : (c == '{' ? '}' : c);
                int end = text.IndexOf(close, pos + 1);
                if (c == '@' && (end < 0 || !fields.ContainsKey(text.Substring(pos + 1, end - pos - 1).Trim())))
                {
                    // @Name without a closing '@'
                    pos++;
                    return Field(Identifier());
                }
                if (end < 0)
                {
                    throw Error("Unclosed field name");
                }
                string name = text.Substring(pos + 1, end - pos - 1).Trim();
                pos = end + 1;
                return Field(name);
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                string word = Identifier();
                SkipSpaces();
                if (pos < text.Length && text[pos] == '(' && IsFunction(word))
                {
                    pos++;
                    return Function(word);
                }
                string key = LongestFieldAt(start);
                if (key != null)
                {
                    pos = start + key.Length;
                    return fields[key];
                }
                if (string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    return 1.0;
                }
                if (string.Equals(word, "FALSE", StringComparison.OrdinalIgnoreCase))
                {
                    return 0.0;
                }
                return Field(word);
            }
            throw Error("Unexpected '" + c + "'");
        }

        private object Function(string name)
        {
            List<object> args = new List<object>();
            SkipSpaces();
            if (!Accept(")"))
            {
                do
                {
                    args.Add(Conditional());
                }
                while (Accept(",") || Accept(";"));
                Expect(")");
            }

            switch (name.ToUpperInvariant())
            {
                case "IF":
                case "IIF":
                    Arguments(name, args, 3, 3);
                    return IsTrue(args[0]) ? args[1] : args[2];
                case "ROUND":
                    Arguments(name, args, 1, 2);
                    return Math.Round(Number(args[0]), args.Count > 1 ? (int)Number(args[1]) : 0, MidpointRounding.AwayFromZero);
                case "ABS":
                    Arguments(name, args, 1, 1);
                    return Math.Abs(Number(args[0]));
                case "FLOOR":
                    Arguments(name, args, 1, 1);
                    return Math.Floor(Number(args[0]));
                case "CEILING":
                case "CEIL":
                    Arguments(name, args, 1, 1);
                    return Math.Ceiling(Number(args[0]));
                case "SQRT":
                    Arguments(name, args, 1, 1);
                    return Math.Sqrt(Number(args[0]));
                case "MIN":
                case "MAX":
                    Arguments(name, args, 1, int.MaxValue);
                    double result = Number(args[0]);
                    foreach (object arg in args)
                    {
                        result = name.ToUpperInvariant() == "MIN" ? Math.Min(result, Number(arg)) : Math.Max(result, Number(arg));
                    }
                    return result;
                default:
                    throw Error("Unknown function " + name);
            }
        }

        private static bool IsFunction(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "IF":
                case "IIF":
                case "ROUND":
                case "ABS":
                case "FLOOR":
                case "CEILING":
                case "CEIL":
                case "SQRT":
                case "MIN":
                case "MAX":
                    return true;
                default:
                    return false;
            }
        }

        private void Arguments(string name, List<object> args, int min, int max)
        {
            if (args.Count < min || args.Count > max)
            {
                throw Error(name + " takes " + (min == max ? min.ToString() : min + " to " + (max == int.MaxValue ? "any" : max.ToString())) + " arguments");
            }
        }

        private object Field(string name)
        {
            object value;
            if (!fields.TryGetValue(name, out value))
            {
                throw Error("Unknown field '" + name + "'");
            }
            return value;
        }

        private string Identifier()
        {
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.'))
            {
                pos++;
            }
            if (pos == start)
            {
                throw Error("Field name expected");
            }
            return text.Substring(start, pos - start);
        }

        // The longest field name (it may hold spaces) that starts at index and ends before a character
        // that cannot continue a name.
        private string LongestFieldAt(int index)
        {
            string best = null;
            foreach (string key in fields.Keys)
            {
                if (key.Length > 0 && index + key.Length <= text.Length
                    && string.Compare(text, index, key, 0, key.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (index + key.Length == text.Length || !(char.IsLetterOrDigit(text[index + key.Length]) || text[index + key.Length] == '_'))
                    && (best == null || key.Length > best.Length))
                {
                    best = key;
                }
            }
            return best;
        }

        #endregion

        #region Values

        private static object Bool(bool value)
        {
            return value ? 1.0 : 0.0;
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value == null || value is DBNull)
            {
                return true;
            }
            if (value is double)
            {
                number = (double)value;
                return true;
            }
            if (value is bool)
            {
                number = (bool)value ? 1 : 0;
                return true;
            }
            if (value is DateTime)
            {
                number = ((DateTime)value).ToOADate();
                return true;
            }
            if (value is IConvertible && !(value is string))
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            string s = value.ToString().Trim();
            if (s.Length == 0)
            {
                return true;
            }
            return double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
        }

        private double Number(object value)
        {
            double number;
            if (!TryNumber(value, out number))
            {
                throw Error("'" + value + "' is not a number");
            }
            return number;
        }

        private static string AsText(object value)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (value is double)
            {
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static bool IsTrue(object value)
        {
            double number;
            if (TryNumber(value, out number))
            {
                return number != 0;
            }
            string s = AsText(value).Trim();
            return !string.Equals(s, "false", StringComparison.OrdinalIgnoreCase);
        }

        private static int Compare(object left, object right)
        {
            double a, b;
            if (TryNumber(left, out a) && TryNumber(right, out b))
            {
                return a.CompareTo(b);
            }
            return string.Compare(AsText(left).Trim(), AsText(right).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Scanner

        private void SkipSpaces()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private bool Peek(string token)
        {
            SkipSpaces();
            return pos + token.Length <= text.Length && string.CompareOrdinal(text, pos, token, 0, token.Length) == 0;
        }

        private bool Accept(string token)
        {
            if (Peek(token))
            {
                pos += token.Length;
                return true;
            }
            return false;
        }

        private bool AcceptWord(string word)
        {
            SkipSpaces();
            if (pos + word.Length <= text.Length
                && string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (pos + word.Length == text.Length || !(char.IsLetterOrDigit(text[pos + word.Length]) || text[pos + word.Length] == '_'))
                && LongestFieldAt(pos) == null)
            {
                pos += word.Length;
                return true;
            }
            return false;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
            {
                throw Error("'" + token + "' expected");
            }
        }

        private ArgumentException Error(string message)
        {
            return new ArgumentException(message + " at position " + (pos + 1) + " of formula '" + text + "'");
        }

        #endregion
    }
}
