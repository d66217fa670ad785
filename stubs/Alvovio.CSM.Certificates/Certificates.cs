// Stand-in for the maker's certificate library (Alvovio.CSM.Certificates), a wrapper over a native
// OpenSSL build: only the members CertificateUtility calls. The key pair, certificate request,
// self-signed certificate and PKCS#12 file are made by BouncyCastle. The .cnf files it writes
// and reads are OpenSSL-style "key = value" lines in [sections]; paths in them may use Windows
// backslashes (escaped as in OpenSSL), which are taken as folder separators here.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace Alvovio.CSM.Certificates
{
    public enum ConfigFormat
    {
        CSR,
        CERT
    }

    /// <summary>The configuration of a certificate request (CSR) or of a self-signed certificate (CERT).</summary>
    public class OpenSSLConfig
    {
        private readonly string _path;
        private readonly ConfigFormat _format;

        public string caDirectory;
        public string commonName;
        public string country;
        public string daysTillExpire;
        public string keySize;
        public string locality;
        public string organization;
        public string orgUnit;
        public string privateKeyFile;
        public string requestFile;
        public string state;
        public string yearsToRenew;

        public OpenSSLConfig(string path, ConfigFormat format)
        {
            _path = path;
            _format = format;
        }

        public void writeConfigFile()
        {
            var lines = new List<string>();
            if (_format == ConfigFormat.CSR)
            {
                lines.AddRange(new[] { "[ req ]", "default_bits = " + keySize, "default_keyfile = " + privateKeyFile, "request_file = " + requestFile,
                    "distinguished_name = req_distinguished_name", "prompt = no", "", "[ req_distinguished_name ]",
                    "C = " + country, "ST = " + state, "L = " + locality, "O = " + organization, "OU = " + orgUnit, "CN = " + commonName });
            }
            else
            {
                lines.AddRange(new[] { "[ ca ]", "default_ca = CA_default", "", "[ CA_default ]", "dir = " + caDirectory,
                    "certificate = " + caDirectory + "\\\\cacert.pem", "private_key = " + caDirectory + "\\\\private\\\\cakey.pem",
                    "default_days = " + daysTillExpire, "years_to_renew = " + yearsToRenew, "default_keyfile = " + privateKeyFile, "request_file = " + requestFile });
            }
            File.WriteAllLines(_path, lines);
        }

        /// <summary>The "key = value" lines of a .cnf file, OpenSSL's backslash escapes undone.</summary>
        internal static Dictionary<string, string> Read(string path)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.TrimStart().StartsWith("#"))
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim().Replace("\\\\", "\\");
            }
            return values;
        }
    }

    /// <summary>The OpenSSL operations; each returns 1 on success and 0 on failure.</summary>
    public static class CertificateLibrary
    {
        private static readonly SecureRandom Random = new SecureRandom();

        public static void Initialize(int flags)
        {
        }

        public static int NewRequest(string requestConfigFile, string inKeyFile, string keyFilePassword, string keyPassword, string signatureAlgorithm)
        {
            return Try(() =>
            {
                var config = OpenSSLConfig.Read(requestConfigFile);
                AsymmetricCipherKeyPair keys;
                if (string.IsNullOrEmpty(inKeyFile))
                {
                    var generator = new RsaKeyPairGenerator();
                    generator.Init(new KeyGenerationParameters(Random, int.Parse(config["default_bits"])));
                    keys = generator.GenerateKeyPair();
                }
                else
                {
                    keys = (AsymmetricCipherKeyPair)ReadPem(inKeyFile, keyFilePassword);
                }
                var subject = new X509Name(new[] { X509Name.C, X509Name.ST, X509Name.L, X509Name.O, X509Name.OU, X509Name.CN },
                    new[] { config["C"], config["ST"], config["L"], config["O"], config["OU"], config["CN"] });
                var request = new Pkcs10CertificationRequest(new Asn1SignatureFactory(Algorithm(signatureAlgorithm), keys.Private), subject, keys.Public, null);
                WritePem(config["default_keyfile"], keys.Private, keyPassword);
                WritePem(config["request_file"], request, null);
            });
        }

        public static int CreateCertificate(string certificateConfigFile, string keyFilePassword, string inKeyFile, string inCertFile,
            string requestInFile, bool selfSignedExtensions, string keyPassword, string signatureAlgorithm)
        {
            return Try(() =>
            {
                var config = OpenSSLConfig.Read(certificateConfigFile);
                var request = (Pkcs10CertificationRequest)ReadPem(string.IsNullOrEmpty(requestInFile) ? config["request_file"] : requestInFile, null);
                string keyFile = string.IsNullOrEmpty(inKeyFile) ? config["default_keyfile"] : inKeyFile;
                var keys = (AsymmetricCipherKeyPair)ReadPem(keyFile, string.IsNullOrEmpty(keyFilePassword) ? keyPassword : keyFilePassword);
                var subject = request.GetCertificationRequestInfo().Subject;
                AsymmetricKeyParameter publicKey = request.GetPublicKey();

                var generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.Two.Pow(63), Random));
                generator.SetIssuerDN(subject);
                generator.SetSubjectDN(subject);
                generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
                generator.SetNotAfter(DateTime.UtcNow.AddDays(long.Parse(config["default_days"])));
                generator.SetPublicKey(publicKey);
                if (selfSignedExtensions)
                {
                    generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                    generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(publicKey));
                    generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign));
                    generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
                }
                var certificate = generator.Generate(new Asn1SignatureFactory(Algorithm(signatureAlgorithm), keys.Private));
                WritePem(config["certificate"], certificate, null);
                WritePem(config["private_key"], keys.Private, keyPassword);
            });
        }

        public static int ExportToPKCS12File(string certificateFile, string keyFile, string pkcs12File, string keyPassword, string pkcs12Password)
        {
            return Try(() =>
            {
                var certificate = (Org.BouncyCastle.X509.X509Certificate)ReadPem(certificateFile, null);
                var keys = (AsymmetricCipherKeyPair)ReadPem(keyFile, keyPassword);
                var store = new Pkcs12StoreBuilder().Build();
                string alias = certificate.SubjectDN.ToString();
                store.SetKeyEntry(alias, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
                using (var stream = File.Create(Native(pkcs12File)))
                {
                    store.Save(stream, pkcs12Password.ToCharArray(), Random);
                }
            });
        }

        private static int Try(Action operation)
        {
            try
            {
                operation();
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                return 0;
            }
        }

        /// <summary>"sha256" becomes SHA256WITHRSA; a full algorithm name is kept.</summary>
        private static string Algorithm(string signatureAlgorithm)
        {
            string name = signatureAlgorithm.ToUpperInvariant().Replace("-", "");
            return name.Contains("WITH") ? name : name + "WITHRSA";
        }

        private static string Native(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private sealed class Password : IPasswordFinder
        {
            private readonly string _password;

            public Password(string password)
            {
                _password = password;
            }

            public char[] GetPassword()
            {
                return _password.ToCharArray();
            }
        }

        private static object ReadPem(string path, string password)
        {
            using (var reader = File.OpenText(Native(path)))
            {
                return new PemReader(reader, string.IsNullOrEmpty(password) ? null : new Password(password)).ReadObject();
            }
        }

        private static void WritePem(string path, object value, string password)
        {
            path = Native(path);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var writer = File.CreateText(path))
            {
                var pem = new PemWriter(writer);
                if (string.IsNullOrEmpty(password))
                    pem.WriteObject(value);
                else
                    pem.WriteObject(value, "AES-256-CBC", password.ToCharArray(), Random);
            }
        }
    }

    public static class CertificateOperations
    {
        /// <summary>The days from today to the same date the given number of years on, leap days counted.</summary>
        public static long DaysFromYearsNow(ushort years)
        {
            return (long)(DateTime.Today.AddYears(years) - DateTime.Today).TotalDays;
        }

        /// <summary>
        /// Windows deletes the CAPI key container behind a certificate context here. That store is a
        /// host this machine lacks (Mono keeps no such container for a removed certificate): nothing is done.
        /// </summary>
        public static void DeletePrivateKeyContainer(IntPtr certificateContext, bool silent)
        {
        }
    }
}
