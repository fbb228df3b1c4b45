// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
  /// <summary>
  /// Marks the IParserState property that the parser fills with the errors of its last parse.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class ParserStateAttribute : Attribute
  {
    internal static PropertyInfo Find(object options)
    {
      return options.GetType().GetProperties().FirstOrDefault(it => it.IsDefined(typeof(ParserStateAttribute)));
    }

    internal static IList<string> Errors(object options)
    {
      var state = Find(options)?.GetValue(options) as IParserState;
      return state?.Errors ?? new List<string>();
    }
  }
}
