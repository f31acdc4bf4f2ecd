// Stands in for ScriptDotNet (the script engine that runs the calculation scripts of ecCalc), which
// no registry serves: Script.Compile parses a script of C#-like statements (assignments, if/else,
// while, for, foreach, blocks, return/break/continue, the usual operators, calls of the .NET types
// the caller adds with AddType), Execute runs it, and var_tab holds its variables. Number literals
// are doubles. A syntax error is reported by Compile with its line and column, before anything runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ScriptDotNet
{
    /// <summary>A syntax or run-time error of a script; the message names the line.</summary>
    public class ScriptException : Exception
    {
        public ScriptException(string message) : base(message)
        {
        }
    }

    public class Script
    {
        private readonly List<Stmt> body;
        internal readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        internal object ReturnValue;

        /// <summary>The script's variables by name, with the values the last run left.</summary>
        public Dictionary<string, object> var_tab { get; private set; }

        private Script(List<Stmt> body)
        {
            this.body = body;
            var_tab = new Dictionary<string, object>();
        }

        /// <summary>Parses the script; on a syntax error returns null and err names the line and column.</summary>
        public static Script Compile(string code, out string err)
        {
            err = string.Empty;
            try
            {
                return new Script(new Parser(code ?? "").ParseAll());
            }
            catch (ScriptException e)
            {
                err = e.Message;
                return null;
            }
        }

        /// <summary>Lets the script call the static members of the type under the name.</summary>
        public void AddType(string name, Type type)
        {
            Types[name] = type;
        }

        /// <summary>Runs the script; returns the value of its return statement (null without one).</summary>
        public object Execute()
        {
            ReturnValue = null;
            foreach (Stmt s in body)
                if (s.Exec(this) == Flow.Return)
                    break;
            return ReturnValue;
        }
    }

    internal enum Flow { Normal, Break, Continue, Return }

    #region Tokens and parser

    internal enum Tk { Num, Str, Id, Op, End }

    internal class Token
    {
        public Tk Kind;
        public string Text;
        public object Value;
        public int Line, Col;
    }

    internal class Parser
    {
        private static readonly string[] Ops = { "++", "--", "+=", "-=", "*=", "/=", "%=", "==", "!=", "<=", ">=", "&&", "||",
            "+", "-", "*", "/", "%", "<", ">", "=", "!", "?", ":", ";", ",", ".", "(", ")", "{", "}", "[", "]" };
        private readonly List<Token> tokens = new List<Token>();
        private int pos;

        public Parser(string code)
        {
            int i = 0, line = 1, col = 1;
            Action<int> skip = n => { for (int k = 0; k < n; k++, i++) { if (code[i] == '\n') { line++; col = 1; } else col++; } };
            while (true)
            {
                while (i < code.Length && char.IsWhiteSpace(code[i])) skip(1);
                if (i + 1 < code.Length && code[i] == '/' && code[i + 1] == '/')
                {
                    while (i < code.Length && code[i] != '\n') skip(1);
                    continue;
                }
                if (i + 1 < code.Length && code[i] == '/' && code[i + 1] == '*')
                {
                    int end = code.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0) throw Error(line, col, "the comment is not closed");
                    skip(end + 2 - i);
                    continue;
                }
                var t = new Token { Line = line, Col = col };
                tokens.Add(t);
                if (i >= code.Length) { t.Kind = Tk.End; t.Text = "end of script"; break; }
                char c = code[i];
                int start = i;
                if (char.IsDigit(c) || (c == '.' && i + 1 < code.Length && char.IsDigit(code[i + 1])))
                {
                    while (i < code.Length && (char.IsDigit(code[i]) || code[i] == '.')) skip(1);
                    if (i < code.Length && (code[i] == 'e' || code[i] == 'E'))
                    {
                        skip(1);
                        if (i < code.Length && (code[i] == '+' || code[i] == '-')) skip(1);
                        while (i < code.Length && char.IsDigit(code[i])) skip(1);
                    }
                    t.Kind = Tk.Num;
                    t.Text = code.Substring(start, i - start);
                    double d;
                    if (!double.TryParse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        throw Error(t.Line, t.Col, "wrong number " + t.Text);
                    t.Value = d;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < code.Length && (char.IsLetterOrDigit(code[i]) || code[i] == '_')) skip(1);
                    t.Kind = Tk.Id;
                    t.Text = code.Substring(start, i - start);
                }
                else if (c == '"' || c == '\'')
                {
                    var sb = new StringBuilder();
                    skip(1);
                    while (true)
                    {
                        if (i >= code.Length || code[i] == '\n') throw Error(t.Line, t.Col, "the string is not closed");
                        if (code[i] == c) { skip(1); break; }
                        if (code[i] == '\\' && i + 1 < code.Length)
                        {
                            char e = code[i + 1];
                            sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == '0' ? '\0' : e);
                            skip(2);
                        }
                        else { sb.Append(code[i]); skip(1); }
                    }
                    t.Kind = Tk.Str;
                    t.Value = sb.ToString();
                    t.Text = code.Substring(start, i - start);
                }
                else
                {
                    string op = Ops.FirstOrDefault(o => string.CompareOrdinal(code, i, o, 0, o.Length) == 0);
                    if (op == null) throw Error(line, col, "unexpected character '" + c + "'");
                    t.Kind = Tk.Op;
                    t.Text = op;
                    skip(op.Length);
                }
            }
        }

        private static ScriptException Error(int line, int col, string message)
        {
            return new ScriptException(string.Format("Syntax error at line {0}, column {1}: {2}", line, col, message));
        }

        private Token Cur { get { return tokens[pos]; } }

        private bool Is(string op)
        {
            return (Cur.Kind == Tk.Op || Cur.Kind == Tk.Id) && Cur.Text == op;
        }

        private bool Accept(string op)
        {
            if (!Is(op)) return false;
            pos++;
            return true;
        }

        private Token Expect(string op)
        {
            if (!Is(op)) throw Error(Cur.Line, Cur.Col, "'" + op + "' expected, found " + Describe(Cur));
            return tokens[pos++];
        }

        private static string Describe(Token t)
        {
            return t.Kind == Tk.End ? t.Text : "'" + t.Text + "'";
        }

        public List<Stmt> ParseAll()
        {
            var list = new List<Stmt>();
            while (Cur.Kind != Tk.End)
                list.Add(Statement());
            return list;
        }

        private Stmt Statement()
        {
            Token t = Cur;
            if (Accept(";")) return new Block(t.Line, new List<Stmt>());
            if (Accept("{"))
            {
                var list = new List<Stmt>();
                while (!Accept("}"))
                {
                    if (Cur.Kind == Tk.End) throw Error(Cur.Line, Cur.Col, "'}' expected, found " + Describe(Cur));
                    list.Add(Statement());
                }
                return new Block(t.Line, list);
            }
            if (Accept("if"))
            {
                Expect("(");
                Expr c = Expression();
                Expect(")");
                Stmt then = Statement();
                return new If(t.Line, c, then, Accept("else") ? Statement() : null);
            }
            if (Accept("while"))
            {
                Expect("(");
                Expr c = Expression();
                Expect(")");
                return new Loop(t.Line, null, c, null, Statement());
            }
            if (Accept("for"))
            {
                Expect("(");
                Expr init = Is(";") ? null : Expression();
                Expect(";");
                Expr c = Is(";") ? null : Expression();
                Expect(";");
                Expr step = Is(")") ? null : Expression();
                Expect(")");
                return new Loop(t.Line, init, c, step, Statement());
            }
            if (Accept("foreach"))
            {
                Expect("(");
                Accept("var");
                if (Cur.Kind != Tk.Id) throw Error(Cur.Line, Cur.Col, "a variable expected, found " + Describe(Cur));
                string name = tokens[pos++].Text;
                Expect("in");
                Expr list = Expression();
                Expect(")");
                return new Foreach(t.Line, name, list, Statement());
            }
            if (Accept("return"))
            {
                Expr e = Is(";") ? null : Expression();
                Expect(";");
                return new Return(t.Line, e);
            }
            if (Accept("break")) { Expect(";"); return new Jump(t.Line, Flow.Break); }
            if (Accept("continue")) { Expect(";"); return new Jump(t.Line, Flow.Continue); }
            Expr x = Expression();
            Expect(";");
            return new ExprStmt(t.Line, x);
        }

        private Expr Expression()
        {
            Expr left = Conditional();
            Token t = Cur;
            if (t.Kind == Tk.Op && (t.Text == "=" || t.Text == "+=" || t.Text == "-=" || t.Text == "*=" || t.Text == "/=" || t.Text == "%="))
            {
                if (!(left is IAssignable)) throw Error(t.Line, t.Col, "the left side of '" + t.Text + "' is not a variable");
                pos++;
                return new Assign(t.Line, (IAssignable)left, t.Text == "=" ? null : t.Text.Substring(0, 1), Expression());
            }
            return left;
        }

        private Expr Conditional()
        {
            Expr c = Binary(0);
            Token t = Cur;
            if (!Accept("?")) return c;
            Expr a = Expression();
            Expect(":");
            return new Cond(t.Line, c, a, Expression());
        }

        private static readonly string[][] Levels = { new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" },
            new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" } };

        private Expr Binary(int level)
        {
            if (level == Levels.Length) return Unary();
            Expr left = Binary(level + 1);
            while (Cur.Kind == Tk.Op && Levels[level].Contains(Cur.Text))
            {
                Token t = tokens[pos++];
                left = new Bin(t.Line, t.Text, left, Binary(level + 1));
            }
            return left;
        }

        private Expr Unary()
        {
            Token t = Cur;
            if (Accept("-") || Accept("!") || Accept("+")) return new Un(t.Line, t.Text, Unary());
            if (Accept("++") || Accept("--"))
            {
                Expr e = Unary();
                if (!(e is IAssignable)) throw Error(t.Line, t.Col, "'" + t.Text + "' needs a variable");
                return new IncDec(t.Line, (IAssignable)e, t.Text == "++" ? 1 : -1, true);
            }
            return Postfix(Primary());
        }

        private Expr Postfix(Expr e)
        {
            while (true)
            {
                Token t = Cur;
                if (Accept("."))
                {
                    if (Cur.Kind != Tk.Id) throw Error(Cur.Line, Cur.Col, "a name expected after '.', found " + Describe(Cur));
                    e = new Member(t.Line, e, tokens[pos++].Text);
                }
                else if (Accept("("))
                {
                    var args = new List<Expr>();
                    if (!Accept(")"))
                    {
                        do args.Add(Expression()); while (Accept(","));
                        Expect(")");
                    }
                    if (!(e is Member) && !(e is Var)) throw Error(t.Line, t.Col, "only a method can be called");
                    e = new Call(t.Line, e, args);
                }
                else if (Accept("["))
                {
                    Expr index = Expression();
                    Expect("]");
                    e = new Index(t.Line, e, index);
                }
                else if (Accept("++") || Accept("--"))
                {
                    if (!(e is IAssignable)) throw Error(t.Line, t.Col, "'" + t.Text + "' needs a variable");
                    e = new IncDec(t.Line, (IAssignable)e, t.Text == "++" ? 1 : -1, false);
                }
                else return e;
            }
        }

        private Expr Primary()
        {
            Token t = Cur;
            switch (t.Kind)
            {
                case Tk.Num:
                case Tk.Str:
                    pos++;
                    return new Const(t.Line, t.Value);
                case Tk.Id:
                    pos++;
                    if (t.Text == "true") return new Const(t.Line, true);
                    if (t.Text == "false") return new Const(t.Line, false);
                    if (t.Text == "null") return new Const(t.Line, null);
                    return new Var(t.Line, t.Text);
            }
            if (Accept("("))
            {
                Expr e = Expression();
                Expect(")");
                return e;
            }
            if (Accept("["))
            {
                var items = new List<Expr>();
                if (!Accept("]"))
                {
                    do items.Add(Expression()); while (Accept(","));
                    Expect("]");
                }
                return new ArrayLit(t.Line, items);
            }
            throw Error(t.Line, t.Col, "unexpected " + Describe(t));
        }
    }

    #endregion

    #region Statements

    internal abstract class Stmt
    {
        public readonly int Line;
        protected Stmt(int line) { Line = line; }
        public abstract Flow Exec(Script s);
    }

    internal class ExprStmt : Stmt
    {
        private readonly Expr e;
        public ExprStmt(int line, Expr e) : base(line) { this.e = e; }
        public override Flow Exec(Script s) { e.Eval(s); return Flow.Normal; }
    }

    internal class Block : Stmt
    {
        private readonly List<Stmt> list;
        public Block(int line, List<Stmt> list) : base(line) { this.list = list; }
        public override Flow Exec(Script s)
        {
            foreach (Stmt st in list)
            {
                Flow f = st.Exec(s);
                if (f != Flow.Normal) return f;
            }
            return Flow.Normal;
        }
    }

    internal class If : Stmt
    {
        private readonly Expr c;
        private readonly Stmt then, other;
        public If(int line, Expr c, Stmt then, Stmt other) : base(line) { this.c = c; this.then = then; this.other = other; }
        public override Flow Exec(Script s)
        {
            if (Ops.Truth(c.Eval(s), Line)) return then.Exec(s);
            return other == null ? Flow.Normal : other.Exec(s);
        }
    }

    internal class Loop : Stmt
    {
        private readonly Expr init, c, step;
        private readonly Stmt body;
        public Loop(int line, Expr init, Expr c, Expr step, Stmt body) : base(line) { this.init = init; this.c = c; this.step = step; this.body = body; }
        public override Flow Exec(Script s)
        {
            if (init != null) init.Eval(s);
            while (c == null || Ops.Truth(c.Eval(s), Line))
            {
                Flow f = body.Exec(s);
                if (f == Flow.Break) break;
                if (f == Flow.Return) return f;
                if (step != null) step.Eval(s);
            }
            return Flow.Normal;
        }
    }

    internal class Foreach : Stmt
    {
        private readonly string name;
        private readonly Expr list;
        private readonly Stmt body;
        public Foreach(int line, string name, Expr list, Stmt body) : base(line) { this.name = name; this.list = list; this.body = body; }
        public override Flow Exec(Script s)
        {
            var items = list.Eval(s) as IEnumerable;
            if (items == null) throw new ScriptException(string.Format("Line {0}: foreach needs a list", Line));
            foreach (object item in items)
            {
                s.var_tab[name] = Ops.Norm(item);
                Flow f = body.Exec(s);
                if (f == Flow.Break) break;
                if (f == Flow.Return) return f;
            }
            return Flow.Normal;
        }
    }

    internal class Return : Stmt
    {
        private readonly Expr e;
        public Return(int line, Expr e) : base(line) { this.e = e; }
        public override Flow Exec(Script s) { s.ReturnValue = e == null ? null : e.Eval(s); return Flow.Return; }
    }

    internal class Jump : Stmt
    {
        private readonly Flow flow;
        public Jump(int line, Flow flow) : base(line) { this.flow = flow; }
        public override Flow Exec(Script s) { return flow; }
    }

    #endregion

    #region Expressions

    internal interface IAssignable
    {
        void Set(Script s, object value);
    }

    /// <summary>A type added to the script, as the value of its name.</summary>
    internal class TypeRef
    {
        public readonly Type Type;
        public TypeRef(Type type) { Type = type; }
    }

    internal abstract class Expr
    {
        public readonly int Line;
        protected Expr(int line) { Line = line; }
        public abstract object Eval(Script s);
        protected ScriptException Error(string message) { return new ScriptException(string.Format("Line {0}: {1}", Line, message)); }
    }

    internal class Const : Expr
    {
        private readonly object value;
        public Const(int line, object value) : base(line) { this.value = value; }
        public override object Eval(Script s) { return value; }
    }

    internal class Var : Expr, IAssignable
    {
        public readonly string Name;
        public Var(int line, string name) : base(line) { Name = name; }
        public override object Eval(Script s)
        {
            object v;
            if (s.var_tab.TryGetValue(Name, out v)) return v;
            Type t;
            if (s.Types.TryGetValue(Name, out t)) return new TypeRef(t);
            throw Error("'" + Name + "' is not defined");
        }
        public void Set(Script s, object value) { s.var_tab[Name] = value; }
    }

    internal class Member : Expr, IAssignable
    {
        public readonly Expr Target;
        public readonly string Name;
        public Member(int line, Expr target, string name) : base(line) { Target = target; Name = name; }

        public override object Eval(Script s)
        {
            object target = Target.Eval(s);
            Type type;
            object obj = Ops.Split(target, out type);
            if (type == null) throw Error("'" + Name + "' of null");
            BindingFlags flags = BindingFlags.Public | (obj == null ? BindingFlags.Static : BindingFlags.Instance);
            PropertyInfo p = type.GetProperty(Name, flags);
            if (p != null) return Ops.Norm(p.GetValue(obj, null));
            FieldInfo f = type.GetField(Name, flags);
            if (f != null) return Ops.Norm(f.GetValue(obj));
            throw Error(type.Name + " has no member '" + Name + "'");
        }

        public void Set(Script s, object value)
        {
            Type type;
            object obj = Ops.Split(Target.Eval(s), out type);
            if (type == null) throw Error("'" + Name + "' of null");
            BindingFlags flags = BindingFlags.Public | (obj == null ? BindingFlags.Static : BindingFlags.Instance);
            PropertyInfo p = type.GetProperty(Name, flags);
            FieldInfo f = type.GetField(Name, flags);
            if (p != null && p.CanWrite) p.SetValue(obj, Ops.To(value, p.PropertyType, Line), null);
            else if (f != null) f.SetValue(obj, Ops.To(value, f.FieldType, Line));
            else throw Error(type.Name + " has no member '" + Name + "' to set");
        }
    }

    internal class Call : Expr
    {
        private readonly Expr target;
        private readonly List<Expr> args;
        public Call(int line, Expr target, List<Expr> args) : base(line) { this.target = target; this.args = args; }

        public override object Eval(Script s)
        {
            var m = target as Member;
            if (m == null) throw Error("'" + ((Var)target).Name + "' is not a method of an added type");
            Type type;
            object obj = Ops.Split(m.Target.Eval(s), out type);
            if (type == null) throw Error("'" + m.Name + "' of null");
            object[] values = args.Select(a => a.Eval(s)).ToArray();
            BindingFlags flags = BindingFlags.Public | (obj == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo best = null;
            object[] bestArgs = null;
            int bestScore = -1;
            foreach (MethodInfo mi in type.GetMethods(flags).Where(x => x.Name == m.Name))
            {
                ParameterInfo[] ps = mi.GetParameters();
                if (values.Length > ps.Length || ps.Skip(values.Length).Any(p => !p.IsOptional)) continue;
                var converted = new object[ps.Length];
                int score = values.Length == ps.Length ? 1 : 0;
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    if (i >= values.Length) { converted[i] = ps[i].DefaultValue; continue; }
                    int sc;
                    ok = Ops.TryTo(values[i], ps[i].ParameterType, out converted[i], out sc);
                    score += sc;
                }
                if (ok && score > bestScore) { best = mi; bestArgs = converted; bestScore = score; }
            }
            if (best == null) throw Error(type.Name + " has no method '" + m.Name + "' for " + values.Length + " argument(s)");
            try
            {
                return Ops.Norm(best.Invoke(obj, bestArgs));
            }
            catch (TargetInvocationException e)
            {
                throw Error(type.Name + "." + m.Name + ": " + e.InnerException.Message);
            }
        }
    }

    internal class Index : Expr, IAssignable
    {
        private readonly Expr target, index;
        public Index(int line, Expr target, Expr index) : base(line) { this.target = target; this.index = index; }

        public override object Eval(Script s)
        {
            object t = target.Eval(s), i = index.Eval(s);
            if (t is string) return ((string)t)[Ops.Int(i, Line)].ToString();
            if (t is IList) return Ops.Norm(((IList)t)[Ops.Int(i, Line)]);
            if (t is IDictionary) return Ops.Norm(((IDictionary)t)[i]);
            throw Error("the value cannot be indexed");
        }

        public void Set(Script s, object value)
        {
            object t = target.Eval(s), i = index.Eval(s);
            if (t is IList) ((IList)t)[Ops.Int(i, Line)] = value;
            else if (t is IDictionary) ((IDictionary)t)[i] = value;
            else throw Error("the value cannot be indexed");
        }
    }

    internal class ArrayLit : Expr
    {
        private readonly List<Expr> items;
        public ArrayLit(int line, List<Expr> items) : base(line) { this.items = items; }
        public override object Eval(Script s) { return items.Select(i => i.Eval(s)).ToArray(); }
    }

    internal class Un : Expr
    {
        private readonly string op;
        private readonly Expr e;
        public Un(int line, string op, Expr e) : base(line) { this.op = op; this.e = e; }
        public override object Eval(Script s)
        {
            object v = e.Eval(s);
            if (op == "!") return !Ops.Truth(v, Line);
            if (v == null) return null;
            if (!Ops.IsNum(v)) throw Error("'" + op + "' needs a number");
            return op == "-" ? -Convert.ToDouble(v) : Convert.ToDouble(v);
        }
    }

    internal class Bin : Expr
    {
        private readonly string op;
        private readonly Expr l, r;
        public Bin(int line, string op, Expr l, Expr r) : base(line) { this.op = op; this.l = l; this.r = r; }
        public override object Eval(Script s)
        {
            object a = l.Eval(s);
            if (op == "&&") return Ops.Truth(a, Line) && Ops.Truth(r.Eval(s), Line);
            if (op == "||") return Ops.Truth(a, Line) || Ops.Truth(r.Eval(s), Line);
            return Ops.Binary(op, a, r.Eval(s), Line);
        }
    }

    internal class Cond : Expr
    {
        private readonly Expr c, a, b;
        public Cond(int line, Expr c, Expr a, Expr b) : base(line) { this.c = c; this.a = a; this.b = b; }
        public override object Eval(Script s) { return Ops.Truth(c.Eval(s), Line) ? a.Eval(s) : b.Eval(s); }
    }

    internal class Assign : Expr
    {
        private readonly IAssignable target;
        private readonly string op;
        private readonly Expr value;
        public Assign(int line, IAssignable target, string op, Expr value) : base(line) { this.target = target; this.op = op; this.value = value; }
        public override object Eval(Script s)
        {
            object v = value.Eval(s);
            if (op != null) v = Ops.Binary(op, ((Expr)target).Eval(s), v, Line);
            target.Set(s, v);
            return v;
        }
    }

    internal class IncDec : Expr
    {
        private readonly IAssignable target;
        private readonly int by;
        private readonly bool prefix;
        public IncDec(int line, IAssignable target, int by, bool prefix) : base(line) { this.target = target; this.by = by; this.prefix = prefix; }
        public override object Eval(Script s)
        {
            object old = ((Expr)target).Eval(s);
            object now = Ops.Binary("+", old, (double)by, Line);
            target.Set(s, now);
            return prefix ? now : old;
        }
    }

    #endregion

    /// <summary>The values' rules: numbers are doubles, null spreads through arithmetic and compares false.</summary>
    internal static class Ops
    {
        public static bool IsNum(object v)
        {
            return v is double || v is int || v is long || v is float || v is decimal || v is short || v is byte || v is uint || v is ulong || v is ushort || v is sbyte;
        }

        /// <summary>A number from a call becomes a double, as the script's own numbers.</summary>
        public static object Norm(object v)
        {
            return IsNum(v) ? Convert.ToDouble(v) : v;
        }

        public static object Split(object target, out Type type)
        {
            var tr = target as TypeRef;
            if (tr != null) { type = tr.Type; return null; }
            type = target == null ? null : target.GetType();
            return target;
        }

        public static bool Truth(object v, int line)
        {
            if (v is bool) return (bool)v;
            if (v == null) return false;
            if (IsNum(v)) return Convert.ToDouble(v) != 0;
            throw new ScriptException(string.Format("Line {0}: a condition must be true or false", line));
        }

        public static int Int(object v, int line)
        {
            if (!IsNum(v)) throw new ScriptException(string.Format("Line {0}: an index must be a number", line));
            return Convert.ToInt32(v);
        }

        public static bool TryTo(object v, Type t, out object result, out int score)
        {
            result = null;
            score = 0;
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null) return !t.IsValueType || u != t;
            if (t.IsInstanceOfType(v) || u.IsInstanceOfType(v)) { result = v; score = 2; return true; }
            if (v is IConvertible && (u.IsPrimitive || u == typeof(decimal) || u == typeof(string) || u == typeof(DateTime)))
            {
                try { result = Convert.ChangeType(v, u, CultureInfo.InvariantCulture); score = 1; return true; }
                catch (Exception) { return false; }
            }
            return false;
        }

        public static object To(object v, Type t, int line)
        {
            object r;
            int sc;
            if (!TryTo(v, t, out r, out sc)) throw new ScriptException(string.Format("Line {0}: the value does not fit {1}", line, t.Name));
            return r;
        }

        public static object Binary(string op, object a, object b, int line)
        {
            if (op == "==" || op == "!=")
            {
                bool eq = a == null || b == null ? a == b : IsNum(a) && IsNum(b) ? Convert.ToDouble(a) == Convert.ToDouble(b) : a.Equals(b);
                return op == "==" ? eq : !eq;
            }
            if (op == "+" && (a is string || b is string)) return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
            bool cmp = op == "<" || op == ">" || op == "<=" || op == ">=";
            if (a == null || b == null) return cmp ? (object)false : null;
            if (IsNum(a) && IsNum(b))
            {
                double x = Convert.ToDouble(a), y = Convert.ToDouble(b);
                switch (op)
                {
                    case "+": return x + y;
                    case "-": return x - y;
                    case "*": return x * y;
                    case "/": return x / y;
                    case "%": return x % y;
                }
                return Compare(op, x.CompareTo(y));
            }
            if (a is DateTime && b is TimeSpan && (op == "+" || op == "-")) return op == "+" ? (DateTime)a + (TimeSpan)b : (DateTime)a - (TimeSpan)b;
            if (a is DateTime && b is DateTime && op == "-") return (DateTime)a - (DateTime)b;
            if (a is TimeSpan && b is TimeSpan && (op == "+" || op == "-")) return op == "+" ? (TimeSpan)a + (TimeSpan)b : (TimeSpan)a - (TimeSpan)b;
            if (cmp && a is IComparable && a.GetType() == b.GetType()) return Compare(op, ((IComparable)a).CompareTo(b));
            throw new ScriptException(string.Format("Line {0}: '{1}' cannot take {2} and {3}", line, op, a.GetType().Name, b.GetType().Name));
        }

        private static bool Compare(string op, int c)
        {
            switch (op)
            {
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                default: return c >= 0;
            }
        }
    }
}
