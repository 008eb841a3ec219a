// Engine stand-in (not the real engine): Scene — level scripts. The real engine compiled C# snippets; the
// stand-in evaluates the plain expression form they take:
//   [statement;]... [return] expression[;]
// with literals (numbers, "strings", true, false, null), ! - + * / == != < > <= >= && || and parentheses, and
// calls of the public static methods of ScriptFunctions, e.g.  return IsGeneralProgressKeyAvailable("door_open");
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace TE
{
    // Script text kept by an entity; CompiledScript is null when the text is empty or does not parse.
    public class ScriptSourceCode
    {
        string text;
        ScriptInstance compiled;
        bool compiledTried;

        public string Text
        {
            get { return text; }
            set { text = value; compiled = null; compiledTried = false; }
        }

        public ScriptInstance CompiledScript
        {
            get
            {
                if (!compiledTried) { compiled = string.IsNullOrWhiteSpace(text) ? null : ScriptInstance.TryCreateScript(text); compiledTried = true; }
                return compiled;
            }
        }
    }

    public class ScriptInstance
    {
        readonly List<ScriptParser.Node> statements;
        readonly string source;

        ScriptInstance(string source, List<ScriptParser.Node> statements) { this.source = source; this.statements = statements; }

        // Empty text gives a script that does nothing (its result is null); a text that does not parse is logged
        // and gives null.
        public static ScriptInstance TryCreateScript(string source)
        {
            if (string.IsNullOrEmpty(source) || source.Trim().Length == 0) return new ScriptInstance(source, new List<ScriptParser.Node>());
            try { return new ScriptInstance(source, new ScriptParser(source).ParseProgram()); }
            catch (FormatException e)
            {
                Log.Write("Script does not parse (" + e.Message + "): " + source);
                return null;
            }
        }

        internal static bool TryEvaluate(string source, out object result)
        {
            result = null;
            try
            {
                var statements = new ScriptParser(source).ParseProgram();
                foreach (var s in statements) result = s.Eval();
                return true;
            }
            catch (Exception) { return false; }
        }

        public object Execute()
        {
            object result = null;
            try { foreach (var s in statements) result = s.Eval(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Log.Write("Script failed (" + inner.Message + "): " + source);
                return null;
            }
            return result;
        }

        // The result converted to bool, a number type or string; null type returns it as it is.
        public object Execute(Type resultType) { return ConvertResult(Execute(), resultType); }

        public T Execute<T>() { return (T)ConvertResult(Execute(), typeof(T)); }

        internal static object ConvertResult(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (type == typeof(string)) return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
            {
                if (value == null) return false;
                if (value is string) return ((string)value).Length > 0 && ((string)value).ToLowerInvariant() != "false";
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            }
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    // Members level scripts and the game share.
    public static class ScriptFunctions
    {
        public static GameControllerBase GameController;
        internal static ITerminal Terminal;

        public static void SetTerminal(ITerminal terminal) { Terminal = terminal; }
        // A terminal's content scripts write on it (the terminal is set only while they run).
        public static void TerminalClear() { if (Terminal != null) Terminal.Clear(); }
        public static void TerminalAddText(float x, float y, float scale, string text) { if (Terminal != null) Terminal.AddText(x, y, scale, text); }

        public static bool IsProgressKeyAvailable(string key) { return ProfileManager.CurrentProfile.IsProgressKeyAvailable(key); }
        public static bool IsGeneralProgressKeyAvailable(string key) { return ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(key); }
        public static bool IsTriggerProgressKeyAvailable(string key) { return ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(key); }
        public static bool IsConsoleInteractionProgressKeyAvailable(string key) { return ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(key); }
        public static bool IsLevelReached(string level) { return ProfileManager.CurrentProfile.IsLevelReached(level); }
        public static void AddGeneralProgressKey(string key) { ProfileManager.CurrentProfile.AddGeneralProgressKey(key); }
    }

    // A level value that is either plain text or a script expression giving the value.
    public struct DynamicValue
    {
        readonly string text;
        DynamicValue(string text) { this.text = text; }

        public bool HasContent { get { return !string.IsNullOrEmpty(text); } }

        // The expression's value when the text is one (a leading '?' marks a script, as the editor writes them),
        // otherwise the text itself.
        public T GetValue<T>()
        {
            object value;
            string source = HasContent && text[0] == '?' ? text.Substring(1) : text;
            if (!HasContent || !ScriptInstance.TryEvaluate(source, out value)) value = text;
            return (T)ScriptInstance.ConvertResult(value, typeof(T));
        }

        public static implicit operator DynamicValue(string text) { return new DynamicValue(text); }
        public static implicit operator string(DynamicValue value) { return value.HasContent ? value.GetValue<string>() : value.text; }
        public override string ToString() { return text; }
    }

    internal class ScriptParser
    {
        internal abstract class Node { internal abstract object Eval(); }

        sealed class Const : Node
        {
            readonly object v;
            internal Const(object v) { this.v = v; }
            internal override object Eval() { return v; }
        }

        sealed class Unary : Node
        {
            readonly string op; readonly Node a;
            internal Unary(string op, Node a) { this.op = op; this.a = a; }
            internal override object Eval()
            {
                object v = a.Eval();
                return op == "!" ? (object)!(bool)ScriptInstance.ConvertResult(v, typeof(bool)) : -Num(v);
            }
        }

        sealed class Binary : Node
        {
            readonly string op; readonly Node a, b;
            internal Binary(string op, Node a, Node b) { this.op = op; this.a = a; this.b = b; }
            internal override object Eval()
            {
                if (op == "&&") return Bool(a.Eval()) && Bool(b.Eval());
                if (op == "||") return Bool(a.Eval()) || Bool(b.Eval());
                object x = a.Eval(), y = b.Eval();
                switch (op)
                {
                    case "+":
                        if (x is string || y is string) return Convert.ToString(x, CultureInfo.InvariantCulture) + Convert.ToString(y, CultureInfo.InvariantCulture);
                        return Num(x) + Num(y);
                    case "-": return Num(x) - Num(y);
                    case "*": return Num(x) * Num(y);
                    case "/": return Num(x) / Num(y);
                    case "<": return Num(x) < Num(y);
                    case ">": return Num(x) > Num(y);
                    case "<=": return Num(x) <= Num(y);
                    case ">=": return Num(x) >= Num(y);
                    case "==": return Same(x, y);
                    default: return !Same(x, y);
                }
            }
        }

        sealed class Call : Node
        {
            readonly string name; readonly List<Node> args;
            internal Call(string name, List<Node> args) { this.name = name; this.args = args; }
            internal override object Eval()
            {
                foreach (MethodInfo m in typeof(ScriptFunctions).GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != name || ps.Length != args.Count) continue;
                    var values = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++) values[i] = ScriptInstance.ConvertResult(args[i].Eval(), ps[i].ParameterType);
                    return m.Invoke(null, values);
                }
                throw new MissingMethodException("ScriptFunctions has no " + name + " with " + args.Count + " arguments");
            }
        }

        static double Num(object v) { return Convert.ToDouble(v ?? 0, CultureInfo.InvariantCulture); }
        static bool Bool(object v) { return (bool)ScriptInstance.ConvertResult(v, typeof(bool)); }
        static bool Same(object x, object y)
        {
            if (x == null || y == null) return x == y;
            if (IsNumber(x) && IsNumber(y)) return Num(x) == Num(y);
            return x.Equals(y);
        }
        static bool IsNumber(object v) { return v is double || v is float || v is int || v is long; }

        readonly List<string> tokens = new List<string>();
        int pos;

        internal ScriptParser(string source) { Tokenize(source); }

        void Tokenize(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '"')
                {
                    var sb = new StringBuilder("\"");
                    i++;
                    while (i < s.Length && s[i] != '"')
                    {
                        if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] == 'n' ? '\n' : s[i]); }
                        else sb.Append(s[i]);
                        i++;
                    }
                    if (i >= s.Length) throw new FormatException("unclosed string");
                    i++;
                    tokens.Add(sb.ToString());
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'f' || s[i] == 'F')) i++;
                    tokens.Add(s.Substring(start, i - start).TrimEnd('f', 'F'));
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.')) i++;
                    tokens.Add(s.Substring(start, i - start));
                    continue;
                }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == "<=" || two == ">=") { tokens.Add(two); i += 2; continue; }
                if ("()!<>+-*/,;".IndexOf(c) >= 0) { tokens.Add(c.ToString()); i++; continue; }
                throw new FormatException("unexpected '" + c + "'");
            }
        }

        string Peek { get { return pos < tokens.Count ? tokens[pos] : null; } }
        bool Accept(string t) { if (Peek == t) { pos++; return true; } return false; }
        void Expect(string t) { if (!Accept(t)) throw new FormatException("expected '" + t + "'"); }

        internal List<Node> ParseProgram()
        {
            var list = new List<Node>();
            while (Peek != null)
            {
                if (Accept(";")) continue;
                Accept("return");
                list.Add(Or());
                if (Peek != null) Expect(";");
            }
            if (list.Count == 0) throw new FormatException("empty script");
            return list;
        }

        Node Or() { Node n = And(); while (Accept("||")) n = new Binary("||", n, And()); return n; }
        Node And() { Node n = Compare(); while (Accept("&&")) n = new Binary("&&", n, Compare()); return n; }

        Node Compare()
        {
            Node n = Add();
            string op = Peek;
            if (op == "==" || op == "!=" || op == "<" || op == ">" || op == "<=" || op == ">=") { pos++; n = new Binary(op, n, Add()); }
            return n;
        }

        Node Add()
        {
            Node n = Mul();
            while (Peek == "+" || Peek == "-") { string op = tokens[pos++]; n = new Binary(op, n, Mul()); }
            return n;
        }

        Node Mul()
        {
            Node n = UnaryNode();
            while (Peek == "*" || Peek == "/") { string op = tokens[pos++]; n = new Binary(op, n, UnaryNode()); }
            return n;
        }

        Node UnaryNode()
        {
            if (Accept("!")) return new Unary("!", UnaryNode());
            if (Accept("-")) return new Unary("-", UnaryNode());
            return Primary();
        }

        Node Primary()
        {
            string t = Peek;
            if (t == null) throw new FormatException("unexpected end");
            pos++;
            if (t == "(") { Node n = Or(); Expect(")"); return n; }
            if (t[0] == '"') return new Const(t.Substring(1));
            if (char.IsDigit(t[0]) || t[0] == '.') return new Const(double.Parse(t, CultureInfo.InvariantCulture));
            if (t == "true") return new Const(true);
            if (t == "false") return new Const(false);
            if (t == "null") return new Const(null);
            if (char.IsLetter(t[0]) || t[0] == '_')
            {
                Expect("(");
                var args = new List<Node>();
                if (!Accept(")"))
                {
                    do args.Add(Or()); while (Accept(","));
                    Expect(")");
                }
                int dot = t.LastIndexOf('.');
                return new Call(dot >= 0 ? t.Substring(dot + 1) : t, args);
            }
            throw new FormatException("unexpected '" + t + "'");
        }
    }
}
