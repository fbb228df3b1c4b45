/*
 * Resolves assemblies that the runtime cannot find by serving them from this assembly's manifest
 * resources. Attach runs when the module loads and hooks AppDomain.AssemblyResolve, and each
 * request goes to ResolveAssembly. ResolveAssembly checks a cache of earlier misses, then
 * assemblies already loaded into the domain, then embedded resources keyed by a lowercase,
 * optionally culture-prefixed name. Resources ending in ".zip" are inflated into memory before
 * loading, and a matching symbol resource is loaded with the assembly. Names that fail are
 * remembered in shared static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Costura
{
  internal static class AssemblyLoader
  {
    /// <summary>
    /// Holds requested names that resolved to nothing. ResolveAssembly only checks whether a key is
    /// present.
    /// </summary>
    private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
    /// <summary>
    /// Maps lowercase, optionally culture-prefixed simple names to manifest resource names. The
    /// static constructor fills it.
    /// </summary>
    private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
    /// <summary>
    /// Uses the same keys as assemblyNames. When a key is present, its resource is passed to
    /// Assembly.Load as symbol data.
    /// </summary>
    private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

    static AssemblyLoader()
    {
      // ReadFromEmbeddedResources lowercases the requested name, so a neutral-culture request for
      // "CommandLine" finds this key.
      assemblyNames.Add("commandline", "costura.commandline.dll.zip");
    }

    /// <summary>
    /// A null culture maps to "", the same value the invariant culture's Name has, so the two
    /// compare equal.
    /// </summary>
    private static string CultureToString(global::System.Globalization.CultureInfo culture)
    {
      if (culture == null)
      {
        return "";
      }
      return culture.Name;
    }

    private static Assembly ReadExistingAssembly(AssemblyName name)
    {
      var currentDomain = AppDomain.CurrentDomain;
      var assemblies = currentDomain.GetAssemblies();

      foreach (var assembly in assemblies)
      {
        var assemblyName = assembly.GetName();
        // Matching uses only the simple name and culture, ignoring case. Version and public key
        // token are ignored, so any loaded version satisfies the request.
        if (string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
            string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
        {
          return assembly;
        }
      }
      return null;
    }

    private static void CopyTo(Stream source, Stream destination)
    {
      byte[] buffer = new byte[81920];
      int read;

      while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
      {
        destination.Write(buffer, 0, read);
      }
    }

    private static Stream LoadStream(string fullname)
    {
      var current = Assembly.GetExecutingAssembly();
      // A name ending in .zip marks deflate-compressed data. It is fully inflated into a
      // MemoryStream and rewound to 0 before it is returned, while the resource and deflate
      // streams are disposed.
      if (fullname.EndsWith(".zip"))
      {
        using (var stream = current.GetManifestResourceStream(fullname))
        using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
        {
          var memoryStream = new MemoryStream();
          CopyTo(deflateStream, memoryStream);
          memoryStream.Position = 0;
          return memoryStream;
        }
      }
      return current.GetManifestResourceStream(fullname);
    }

    private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
      string resourceName;
      // A name that is not in the map yields null, and callers treat that as not embedded.
      if (resourceNames.TryGetValue(name, out resourceName))
      {
        return LoadStream(resourceName);
      }

      return null;
    }

    private static byte[] ReadStream(Stream stream)
    {
      // The buffer is sized from stream.Length and filled by one Read call.
      byte[] buffer = new byte[stream.Length];
      stream.Read(buffer, 0, buffer.Length);
      return buffer;
    }

    private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
    {
      // A request for "CommandLine, Culture=de" produces the key "de.commandline". A neutral
      // request produces "commandline".
      string name = requestedAssemblyName.Name.ToLowerInvariant();
      if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
      {
        name = String.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
      }

      byte[] assemblyData;
      using (var stream = LoadStream(assemblyNames, name))
      {
        if (stream == null)
        {
          // Returning null here lets ResolveAssembly cache the miss.
          return null;
        }
        assemblyData = ReadStream(stream);
      }

      using (var stream = LoadStream(symbolNames, name))
      {
        if (stream != null)
        {
          byte[] symbolData = ReadStream(stream);
          return Assembly.Load(assemblyData, symbolData);
        }
      }

      return Assembly.Load(assemblyData);
    }

    public static Assembly ResolveAssembly(string assemblyName)
    {
      // The cache key is the full requested string, so the same simple name with a different
      // version string is checked again.
      if (nullCache.ContainsKey(assemblyName))
      {
        return null;
      }

      var requestedAssemblyName = new AssemblyName(assemblyName);
      // An assembly that is already loaded is returned instead of loading a second copy from
      // resources.
      var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
      if (existingAssembly != null)
      {
        return existingAssembly;
      }

      var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

      if (assembly == null)
      {
        // The miss is cached before the fallback, so a repeated request for the same string
        // returns null without trying the fallback again.
        nullCache.Add(assemblyName, true);

        // Only when the flags are exactly Retargetable is the name loaded through the runtime's
        // normal probing.
        if (requestedAssemblyName.Flags == AssemblyNameFlags.Retargetable)
        {
          assembly = Assembly.Load(requestedAssemblyName);
        }
      }

      return assembly;
    }

    /// <summary>
    /// ModuleInitializer makes the runtime call Attach when the module loads, so the handler is in
    /// place before a dependency is first needed.
    /// </summary>
    [ModuleInitializer]
    public static void Attach()
    {
      AppDomain.CurrentDomain.AssemblyResolve += (s, e) => ResolveAssembly(e.Name);
    }
  }
}
