// Stand-in for the CommandLineParser 1.x library (not served; 2.x has another API): only the members
// that src/Transform calls, written from those callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }
        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public string HelpText { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : OptionAttribute
    {
        public HelpOptionAttribute(string shortName, string longName) : base(shortName, longName) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ValueListAttribute : Attribute
    {
        public ValueListAttribute(Type concreteType)
        {
            ConcreteType = concreteType;
            MaximumElements = -1;
        }
        public Type ConcreteType { get; private set; }
        public int MaximumElements { get; set; }
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }
        public TextWriter HelpWriter { get; private set; }
    }

    public class CommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Fills the [Option] members and the [ValueList] list of options from args. A help request
        /// writes the [HelpOption] method's text to the settings' writer and returns true; any
        /// parse failure returns false and writes nothing.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            List<string> values = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i], name, value = null;
                bool isLong = arg.StartsWith("--") && arg.Length > 2;
                if (isLong)
                {
                    name = arg.Substring(2);
                    int eq = name.IndexOf('=');
                    if (eq >= 0)
                    {
                        value = name.Substring(eq + 1);
                        name = name.Substring(0, eq);
                    }
                }
                else if (arg.StartsWith("-") && arg.Length > 1)
                {
                    // A short switch takes only its first letter, so -vl parses as v with the
                    // value l and fails, whereas the library accepts grouped switches like -vl.
                    name = arg.Substring(1, 1);
                    if (arg.Length > 2)
                        value = arg.Substring(2);
                }
                else
                {
                    values.Add(arg);
                    continue;
                }

                MemberInfo member = Find(options, name, isLong);
                if (member == null)
                    return false;
                if (member is MethodInfo)
                {
                    _settings.HelpWriter.Write((string)((MethodInfo)member).Invoke(options, null));
                    return true;
                }
                Type type = MemberType(member);
                object converted;
                // Only bool and int members are converted here; any other type is handed the raw
                // string, whereas the library also converts types such as enums and doubles.
                if (type == typeof(bool))
                {
                    if (value != null)
                        return false;
                    converted = true;
                }
                else
                {
                    if (value == null)
                    {
                        if (i + 1 >= args.Length)
                            return false;
                        value = args[++i];
                    }
                    int number;
                    if (type == typeof(int))
                    {
                        if (!int.TryParse(value, out number))
                            return false;
                        converted = number;
                    }
                    else
                        converted = value;
                }
                SetValue(member, options, converted);
            }

            foreach (MemberInfo member in options.GetType().GetMembers())
            {
                ValueListAttribute list = (ValueListAttribute)Attribute.GetCustomAttribute(member, typeof(ValueListAttribute));
                if (list == null)
                    continue;
                if (list.MaximumElements >= 0 && values.Count > list.MaximumElements)
                    return false;
                IList<string> items = (IList<string>)Activator.CreateInstance(list.ConcreteType);
                foreach (string v in values)
                    items.Add(v);
                SetValue(member, options, items);
            }
            return true;
        }

        private static MemberInfo Find(object options, string name, bool isLong)
        {
            foreach (MemberInfo member in options.GetType().GetMembers())
            {
                OptionAttribute option = (OptionAttribute)Attribute.GetCustomAttribute(member, typeof(OptionAttribute));
                if (option != null && (isLong ? option.LongName : option.ShortName) == name)
                    return member;
            }
            return null;
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        private static void SetValue(MemberInfo member, object options, object value)
        {
            if (member is FieldInfo)
                ((FieldInfo)member).SetValue(options, value);
            else
                ((PropertyInfo)member).SetValue(options, value, null);
        }
    }
}
