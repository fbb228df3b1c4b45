// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
  public class Parser
  {
    public static Parser Default { get; } = new Parser();

    /// <summary>
    /// Fills the [Option] properties of options from "-x value" or "--long value". Returns false,
    /// after writing the [HelpOption] method's text, when --help is given or the parse has errors.
    /// </summary>
    public bool ParseArguments(string[] args, object options)
    {
      var state = new ParserState();
      ParserStateAttribute.Find(options)?.SetValue(options, state);
      var helpMethod = HelpOptionAttribute.Find(options);
      var helpOption = helpMethod?.GetCustomAttribute<HelpOptionAttribute>();
      var optionProperties = OptionAttribute.Find(options).ToList();

      if (helpOption == null || !args.Contains("--" + helpOption.LongName))
      {
        var given = new HashSet<PropertyInfo>();
        for (var i = 0; i < args.Length; i++)
        {
          var match = optionProperties.FirstOrDefault(it => args[i] == "-" + it.Option.ShortName || args[i] == "--" + it.Option.LongName);
          if (match.Option == null)
          {
            state.Errors.Add($"Unknown option {args[i]}.");
            continue;
          }

          given.Add(match.Property);
          if (i + 1 == args.Length || args[i + 1].StartsWith("-"))
          {
            state.Errors.Add($"Option {match.Option.Names} has no value.");
          }
          else
          {
            match.Property.SetValue(options, args[++i]);
          }
        }

        foreach (var missing in optionProperties.Where(it => it.Option.Required && !given.Contains(it.Property)))
        {
          state.Errors.Add($"Required option {missing.Option.Names} is missing.");
        }

        if (state.Errors.Count == 0)
        {
          return true;
        }
      }

      if (helpMethod != null)
      {
        Console.WriteLine(helpMethod.Invoke(options, null));
      }
      return false;
    }
  }
}
