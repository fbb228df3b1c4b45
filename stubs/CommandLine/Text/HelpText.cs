// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine.Text
{
  /// <summary>
  /// The usage text: the parse errors, if any, then a line for each option and the help option.
  /// </summary>
  public class HelpText
  {
    private readonly List<string> lines = new List<string>();

    public static HelpText AutoBuild(object options, Action<HelpText> onError)
    {
      var help = new HelpText();
      if (ParserStateAttribute.Errors(options).Count > 0)
      {
        onError(help);
      }

      foreach (var (_, option) in OptionAttribute.Find(options))
      {
        help.lines.Add($"  {option.Names,-16}{(option.Required ? "Required. " : "")}{option.HelpText}");
      }

      var helpOption = HelpOptionAttribute.Find(options)?.GetCustomAttribute<HelpOptionAttribute>();
      if (helpOption != null)
      {
        help.lines.Add($"  {"--" + helpOption.LongName,-16}{helpOption.HelpText}");
      }
      return help;
    }

    public static void DefaultParsingErrorsHandler(object options, HelpText current)
    {
      current.lines.Add("ERROR(S):");
      current.lines.AddRange(ParserStateAttribute.Errors(options).Select(it => "  " + it));
      current.lines.Add("");
    }

    public override string ToString()
    {
      return string.Join(Environment.NewLine, lines);
    }

    public static implicit operator string(HelpText help)
    {
      return help.ToString();
    }
  }
}
