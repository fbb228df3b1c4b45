// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
  /// <summary>
  /// Marks the method that returns the usage text, which --help prints.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class HelpOptionAttribute : Attribute
  {
    internal string LongName { get; } = "help";

    internal string HelpText { get; } = "Display this help screen.";

    internal static MethodInfo Find(object options)
    {
      return options.GetType().GetMethods().FirstOrDefault(it => it.IsDefined(typeof(HelpOptionAttribute)));
    }
  }
}
