/*
 * Merges one XML file into another and overwrites the target with the result. Main parses the
 * paths, and MergeDocuments checks that both files exist, loads them and hands their roots to
 * MergeElements. MergeElements recursively pairs source children with target children by name and
 * occurrence, appends unmatched children, replaces leaf values and copies attributes. Any
 * exception is logged and turns into exit code -1.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MergeXmls
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      var options = new CommandLineArguments();
      ILog logger = new LogToConsole();
      try
      {
        // ParseArguments returns false when a required option is missing or help is requested, and
        // Main then returns -1 without merging.
        if (CommandLine.Parser.Default.ParseArguments(args, options))
        {
          MergeDocuments(logger, options.TargetFileName, options.SourceFileName);
          return 0;
        }
      }
      catch (Exception ex)
      {
        logger.Log($"Error: {ex}");
      }

      return -1;
    }

    private static void MergeDocuments(ILog log, string targetXmlPath, string sourceXmlPath)
    {
      if (string.IsNullOrEmpty(targetXmlPath))
        throw new ArgumentNullException(nameof(targetXmlPath));

      if (string.IsNullOrEmpty(sourceXmlPath))
        throw new ArgumentNullException(nameof(sourceXmlPath));

      if (!File.Exists(targetXmlPath))
        throw new ArgumentException($"Target xml file {targetXmlPath} does not exist", nameof(targetXmlPath));

      if (!File.Exists(sourceXmlPath))
        throw new ArgumentException($"Source xml file {sourceXmlPath} does not exist", nameof(sourceXmlPath));

      log.Log($"Loading target document {targetXmlPath}");
      var targetDocument = XDocument.Load(targetXmlPath);

      log.Log($"Loading source document {sourceXmlPath}");
      var sourceDocument = XDocument.Load(sourceXmlPath);

      // The root names must match or this call throws, and because saving comes later the target
      // file stays unchanged.
      MergeElements(log, targetDocument.Root, sourceDocument.Root);

      log.Log($"Saving merged document results to {targetXmlPath}");
      targetDocument.Save(targetXmlPath);
    }

    private static void MergeElements(ILog log, XElement target, XElement source, string parent = "")
    {
      if (target == null)
        throw new ArgumentNullException(nameof(target));

      if (source == null)
        throw new ArgumentNullException(nameof(source));

      if (target.Name != source.Name)
        throw new ArgumentException("target and source node do not match");

      // parent holds only the immediate parent's name, so logged paths show at most two levels,
      // for example "\config\item".
      var sourcePath = $"{parent}\\{source.Name}";
      var targetPath = $"{parent}\\{target.Name}";

      log.Log($"Merging source node {sourcePath} to target node {targetPath}");

      if (source.HasElements)
      {
        log.Log($"Child elements detected in source node {sourcePath}");

        // Each distinct child name starts at index 0, and the nth source child named X is paired
        // with the nth target child named X. Example: a source with two item children and a target
        // with one merges the first into that one, while the second gets index 1, which is at
        // least the length 1, so it is appended.
        var occurrences = source.Elements().GroupBy(it => it.Name).ToDictionary(it => it.Key, it => 0);
        foreach (var sourceElement in source.Elements())
        {
          var elementName = sourceElement.Name;
          var elementIndex = occurrences[elementName];

          occurrences[elementName]++;

          var targetElements = target.Elements(elementName).ToArray();
          if (targetElements.Length <= elementIndex)
          {
            // The counter has already been incremented, so the logged occurrence is 1-based.
            log.Log($"Occurence {occurrences[elementName]} of child node {elementName} not found in target node {targetPath}");
            log.Log($"Adding child node {elementName} to target node {targetPath}");
            target.Add(sourceElement);
            continue;
          }

          log.Log($"Occurence {occurrences[elementName]} of child node {elementName} found in target node {targetPath}");
          MergeElements(log, targetElements[elementIndex], sourceElement, source.Name.ToString());
        }
      }
      else if (!target.HasElements)
      {
        log.Log($"Source node {sourcePath} and target node {targetPath} have no child elements, replacing target value {target.Value} with {source.Value}");
        // Text is replaced only between two leaves. A leaf source against a target with children
        // leaves the target as it is.
        target.Value = source.Value;
      }

      // Attributes are applied after the children in every case, overwriting matching target
      // attributes and keeping the others.
      if (source.HasAttributes)
      {
        log.Log($"Attributes detected in source node {sourcePath}");
        foreach (var sourceAttribute in source.Attributes())
        {
          log.Log($"Setting attribute {sourceAttribute} in target node {targetPath}");
          target.SetAttributeValue(sourceAttribute.Name, sourceAttribute.Value);
        }
      }
    }
  }
}
