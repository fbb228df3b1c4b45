// Stand-in for the CommandLine library: only the members that MergeXmls calls.
using System.Collections.Generic;

namespace CommandLine
{
  /// <summary>
  /// Holds the errors of a parse.
  /// </summary>
  public interface IParserState
  {
    IList<string> Errors { get; }
  }

  internal class ParserState : IParserState
  {
    public IList<string> Errors { get; } = new List<string>();
  }
}
