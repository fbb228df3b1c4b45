namespace System.Runtime.CompilerServices
{
  /// <summary>
  /// net48 lacks this type; C# 9 calls the marked method when the module loads.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, Inherited = false)]
  internal sealed class ModuleInitializerAttribute : Attribute
  {
  }
}
