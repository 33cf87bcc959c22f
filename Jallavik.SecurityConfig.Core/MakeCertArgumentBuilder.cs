/*
 * Builds one MakeCert command line from a MakeCertArgument, adding each option only when its
 * property is set, in a fixed order that puts the positional file name between -sv and -a.
 * GenerateArgument sends every piece through three AppendToBuilder overloads. Two of them join a
 * switch and its value with a space, one of those optionally quoting the value. The third appends
 * the finished piece, preceded by a single space unless the builder is still empty. Quoted values
 * have all double quotes removed before wrapping, so an embedded quote cannot end the quoted value
 * early.
 */
namespace Jallavik.SecurityConfig.Core
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// MakeCert.exe Manageability Helpers
    /// </summary>
    public static class MakeCertArgumentBuilder
    {
        /// <summary>
        /// Generates argument to be passed into the MakeCert tool.
        /// </summary>
        /// <param name="argument">MakeCertArgument</param>
        /// <returns>complete syntax of the command line.</returns>
        public static string GenerateArgument(MakeCertArgument argument)
        {
            // A null argument gives an empty command line instead of an exception.
            if (argument == null)
            {
                return string.Empty;
            }

            StringBuilder argumentBuilder = new StringBuilder();

            // Only presence is tested, so -r is emitted whenever the property is non-null,
            // whatever value it holds; -pe below works the same way.
            if (argument.CreateSelfSignedCertificate != null)
            {
                AppendToBuilder(argumentBuilder, MakeCertConstants.CreateSelfSignedCertificate, false);
            }
                        
            ////Subject certificate 
            if (!string.IsNullOrEmpty(argument.SubjectCertificateName))
            {
                // The format constant is "-n CN={0}", so the name web01 gives -n CN=web01; the
                // name is inserted unquoted and unchanged.
                AppendToBuilder(argumentBuilder, string.Format(MakeCertConstants.SubjectCertificateName, argument.SubjectCertificateName), false);
            }

            //// Validity period start date
            if (argument.ValidityPeriodStart != null)
            {
                // The date uses month-first digits with "/", whatever the current culture's date
                // separator, e.g. "01/31/2024".
                AppendToBuilder(argumentBuilder, MakeCertConstants.ValidityPeriodStart, argument.ValidityPeriodStart.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            }

            //// Validity period end date
            if (argument.ValidityPeriodEnd != null)
            {
                AppendToBuilder(argumentBuilder, MakeCertConstants.ValidityPeriodEnd, argument.ValidityPeriodEnd.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            }

            //// Subject key type
            if (argument.SubjectKeyType != null)
            {
                // The key type is written as its underlying integer through the unquoted overload,
                // so the number, not a member name, follows -sky.
                AppendToBuilder(argumentBuilder, MakeCertConstants.SubjectKeyType, (int)argument.SubjectKeyType);
            }

            //// PVK file to be used while create the subject certificate.
            if (!string.IsNullOrEmpty(argument.SubjectPrivateKeyFile))
            {
                // The path is quoted after its own quotes are stripped, e.g. C:\My Keys\a.pvk
                // becomes -sv "C:\My Keys\a.pvk".
                AppendToBuilder(argumentBuilder, MakeCertConstants.SubjectPrivateKeyFile, argument.SubjectPrivateKeyFile, true);
            }

            //// File name of the certificate.
            if (!string.IsNullOrEmpty(argument.FileName))
            {
                // The certificate file name has no switch; the quoting overload strips quotes and
                // wraps it, e.g. out.cer becomes "out.cer" in the command line.
                AppendToBuilder(argumentBuilder, argument.FileName, true);
            }

            //// Signature Algorithm Value - md5 or sha1
            if (argument.SignatureAlgorithmValue != null)
            {
                // The algorithm value is written in its ToString form after -a, without quotes.
                AppendToBuilder(argumentBuilder, MakeCertConstants.SignatureAlgorithm, argument.SignatureAlgorithmValue.Value, false);
            }

            //// Mark the private key as exportable.
            if (argument.MarkPrivateKeyExportable != null)
            {
                AppendToBuilder(argumentBuilder, MakeCertConstants.MarkPrivateKeyExportable, false);
            }
            
            //// Subject certificate store location.
            if (argument.SubjectCertificateStoreLocation != null)
            {
                AppendToBuilder(argumentBuilder, MakeCertConstants.SubjectCertificateStoreLocation, argument.SubjectCertificateStoreLocation.Value, false);
            }

            //// Key length in bits.
            if (argument.GeneratedKeyLengthInBits != null)
            {
                // A length of 2048 gives -len 2048.
                AppendToBuilder(argumentBuilder, MakeCertConstants.GeneratedKeyLengthInBits, argument.GeneratedKeyLengthInBits.Value, false);
            }

            // With only the self-signed flag and the name web01 set, the result is -r -n CN=web01.
            return argumentBuilder.ToString();
        }

        private static void AppendToBuilder(StringBuilder argumentBuilder, string valuekey, object value, bool valueInQuotes)
        {
            if (valueInQuotes == true)
            {
                // Only the value is stripped and quoted, and the joined piece is passed on with
                // false, so the last overload adds just the separator and leaves the key
                // untouched.
                AppendToBuilder(argumentBuilder, valuekey + @" " + @"""" + value.ToString().Replace(@"""", string.Empty) + @"""", false);
            }
            else
            {
                AppendToBuilder(argumentBuilder, valuekey + @" " + value, false);
            }
        }

        /// <summary>
        /// Same as the unquoted branch above; used for the dates and the key type.
        /// </summary>
        private static void AppendToBuilder(StringBuilder argumentBuilder, string valuekey, object value)
        {
            AppendToBuilder(argumentBuilder, valuekey + @" " + value.ToString(), false);
        }

        private static void AppendToBuilder(StringBuilder argumentBuilder, string appendedValue, bool valueInQuotes)
        {
            if (valueInQuotes == true && appendedValue != null)
            {
                appendedValue = appendedValue.Replace(@"""", string.Empty);
            }

            // The first piece gets no leading space; each later piece is preceded by one space.
            if (argumentBuilder.Length == 0)
            {
                if (valueInQuotes == true)
                {
                    argumentBuilder.Append(@"""" + appendedValue + @"""");
                }
                else
                {
                    argumentBuilder.Append(appendedValue);
                }
            }
            else
            {
                if (valueInQuotes == true)
                {
                    argumentBuilder.Append(@" " + @"""" + appendedValue + @"""");
                }
                else
                {
                    argumentBuilder.Append(@" " + appendedValue);
                }
            }
        }
    }
}
