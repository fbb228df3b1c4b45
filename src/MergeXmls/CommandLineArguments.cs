/*
 * Declares the two required options, the source and target XML paths, which the parser fills in,
 * plus parser state used for the generated help text.
 */
using CommandLine;
using CommandLine.Text;

namespace MergeXmls
{
  public class CommandLineArguments
  {
    [Option('s', "source", Required = true, HelpText = "Path to the source xml file which should be merged to the target xml file")]
    public string SourceFileName { get; set; }

    [Option('t', "target", Required = true, HelpText = "Path to the target xml file where source xml file should be merged")]
    public string TargetFileName { get; set; }

    /// <summary>
    /// The parser stores parse errors here, and GetUsage's error handler adds them to the help
    /// text.
    /// </summary>
    [ParserState]
    public IParserState LastParserState { get; set; }

    [HelpOption]
    public string GetUsage()
    {
      return HelpText.AutoBuild(this, current => HelpText.DefaultParsingErrorsHandler(this, current));
    }
  }
}
