/*
 * Runs CertificateUtility.exe through unshare, so that each test's own certstore folder is mounted
 * over /etc/mono/certstore. SSL_BINDINGS_FILE points the program at a per-test binding table.
 * xUnit builds a new class instance per test, so every test gets a fresh temp folder, store and
 * table. Tests check exit codes, printed text, the .cer files left in the store and the table's
 * contents.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace RAM.Tests
{
    /// <summary>
    /// CertificateUtility started as the installer starts it. Each run sees its own Mono machine
    /// certificate store (a folder mounted over /etc/mono/certstore in a private mount namespace)
    /// and its own SSL binding table.
    /// </summary>
    public class CertificateUtilityTests
    {
        readonly string _dir = Run.TempDir();
        readonly string _store;

        public CertificateUtilityTests()
        {
            _store = Path.Combine(_dir, "certstore");
            Directory.CreateDirectory(_store);
        }

        string Bindings
        {
            get { return Path.Combine(_dir, "sslbindings.txt"); }
        }

        /// <summary>
        /// Not readonly: the install test swaps in a copy of the program with an edited config
        /// before running it.
        /// </summary>
        string _exe = Run.Exe("CertificateUtility.exe");

        Run Certificate(params string[] args)
        {
            // $0 is the store folder and $@ the program plus its arguments, the same launch
            // pattern the integration host uses.
            var all = new List<string> { "-m", "sh", "-c", "mount --bind \"$0\" /etc/mono/certstore && exec mono \"$@\"", _store, _exe };
            all.AddRange(args);
            return Run.Launch("unshare", _dir, new Dictionary<string, string> { { "SSL_BINDINGS_FILE", Bindings } }, all.ToArray());
        }

        string[] StoredCertificates()
        {
            // Every .cer file under the store, at any depth, counts as a stored certificate.
            return Directory.GetFiles(_store, "*.cer", SearchOption.AllDirectories);
        }

        [Fact]
        public void InstallMakesStoresAndBindsACertificateThenCleansUp()
        {
            // A copy of the program whose configured organization holds a comma.
            string app = Path.Combine(_dir, "app");
            Directory.CreateDirectory(app);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(_exe)))
                File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            _exe = Path.Combine(app, "CertificateUtility.exe");
            // Changes the configured organization to one containing a comma, to check that the
            // subject quotes it.
            File.WriteAllText(_exe + ".config", File.ReadAllText(_exe + ".config").Replace("value=\"Organization\"", "value=\"Acme, Inc.\""));

            var run = Certificate("0", "18443", "Secr3t", "false");

            Assert.True(run.ExitCode == 0, run.Output);
            // Exactly one certificate must be stored, and its subject must carry the organization
            // quoted as O="...".
            Assert.Contains("O=\"Acme, Inc.\"", new System.Security.Cryptography.X509Certificates.X509Certificate2(Assert.Single(StoredCertificates())).Subject);
            // The binding line starts with address:port, then Root.
            Assert.StartsWith("0.0.0.0:18443 Root ", File.ReadAllText(Bindings));
            // Nothing the run made on the way to the certificate may remain in the folder: no ca
            // folder, .p12 file or .cnf file.
            Assert.False(Directory.Exists(Path.Combine(_dir, "ca")));
            Assert.Empty(Directory.GetFiles(_dir, "*.p12"));
            Assert.Empty(Directory.GetFiles(_dir, "*.cnf"));
        }

        [Fact]
        public void CheckPreReqFailsOnABoundPortAndPassesOnAFreeOne()
        {
            // Marks port 18444 as already bound before the pre-check.
            File.WriteAllText(Bindings, "0.0.0.0:18444 Root 0A0B\n");

            var bound = Certificate("CHECK_PRE_REQ", "18444");
            Assert.Equal(2, bound.ExitCode);
            Assert.Contains("The SSL Port 18444 is already bound. Please unbind the port first", bound.Output);

            // Mode "2" on a free port exits 0.
            Assert.Equal(0, Certificate("2", "18445").ExitCode);
        }

        [Fact]
        public void UninstallRemovesTheBindingAndTheCertificate()
        {
            Assert.Equal(0, Certificate("INSTALL", "18446").ExitCode);

            Assert.Equal(0, Certificate("UNINSTALL", "18446").ExitCode);

            Assert.Empty(StoredCertificates());
            Assert.Equal("", File.ReadAllText(Bindings).Trim());
            // After uninstall the store is empty and the table blank, so the same port passes the
            // pre-check again.
            Assert.Equal(0, Certificate("CHECK_PRE_REQ", "18446").ExitCode);
        }

        [Fact]
        public void ArgumentErrorsExitThreeAndABadPortOne()
        {
            // No arguments, an unknown command, a missing port, a non-boolean fourth argument or
            // an empty third one all exit 3; a non-numeric port exits 1.
            Assert.Equal(3, Certificate().ExitCode);
            Assert.Contains("Received an invalid command FOO", Certificate("FOO", "1").Output);
            Assert.Equal(3, Certificate("CHECK_PRE_REQ").ExitCode);
            Assert.Equal(3, Certificate("0", "18447", "pw", "maybe").ExitCode);
            Assert.Equal(3, Certificate("0", "18447", "").ExitCode);
            Assert.Equal(1, Certificate("2", "abc").ExitCode);
            // None of these failing runs creates the binding table.
            Assert.False(File.Exists(Bindings));
        }
    }
}
