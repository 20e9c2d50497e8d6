/*
 * Runs the certificate installer as a separate Mono process and checks the LocalMachine stores by
 * thumbprint against the .crt files shipped beside the tests. The constructor and Dispose both
 * strip all seven shipped certificates from both stores, so each test starts and ends without
 * them. Run launches the installer from a given folder and returns its standard output and exit
 * code. One test runs the full build folder; the other runs a copy with one intermediate missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CertificatesInstaller.Tests
{
    // Both tests write Mono's LocalMachine stores, so they run as root and one after the other.
    public class InstallTests : IDisposable
    {
        static readonly string BuildDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Names are .crt base names; these are expected in the CertificateAuthority store, the
        /// roots in the Root store.
        /// </summary>
        static readonly string[] Intermediates = { "TSPDQCAG2", "TSPDQCAMOBG2", "DradaVelQCAG3", "DradaVelMobileeIDASQCAG3", "DradaVelAdvancedeIDASCAG3" };
        static readonly string[] Roots = { "CALSAVELRootCAG2", "DradaVelRootCAG3" };

        /// <summary>
        /// Clearing first keeps certificates left by an earlier run from making a test pass.
        /// </summary>
        public InstallTests() { RemoveAll(); }

        public void Dispose() { RemoveAll(); }

        /// <summary>
        /// Reads the file from BuildDir on each call; only its thumbprint is used to match store
        /// entries.
        /// </summary>
        static X509Certificate2 Shipped(string name) => new X509Certificate2(Path.Combine(BuildDir, name + ".crt"));

        static bool InStore(StoreName storeName, string name)
        {
            X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // validOnly is false, so a certificate counts even if its chain doesn't validate.
            try { return store.Certificates.Find(X509FindType.FindByThumbprint, Shipped(name).Thumbprint, false).Count > 0; }
            finally { store.Close(); }
        }

        static void RemoveAll()
        {
            foreach (StoreName storeName in new[] { StoreName.CertificateAuthority, StoreName.Root })
            {
                X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                // Every shipped certificate is removed from both stores, whichever one it is
                // expected in.
                foreach (string name in Intermediates.Concat(Roots)) store.Remove(Shipped(name));
                store.Close();
            }
        }

        static string Run(string exeDir, out int exitCode)
        {
            // The exe path is quoted so a folder with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(exeDir, "CertificatesInstaller.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetTempPath(),
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe buffer from stalling
                // both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        [Fact]
        public void InstallsIntermediatesAndRoots()
        {
            Assert.Equal("", Run(BuildDir, out int exitCode));
            Assert.Equal(0, exitCode);
            foreach (string name in Intermediates) Assert.True(InStore(StoreName.CertificateAuthority, name), name);
            foreach (string name in Roots) Assert.True(InStore(StoreName.Root, name), name);
        }

        [Fact]
        public void MissingIntermediateStopsBeforeAnyRoot()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // Copies the exe, any file whose name starts with it, and every .crt.
                foreach (string file in Directory.GetFiles(BuildDir, "CertificatesInstaller.exe*").Concat(Directory.GetFiles(BuildDir, "*.crt")))
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                File.Delete(Path.Combine(dir, "DradaVelMobileeIDASQCAG3.crt"));

                Assert.Contains("DradaVelMobileeIDASQCAG3.crt", Run(dir, out int exitCode));
                Assert.NotEqual(0, exitCode);
                // Only the roots are checked; intermediates installed before the failure are
                // removed by Dispose.
                foreach (string name in Roots) Assert.False(InStore(StoreName.Root, name), name);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
