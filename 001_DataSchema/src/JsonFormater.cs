/*
 * Format walks the JSON once and calls Tabs for the indentation after every line break it inserts.
 * The only state kept between characters is the depth and the string and escape flags.
 */
using System.Linq;
using System.Text;

namespace DataSchema
{
    /// <summary>
    /// Reflows compact JSON by breaking lines around braces, brackets and commas; string values,
    /// escaped quotes included, are copied as they are.
    /// </summary>
    public class JsonFormater
    {
        private static string Tab = "\t";
       
        /// <summary>
        /// Returns indent tab characters; zero or a negative count gives an empty string.
        /// </summary>
        public string Tabs(int indent)
        {
            string tabstr = "";
            while (indent-- > 0)
            {
                tabstr += Tab;
            }
            return tabstr;
        }
        
        public string Format(string json)
        {
            char[] jsons = json.ToCharArray();
            StringBuilder sb = new StringBuilder();

            int i = 0, indent = 0;
            bool quoted = false, escaped = false;
            while (i < jsons.Length)
            {
                // A quote toggles string mode unless the character before it was an escaping
                // backslash. A backslash inside a string escapes only the next character, so in
                // \\" the second backslash is not escaping and the quote ends the string.
                if (jsons[i] == '"' && !escaped) quoted = !quoted;
                escaped = quoted && jsons[i] == '\\' && !escaped;
                // Inside a string every character falls to the default branch. Only brackets move
                // the indent; braces and commas break lines at the current depth, with the comma
                // starting the new line. Example: {"a":[1,2]} becomes the lines {, "a":[, tab 1,
                // tab ,2, ], } in that order.
                switch (quoted ? '"' : jsons[i])
                {
                    case '{':
                        sb.Append(jsons[i]);
                        sb.AppendLine();
                        sb.Append(Tabs(indent));
                        break;
                    case '}':
                        sb.AppendLine();
                        sb.Append(Tabs(indent));
                        sb.Append(jsons[i]);

                        break;
                    case '[':
                        indent++;
                        sb.Append(jsons[i]);
                        sb.AppendLine();
                        sb.Append(Tabs(indent));
                        break;
                    case ']':
                        indent--;

                        sb.AppendLine();
                        sb.Append(Tabs(indent));
                        sb.Append(jsons[i]);


                        break;
                    case ',':
                        sb.AppendLine();
                        sb.Append(Tabs(indent));
                        sb.Append(jsons[i]);
                        break;

                    default:
                        sb.Append(jsons[i]);
                        break;
                }

                i += 1;
            }
            return sb.ToString();
        }
    }
}
