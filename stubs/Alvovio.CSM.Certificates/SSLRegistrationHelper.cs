// Stand-in for the maker's HTTP.sys SSL binding helper (Alvovio.CSM.ManagementServices.LocalInstall):
// HTTP.sys is a Windows host. This plain stand-in keeps the bindings it is given in a text file,
// one "address:port store thumbprint" line each, so that one run sees what an earlier run bound.
// The file is named by the environment variable SSL_BINDINGS_FILE (default: httpsys-sslbindings.txt
// in the machine's common application data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Alvovio.CSM.ManagementServices.LocalInstall.Exceptions;
using Alvovio.CSM.Reusables.Converters;

namespace Alvovio.CSM.ManagementServices.LocalInstall
{
    public static class SSLRegistrationHelper
    {
        /// <summary>All addresses of this machine (0.0.0.0).</summary>
        public static readonly IPAddress LocalHostAddress = IPAddress.Any;

        private static string BindingsFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SSL_BINDINGS_FILE");
                return string.IsNullOrEmpty(file)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "httpsys-sslbindings.txt")
                    : file;
            }
        }

        private static List<string[]> Read()
        {
            try
            {
                return File.Exists(BindingsFile) ? File.ReadAllLines(BindingsFile).Where(l => l.Length > 0).Select(l => l.Split(' ')).ToList() : new List<string[]>();
            }
            catch (IOException ex)
            {
                throw new SSLConfigurationQueryException(ex.Message, ex);
            }
        }

        private static string Key(IPAddress address, ushort port)
        {
            return address + ":" + port;
        }

        /// <summary>Whether any address has a binding on the port; if so, its store and certificate hash.</summary>
        public static bool QuerySSLConfiguration(ushort port, ref string storeName, ref byte[] certificateHash)
        {
            string[] binding = Read().FirstOrDefault(b => b[0].EndsWith(":" + port));
            if (binding == null)
                return false;
            storeName = binding[1];
            certificateHash = Enumerable.Range(0, binding[2].Length / 2).Select(i => Convert.ToByte(binding[2].Substring(i * 2, 2), 16)).ToArray();
            return true;
        }

        public static void AddSSLRegistration(IPAddress address, ushort port, string storeName, byte[] certificateHash)
        {
            var bindings = Read();
            if (bindings.Any(b => b[0] == Key(address, port)))
                throw new InvalidOperationException("A certificate is already bound to " + Key(address, port));
            bindings.Add(new[] { Key(address, port), storeName, Converter.ToHexString(certificateHash) });
            File.WriteAllLines(BindingsFile, bindings.Select(b => string.Join(" ", b)));
        }

        public static void RemoveSSLRegistration(IPAddress address, ushort port)
        {
            File.WriteAllLines(BindingsFile, Read().Where(b => b[0] != Key(address, port)).Select(b => string.Join(" ", b)));
        }
    }
}

namespace Alvovio.CSM.ManagementServices.LocalInstall.Exceptions
{
    /// <summary>The HTTP stack could not be initialised (never raised by this stand-in).</summary>
    [Serializable]
    public class HttpStackInitializationException : Exception
    {
        public HttpStackInitializationException(string message) : base(message) { }
    }

    /// <summary>The SSL binding table could not be read.</summary>
    [Serializable]
    public class SSLConfigurationQueryException : Exception
    {
        public SSLConfigurationQueryException(string message, Exception inner) : base(message, inner) { }
    }
}
