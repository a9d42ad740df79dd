// Stand-in for CommandLineParser 1.x's HelpText: the heading, the pre-options lines, then each
// option's short and long name with its help text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly string _heading;
        private readonly StringBuilder _preOptions = new StringBuilder();
        private readonly List<OptionAttribute> _options = new List<OptionAttribute>();

        public HelpText(string heading)
        {
            _heading = heading;
        }

        public bool AdditionalNewLineAfterOption { get; set; }

        public void AddPreOptionsLine(string line)
        {
            _preOptions.AppendLine(line);
        }

        public void AddOptions(object options)
        {
            foreach (MemberInfo member in options.GetType().GetMembers().OrderBy(m => m is MethodInfo))
            {
                OptionAttribute option = (OptionAttribute)Attribute.GetCustomAttribute(member, typeof(OptionAttribute));
                if (option != null)
                    _options.Add(option);
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(_heading);
            text.Append(_preOptions);
            text.AppendLine();
            foreach (OptionAttribute option in _options)
            {
                // The long-name column is a fixed twelve wide and help text is never wrapped; the
                // library sizes the column to the longest name and wraps to its display width.
                text.AppendLine(string.Format("  -{0}, --{1,-12} {2}", option.ShortName, option.LongName, option.HelpText));
                if (AdditionalNewLineAfterOption)
                    text.AppendLine();
            }
            return text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
