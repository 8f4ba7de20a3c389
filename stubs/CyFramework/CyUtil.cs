// Stand-in for the CAD framework's utility layer (Brivelin.CyUtil*): logging to standard error,
// resources of the calling assembly, the application's registry values, exceptions and small
// helpers. The real framework is not available here; only what the parts call is kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Brivelin.CyUtil
{
    public enum LoggingType { Debug, Info, Warning, Error, Fatal }

    /// <summary>Writes log lines to standard error.</summary>
    public static class Logging
    {
        public static void Log(object sender, string message) { Log(sender, null, message, LoggingType.Info); }
        public static void Log(object sender, Exception exception) { Log(sender, null, exception.ToString(), LoggingType.Error); }
        public static void Log(object sender, string message, LoggingType type) { Log(sender, null, message, type); }
        public static void Log(object sender, string method, Exception exception, LoggingType type) { Log(sender, method, exception.ToString(), type); }

        public static void Log(object sender, string method, string message, LoggingType type)
        {
            string source = sender == null ? string.Empty : sender.GetType().Name + " ";
            Console.Error.WriteLine("[{0}] {1}{2}{3}", type, source, method == null ? string.Empty : method + ": ", message);
        }
    }

    /// <summary>Strings and bitmaps from the .resources of the calling assembly.</summary>
    public static class ResourceHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string name)
        {
            return Find(Assembly.GetCallingAssembly(), name) as string ?? name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object LoadBitmap(string name)
        {
            return Find(Assembly.GetCallingAssembly(), name) as Bitmap;
        }

        static object Find(Assembly assembly, string name)
        {
            foreach (string resource in assembly.GetManifestResourceNames())
            {
                if (!resource.EndsWith(".resources"))
                    continue;
                ResourceManager manager = new ResourceManager(resource.Substring(0, resource.Length - 10), assembly);
                object value = manager.GetObject(name, CultureInfo.CurrentUICulture);
                if (value != null)
                    return value;
            }
            return null;
        }
    }

    /// <summary>Values of the application's registry key HKCU\Software\Brivelin\CyApp.</summary>
    public static class RegistryAccess
    {
        public const string ApplicationKey = @"Software\Brivelin\CyApp";

        public static string GetStringRegistryValue(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ApplicationKey))
                return key == null ? defaultValue : key.GetValue(name, defaultValue) as string ?? defaultValue;
        }

        public static void RemoveRegistryKey(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ApplicationKey, true))
                if (key != null)
                    key.DeleteValue(name, false);
        }
    }

    /// <summary>Stand-in: the framework's global configuration needs no set-up here.</summary>
    public static class GlobalConfig
    {
        public static void Initialize() { }
        public static void ReadExeConfigFile() { }
    }

    public class BaseUserException : Exception
    {
        public BaseUserException(string message) : base(message) { }
        public string LocalizedUserMessage { get { return Message; } }
    }

    public class BaseArgumentNullException : ArgumentNullException
    {
        public BaseArgumentNullException(string paramName) : base(paramName) { }
    }

    public class BaseArgumentException : ArgumentException
    {
        public BaseArgumentException(string message, string paramName) : base(message, paramName) { }
    }

    public class BaseInvalidOperationException : InvalidOperationException
    {
        public BaseInvalidOperationException(string message) : base(message) { }
    }

    public static class FlagSet
    {
        public static bool AnyFlagsSet(int value, int flags) { return (value & flags) != 0; }
    }
}

namespace Brivelin.CyUtil.Attributes
{
    /// <summary>Names the serialization version of a class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ClassVersionAttribute : Attribute
    {
        public ClassVersionAttribute(int version) { Version = version; }
        public int Version { get; private set; }
    }
}

// Namespaces the parts import without using a type of them.
namespace Brivelin.CyUtil.Logic { internal static class Namespace { } }
namespace Brivelin.CyUtil.Logic.Math { internal static class Namespace { } }
namespace Brivelin.CyCore.App { internal static class Namespace { } }
namespace Brivelin.CyCore.Data { internal static class Namespace { } }
namespace Brivelin.CyCore.Data.Base { internal static class Namespace { } }
namespace Brivelin.CyCore.Structures { internal static class Namespace { } }

namespace Brivelin.CyUtil.IO
{
    public static class Crc32
    {
        static readonly uint[] table = CreateTable();

        static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                result[n] = c;
            }
            return result;
        }

        public static uint Encode(byte[] data, uint length)
        {
            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < length; i++)
                crc = table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }
    }

    /// <summary>
    /// Server end of a named pipe that other processes write lines to (one file path a line).
    /// </summary>
    public class ManagedPipe : IDisposable
    {
        readonly string name;
        NamedPipeServerStream server;
        volatile bool disposed;

        public ManagedPipe(string name) { this.name = name; }

        public string Name { get { return name; } }

        /// <summary>Waits for a writer that sends a line and returns that line, or null when closed.</summary>
        public string ReadLine()
        {
            while (!disposed)
            {
                using (server = new NamedPipeServerStream(name, PipeDirection.In, 1))
                {
                    server.WaitForConnection();
                    using (StreamReader reader = new StreamReader(server))
                    {
                        string line = reader.ReadLine();
                        if (line != null)
                            return line;
                    }
                }
            }
            return null;
        }

        public void Dispose()
        {
            disposed = true;
            // Connecting once wakes a reader blocked in WaitForConnection, so its thread can end.
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                    client.Connect(100);
            }
            catch (Exception) { }
        }
    }
}

namespace Brivelin.CyUtil.Win32
{
    public static class Win32Constants
    {
        public const int WM_CLOSE = 0x0010;
        public const int WM_DISPLAYCHANGE = 0x007E;
        public const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
    }

    public static class User32Api
    {
        static readonly Dictionary<string, int> messages = new Dictionary<string, int>();

        /// <summary>Gives each message name its own id from 0xC000 on, the same id for the same name.</summary>
        public static int RegisterWindowMessage(string name)
        {
            lock (messages)
            {
                int id;
                if (!messages.TryGetValue(name, out id))
                    messages[name] = id = 0xC000 + messages.Count;
                return id;
            }
        }
    }
}
