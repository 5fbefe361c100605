using System.Text;

namespace WpfApplication1
{
    public class JsonFormater
    {
        
        /// <summary>
        /// One level of indentation in formatted output.
        /// </summary>
        private static string Tab = "\t";

        /// <summary>
        /// Returns indent tab characters, e.g. 2 gives "\t\t". Zero or a negative count gives "".
        /// </summary>
        public string Tabs(int indent)
        {
            string buff = "";
            while (indent-- > 0) {
                buff += Tab;
            }

            return buff;
        }

        /// <summary>
        /// Puts line breaks into compact JSON. Only '[' and ']' change the indent; '{' and '}'
        /// break the line at the current level. A comma starts the next line, so {"a":[1,2]} puts
        /// ",2" on its own line one tab in. String values, escaped quotes included, stay as they are.
        /// </summary>
        public string Format(string json)
        {
            char[] chars = json.ToCharArray();
            StringBuilder buf = new StringBuilder();
            int indent = 0;
            bool quoted = false, escaped = false;

            for (int i = 0; i < chars.Length; ++i)
            {
                if (chars[i] == '"' && !escaped) quoted = !quoted;
                escaped = quoted && chars[i] == '\\' && !escaped;
                switch(quoted ? '"' : chars[i])
                            {
                    case '{':
                        buf.Append(chars[i]);
                        buf.AppendLine();
                        buf.Append(Tabs(indent));
                        break;
                    case '}':
                        buf.AppendLine();
                        buf.Append(Tabs(indent));
                        buf.Append(chars[i]);
                        break;
                    case '[':
                        indent++;
                        buf.Append(chars[i]);
                        buf.AppendLine();
                        buf.Append(Tabs(indent));
                        break;
                    case ']':
                        indent--;
                        buf.AppendLine();
                        buf.Append(Tabs(indent));
                        buf.Append(chars[i]);
                        break;
                    case ',':
                        buf.AppendLine();
                        buf.Append(Tabs(indent));
                        buf.Append(chars[i]);
                        break;
                    default:
                        buf.Append(chars[i]);
                        break;
                }
            }

            return buf.ToString();
        }
    }
}
