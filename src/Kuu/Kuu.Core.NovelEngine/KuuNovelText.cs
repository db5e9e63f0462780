// KuuNovelText: a message line split into its plain text (NoTagText) and its <tags> with their positions.
using System.Collections.Generic;
using System.Text;

namespace Kuu.Core.NovelEngine
{
    public class KuuNovelText
    {
        internal struct Tag
        {
            public int Pos;             // index in NoTagText
            public string Name, Raw;
            public bool IsClose;
            public Dictionary<string, string> Attr;
        }

        internal readonly List<Tag> Tags = new List<Tag>();

        public string NoTagText { get; }

        internal KuuNovelText(string source)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < source.Length; i++)
            {
                // A tag needs a '>' at least two characters after the '<'. So "<>" or a '<' with
                // no '>' after it is kept as plain text.
                int end = source[i] == '<' ? source.IndexOf('>', i) : -1;
                if (end < i + 2)
                {
                    sb.Append(source[i]);
                    continue;
                }
                string inner = source.Substring(i + 1, end - i - 1).Trim();
                bool close = inner.StartsWith("/");
                // The body splits on spaces only, so a quoted value containing spaces is cut
                // apart. For example, <kw size=2> gives name "kw" and attribute size=2.
                var parts = (close ? inner.Substring(1) : inner).Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                var attr = new Dictionary<string, string>();
                string name = parts.Length > 0 ? parts[0] : "";
                for (int k = 0; k < parts.Length; k++)
                {
                    int eq = parts[k].IndexOf('=');
                    if (eq < 0) continue;
                    // A first word containing '=' is named by its part before the '=' and is also
                    // stored as an attribute. For example, <color=red> gives name "color" with
                    // color=red.
                    if (k == 0) name = parts[0].Substring(0, eq);
                    attr[parts[k].Substring(0, eq)] = parts[k].Substring(eq + 1).Trim('"');
                }
                // Pos is the plain-text length so far, so the tag sits before the character it
                // precedes. For example, "a<kw>b" gives Pos 1.
                Tags.Add(new Tag { Pos = sb.Length, Name = name, Raw = source.Substring(i, end - i + 1), IsClose = close, Attr = attr });
                // Jumps to the '>', and the loop's i++ resumes right after the tag.
                i = end;
            }
            NoTagText = sb.ToString();
        }
    }
}
