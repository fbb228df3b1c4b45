using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace MergeXmls.Tests
{
  /// <summary>
  /// Runs Program.Main in-process. The tests of this class run one at a time, so redirecting the
  /// shared Console does not race; no other class redirects it.
  /// </summary>
  public class ProgramTests
  {
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    private string Write(string name, string xml)
    {
      var path = Path.Combine(folder, name);
      File.WriteAllText(path, xml);
      return path;
    }

    private static (int Code, string Output) Main(params string[] args)
    {
      var output = new StringWriter();
      var console = Console.Out;
      Console.SetOut(output);
      try
      {
        return (Program.Main(args), output.ToString());
      }
      finally
      {
        Console.SetOut(console);
      }
    }

    [Fact]
    public void MergesSourceIntoTargetAndLogsEachStepWithUtcTime()
    {
      var source = Write("source.xml", "<config><name>new</name></config>");
      var target = Write("target.xml", "<config><name>old</name></config>");

      var (code, output) = Main("-s", source, "-t", target);

      Assert.Equal(0, code);
      Assert.Equal("new", XDocument.Load(target).Root.Element("name").Value);
      Assert.Matches($@"(?m)^\d{{4}}-\d\d-\d\dT\d\d:\d\d:\d\d Loading source document {System.Text.RegularExpressions.Regex.Escape(source)}\r?$", output);
    }

    [Theory]
    // The nth source child of a name merges with the nth target child of that name; extras are appended.
    [InlineData("<r><a>1</a><b>x</b><a>2</a><a>3</a></r>", "<r><a>old</a><a>old</a></r>", "<r><a>1</a><a>2</a><b>x</b><a>3</a></r>")]
    // Attributes are added or overwritten, never removed, on the root and on children.
    [InlineData("<r v='2' n='1'><c k='s'>v</c></r>", "<r v='1' keep='t'><c k='t' o='t'>v</c></r>", "<r v='2' keep='t' n='1'><c k='s' o='t'>v</c></r>")]
    // A source leaf against a target element with children leaves those children.
    [InlineData("<r><c>text</c></r>", "<r><c><d>1</d></c></r>", "<r><c><d>1</d></c></r>")]
    public void MergeRules(string sourceXml, string targetXml, string expectedXml)
    {
      var target = Write("target.xml", targetXml);

      var (code, _) = Main("-s", Write("source.xml", sourceXml), "-t", target);

      Assert.Equal(0, code);
      Assert.Equal(XElement.Parse(expectedXml).ToString(), XDocument.Load(target).Root.ToString());
    }

    [Theory]
    [InlineData("<other/>", "source.xml")]
    [InlineData("<r/>", "missing.xml")]
    [InlineData("<r/>", "")]
    public void ErrorsAreLoggedAndLeaveTheTargetUnchanged(string sourceXml, string sourceName)
    {
      Write("source.xml", sourceXml);
      var target = Write("target.xml", "<r>old</r>");

      var (code, output) = Main("-s", sourceName == "" ? "" : Path.Combine(folder, sourceName), "-t", target);

      Assert.Equal(-1, code);
      Assert.Contains(" Error: ", output);
      Assert.Equal("<r>old</r>", File.ReadAllText(target));
    }

    [Fact]
    public void MissingTargetOptionPrintsTheErrorAndTheUsage()
    {
      var (code, output) = Main("-s", Write("source.xml", "<r/>"));

      Assert.Equal(-1, code);
      Assert.Contains("Required option -t, --target is missing.", output);
      Assert.Contains("Path to the source xml file which should be merged to the target xml file", output);
      Assert.Contains("Path to the target xml file where source xml file should be merged", output);
    }

    [Fact]
    public void HelpPrintsTheUsage()
    {
      var (code, output) = Main("--help");

      Assert.Equal(-1, code);
      Assert.Contains("-s, --source", output);
      Assert.Contains("-t, --target", output);
      Assert.DoesNotContain("ERROR", output);
    }
  }
}
