// Stand-in for Unity's Android bridge (host Android app, not rebuilt): each Java call is printed as `native: Class.method("a", "b")` and kept in Host.NativeCalls.
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string m_ClassName;

        /// <summary>
        /// The constructor arguments are ignored and no Java object is created, whereas Unity's
        /// constructor makes a Java instance with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Record(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Record(methodName, args);
        }

        void Record(string methodName, object[] args)
        {
            StringBuilder sb = new StringBuilder(m_ClassName).Append('.').Append(methodName).Append('(');
            for (int i = 0; args != null && i < args.Length; i++)
            {
                sb.Append(i > 0 ? ", " : "").Append(Literal(args[i]));
            }
            string line = sb.Append(')').ToString();
            Host.NativeCalls.Add(line);
            Host.Out.WriteLine("native: " + line);
        }

        // The argument as a C# literal.
        static string Literal(object v)
        {
            if (v == null)
            {
                return "null";
            }
            string s = v as string;
            if (s == null)
            {
                return v is bool ? ((bool)v ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\0': sb.Append("\\0"); break;
                    default:
                        if (char.IsControl(c))
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
