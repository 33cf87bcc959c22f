// Stand-in for the Windows SDK's pvk2pfx, for the arguments the SecurityConfigurator passes:
//   -pvk key.pvk [-pi password] -spc cert.cer|cert.spc -pfx out.pfx [-po password]
// It writes a PKCS#12 file with the certificate and its private key, protected by -po, else by
// the .pvk's password. Without -pi, the .pvk's password is read from the standard input (the
// real tool asks for it in a window). The work is done by Mono.Security.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using Mono.Security.Authenticode;
using Mono.Security.X509;

namespace Pvk2Pfx
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string pvkFile = null, spcFile = null, pfxFile = null, password = null, pfxPassword = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "-pvk": pvkFile = args[i + 1]; break;
                    case "-spc": spcFile = args[i + 1]; break;
                    case "-pfx": pfxFile = args[i + 1]; break;
                    case "-pi": password = args[i + 1]; break;
                    case "-po": pfxPassword = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("Unsupported option " + args[i]);
                        return 1;
                }
            }
            if (pvkFile == null || spcFile == null || pfxFile == null)
            {
                Console.Error.WriteLine("Usage: pvk2pfx -pvk key.pvk [-pi password] -spc cert.cer -pfx out.pfx");
                return 1;
            }
            if (password == null)
            {
                password = Console.In.ReadLine();
            }

            PrivateKey key;
            try
            {
                key = PrivateKey.CreateFromFile(pvkFile, password);
            }
            catch (CryptographicException)
            {
                key = new PrivateKey();
            }
            X509Certificate certificate = ReadCertificate(spcFile);
            if (key.RSA == null || certificate.RSA.ToXmlString(false) != key.RSA.ToXmlString(false))
            {
                Console.Error.WriteLine("The private key does not match the certificate, or its password is wrong.");
                return 1;
            }

            byte[] keyId = SHA1.Create().ComputeHash(certificate.RawData);
            Hashtable attributes = new Hashtable();
            attributes.Add(PKCS9.localKeyId, new ArrayList { keyId });
            PKCS12 pfx = new PKCS12();
            pfx.Password = pfxPassword ?? password;
            pfx.AddCertificate(certificate, attributes);
            pfx.AddPkcs8ShroudedKeyBag(key.RSA, attributes);
            File.WriteAllBytes(pfxFile, pfx.GetBytes());
            return 0;
        }

        /// <summary>
        /// A DER certificate, or the first certificate of a software publisher certificate (.spc).
        /// </summary>
        private static X509Certificate ReadCertificate(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            try
            {
                return new X509Certificate(data);
            }
            catch (CryptographicException)
            {
                return new SoftwarePublisherCertificate(data).Certificates[0];
            }
        }
    }
}
