// Stand-in for the Windows SDK's makecert, for the arguments the SecurityConfigurator passes:
//   -r -n "CN=name" -b MM/dd/yyyy -e MM/dd/yyyy -sky exchange|signature|1|2 [-a sha1|sha256|...]
//   [-len bits] [-pe] [-sr location] -sv key.pvk output.cer
// It writes a self-signed certificate (DER) and its private key in a .pvk file. The real tool
// asks for the .pvk's password in a window; this one reads it from its standard input. The work
// is done by Mono.Security.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using Mono.Security.Authenticode;
using Mono.Security.X509;

namespace MakeCert
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string subject = "CN=makecert", keyFile = null, outputFile = null, hash = "SHA1";
            DateTime notBefore = DateTime.Now, notAfter = new DateTime(2039, 12, 31);
            int keyType = 1, keyLength = 2048;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // -r and -pe are ignored, and the certificate is always self-signed with the
                    // issuer set to the subject, unlike makecert, which without -r signs with its
                    // default test root.
                    case "-r":
                    case "-pe":
                        break;
                    // The store location and store name are read past and dropped, so no
                    // certificate store is touched, unlike makecert, which adds the certificate to
                    // the store that -ss names.
                    case "-sr":
                    case "-ss":
                        i++;
                        break;
                    case "-n":
                        subject = args[++i];
                        break;
                    case "-b":
                        notBefore = DateTime.ParseExact(args[++i], "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        break;
                    case "-e":
                        notAfter = DateTime.ParseExact(args[++i], "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        break;
                    case "-sky":
                        string sky = args[++i].ToLowerInvariant();
                        keyType = sky == "exchange" || sky == "1" ? 1 : 2;
                        break;
                    case "-a":
                        hash = args[++i].ToUpperInvariant();
                        break;
                    case "-len":
                        keyLength = int.Parse(args[++i]);
                        break;
                    case "-sv":
                        keyFile = args[++i];
                        break;
                    default:
                        if (args[i].StartsWith("-"))
                        {
                            Console.Error.WriteLine("Unsupported option " + args[i]);
                            return 1;
                        }
                        outputFile = args[i];
                        break;
                }
            }
            if (outputFile == null || keyFile == null)
            {
                Console.Error.WriteLine("Usage: makecert -r -n CN=name -b start -e end -sky exchange -sv key.pvk output.cer");
                return 1;
            }

            string password = Console.In.ReadLine();
            RSA key = new RSACryptoServiceProvider(keyLength);
            X509CertificateBuilder builder = new X509CertificateBuilder(3);
            byte[] serial = Guid.NewGuid().ToByteArray();
            serial[0] &= 0x7F;
            builder.SerialNumber = serial;
            builder.IssuerName = subject;
            builder.SubjectName = subject;
            builder.NotBefore = notBefore;
            builder.NotAfter = notAfter;
            builder.SubjectPublicKey = key;
            builder.Hash = hash;
            File.WriteAllBytes(outputFile, builder.Sign(key));

            PrivateKey pvk = new PrivateKey();
            pvk.RSA = key;
            pvk.KeyType = keyType;
            if (string.IsNullOrEmpty(password))
            {
                pvk.Save(keyFile);
            }
            else
            {
                pvk.Save(keyFile, password);
            }
            Console.WriteLine("Succeeded");
            return 0;
        }
    }
}
