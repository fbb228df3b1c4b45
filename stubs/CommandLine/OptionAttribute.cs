// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
  /// <summary>
  /// Marks a property that takes the value given after -shortName or --longName.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class OptionAttribute : Attribute
  {
    public OptionAttribute(char shortName, string longName)
    {
      ShortName = shortName;
      LongName = longName;
    }

    public char ShortName { get; }

    public string LongName { get; }

    public bool Required { get; set; }

    public string HelpText { get; set; }

    internal string Names => $"-{ShortName}, --{LongName}";

    internal static IEnumerable<(PropertyInfo Property, OptionAttribute Option)> Find(object options)
    {
      return options.GetType().GetProperties()
        .Select(it => (it, it.GetCustomAttribute<OptionAttribute>()))
        .Where(it => it.Item2 != null);
    }
  }
}
