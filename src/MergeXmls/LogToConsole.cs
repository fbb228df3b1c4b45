/*
 * Writes each message to the console, prefixed with the UTC time in sortable format.
 */
using System;

namespace MergeXmls
{
  public class LogToConsole : ILog
  {
    public void Log(string message)
    {
      Console.WriteLine($"{DateTime.UtcNow:s} {message}");
    }
  }
}
