/*
 * Copies the built program assembly by itself into a new temp folder with a source and target XML,
 * runs it as a separate process (directly on Windows, through mono elsewhere) with relative paths,
 * and checks that it exits with zero and writes the source value into the target.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace MergeXmls.Tests
{
  public class SingleFileTests
  {
    [Fact]
    public void ExeAloneInAFolderMerges()
    {
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
      var exe = Path.Combine(folder, "MergeXmls.exe");
      // Only the assembly file is copied, so the process must run with nothing else beside it.
      File.Copy(typeof(Program).Assembly.Location, exe);
      File.WriteAllText(Path.Combine(folder, "source.xml"), "<r><a>new</a></r>");
      File.WriteAllText(Path.Combine(folder, "target.xml"), "<r><a>old</a></r>");

      var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
      // The exe path is quoted for mono so a temp path with spaces stays one argument; the
      // relative file names resolve against WorkingDirectory.
      var start = new ProcessStartInfo(windows ? exe : "mono", (windows ? "" : $"\"{exe}\" ") + "-s source.xml -t target.xml")
      {
        WorkingDirectory = folder,
        UseShellExecute = false,
        RedirectStandardOutput = true,
      };
      using (var process = Process.Start(start))
      {
        // Reading to the end before WaitForExit keeps a full redirected pipe from blocking the
        // child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        // The captured output is the failure message, so a nonzero exit shows the program's log.
        Assert.True(process.ExitCode == 0, output);
      }
      Assert.Equal("new", XDocument.Load(Path.Combine(folder, "target.xml")).Root.Element("a").Value);
    }
  }
}
