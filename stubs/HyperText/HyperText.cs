// Stand-in for the hypertext add-on (Candlelight.UI): a Text whose markup (links) is processed before layout.
using System.Text.RegularExpressions;
using UnityEngine;

namespace Candlelight.UI
{
    /// <summary>A Text that understands link tags (&lt;a name="id"&gt;...&lt;/a&gt;).</summary>
    public class HyperText : UnityEngine.UI.Text
    {
        private static readonly Regex linkTags = new Regex(@"</?a(\s[^>]*)?>", RegexOptions.IgnoreCase);

        /// <summary>The text the layout sees: the markup's link tags removed, their contents kept.</summary>
        protected string PostprocessText()
        {
            return linkTags.Replace(text ?? string.Empty, string.Empty);
        }
    }
}
