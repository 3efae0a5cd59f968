/*
 * Holds one log entry and renders it as an HTML block. Equality and the hash use only the type,
 * text and stack trace, so repeats of the same message match, and the counter records how many
 * were seen.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class LogInfo
    {
        public LogType logType;
        public string title;
        public string stackTrace;
        public int counter;

        public LogInfo(LogType _type, string _title, string _strackTrace)
        {
            logType = _type;
            title = _title;
            stackTrace = _strackTrace;
            counter = 1;
        }

        public void Increment()
        {
            counter++;
        }

        public override bool Equals(object obj)
        {
            // A non-LogInfo argument makes this cast throw. A null argument passes the cast but
            // throws on the field access.
            LogInfo comparing = (LogInfo)obj;
            return logType == comparing.logType && title == comparing.title && stackTrace == comparing.stackTrace;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                // The product of the three hashes wraps on overflow, and if any factor is 0 the
                // whole hash is 0. A null title or trace throws here.
                return logType.GetHashCode() * title.GetHashCode() * stackTrace.GetHashCode();
            }
        }

        public override string ToString()
        {
            // The data-hash attribute lets page script find matching entries. The class carries
            // the type name, such as Warning, which is the class the header buttons filter on.
            return "<div data-hash=\"" + this.GetHashCode() + "\" class=\"StackTrace " + logType.ToString() + "\">" +
                        "<div onclick=\"Hide(this)\">" +
                            "<span class=\"" + logType.ToString() + "Icon\">" + System.Security.SecurityElement.Escape(title) + "</span>" +
                            "<span class=\"Collapse\">" + counter + "</span>" +
                        "</div>" +
                        "<pre>" + System.Security.SecurityElement.Escape(stackTrace) + "</pre>" +
                    "</div>";
        }
    }
}
