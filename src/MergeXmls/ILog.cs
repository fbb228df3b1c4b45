/*
 * Logging abstraction that the merge code reports its progress through.
 */
namespace MergeXmls
{
  public interface ILog
  {
    void Log(string message);
  }
}
