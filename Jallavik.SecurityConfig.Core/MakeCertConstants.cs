namespace Jallavik.SecurityConfig.Core
{
    /// <summary>
    /// Constants to be used while constructing command line.
    /// </summary>
    public static class MakeCertConstants
    {
        /// <summary>
        /// Subject's distinguished name and a pointer into an associated property defining the subject's distinguished name. The property must be an array of name-value pairs, for example: [("CN", "My Name"), ("L", "My Town"), ("S", "My State"), ("C", "US")].
        /// </summary>
        public const string SubjectCertificateName = "-n CN={0}";

        /// <summary>
        /// Permit the private key to be exported
        /// </summary>
        public const string MarkPrivateKeyExportable = "-pe";

        /// <summary>
        /// Subject's key container location
        /// </summary>
        public const string SubjectKeyContainerLocation = @"-sk";

        /// <summary>
        /// Subject's certificate store location. Loads the Local Machine certificate store instead of the Current User certificate store.
        /// </summary>
        public const string SubjectCertificateStoreLocation = "-sr";

        /// <summary>
        /// Subject's certificate store name that stores the output certificate
        /// </summary>
        public const string SubjectCertificateStoreName = @"-ss";

        /// <summary>
        /// A unique integer serial number provided by the issuer. The default is a serial number supplied by MakeCert.
        /// </summary>
        public const string SerialNumber = "-#";

        /// <summary>
        /// Signing authority's certificate file. Only required for validation and not certificate creation.
        /// </summary>
        public const string SigningAuthority = "-$";

        /// <summary>
        /// Display command syntax (basic)
        /// </summary>
        public const string DisplayCommandSyntaxBasic = "-?";

        /// <summary>
        /// Display command syntax (advanced)
        /// </summary>
        public const string DisplayCommandSyntaxAdvanced = @"-!";

        /// <summary>
        /// Signature algorithm md5 or sha 1
        /// </summary>
        public const string SignatureAlgorithm = "-a";

        /// <summary>
        /// Validity period start date in the format of MM/DD/YYYY
        /// </summary>
        public const string ValidityPeriodStart = "-b";

        /// <summary>
        /// Generate a certificate revocation list (CRL) for this CA
        /// </summary>
        public const string GenerateCertificateRevocationList = "-crl";

        /// <summary>
        /// Certificate type. These are optional, predefined certificate extension and key usage information. There is no check for correctness. Certificate Type and extensions file cannot be specified at the same time.
        /// </summary>
        public const string CertificateType = "-cy";

        /// <summary>
        /// Display a description of the subject
        /// </summary>
        public const string DisplaySubjectName = "-d";

        /// <summary>
        /// Validity period end date in the format of MM/DD/YYYY
        /// </summary>
        public const string ValidityPeriodEnd = "-e";

        /// <summary>
        /// Integer values for enhanced key usage extended properties
        /// </summary>
        public const string EnhancedKeyUsageOIDs = "-eku";

        /// <summary>
        /// Maximum height of the tree below this certificate
        /// </summary>
        public const string MaxHeightOfTreeBelow = "-h";

        /// <summary>
        /// Signing certificate's file. The default is the Subject's file name.
        /// </summary>
        public const string IssuerCertificateFile = "-ic";

        /// <summary>
        /// The private key container name for the signing authority's CryptoAPI provider
        /// </summary>
        public const string IssuerKeyContainerName = "-ik";

        /// <summary>
        /// Signing certificate's key type: Exchange or signature. The default is Exchange key.
        /// </summary>
        public const string IssuerKeyType = "-iky";

        /// <summary>
        /// The certificate common name of the signing authority
        /// </summary>
        public const string IssuerCertificateCommonName = "-in";

        /// <summary>
        /// The signing authority's CryptoAPI provider name
        /// </summary>
        public const string IssuerCryptoAPIProviderName = "-ip";

        /// <summary>
        /// Signing authority's certificate store location
        /// </summary>
        public const string IssuerCertificateStoreLocation = "-ir";

        /// <summary>
        /// The certificate store name that stores the signing authority's certificates
        /// </summary>
        public const string IssuerCertificateStoreName = "-is";

        /// <summary>
        /// Signing authority's file where the private key is stored
        /// </summary>
        public const string IssuerPrivateKeyFile = "-iv";

        /// <summary>
        /// Signing authority's crypto provider type. The default is 1 whose name is 'Microsoft Base Cryptographic Provider v1.0'.
        /// </summary>
        public const string IssuerCryptoAPIProviderType = "-iy";

        /// <summary>
        /// Embeds a URL for policy information in the certificate. Allow up to 5 embedded URLs.
        /// </summary>
        public const string PolicyInformationLink = "-l";

        /// <summary>
        /// Generated key length in bits
        /// </summary>
        public const string GeneratedKeyLengthInBits = "-len";

        /// <summary>
        /// Validity period: end month or start month + months. Only one of -e or -m should be specified.
        /// </summary>
        public const string CertificateValidityPeriodInMonths = @"-m";

        /// <summary>
        /// Netscape client authorization extension
        /// </summary>
        public const string NetscapeClientAuthorizationExtension = @"-nscp";

        /// <summary>
        /// Create a self-signed certificate
        /// </summary>
        public const string CreateSelfSignedCertificate = "-r";

        /// <summary>
        /// Subject certificate's file
        /// </summary>
        public const string SubjectCertificateFile = "-sc";

        /// <summary>
        /// Subject's key type: Exchange or signature. The default is Exchange key.
        /// </summary>
        public const string SubjectKeyType = @"-sky";

        /// <summary>
        /// Subject's CryptoAPI provider name
        /// </summary>
        public const string SubjectCryptoAPIProviderName = "-sp";

        /// <summary>
        /// File where the subject's private key is to be stored
        /// </summary>
        public const string SubjectPrivateKeyFile = "-sv";

        /// <summary>
        /// Subject's crypto provider type. The default is 1 for 'Microsoft Base Cryptographic Provider v1.0'.
        /// </summary>
        public const string SubjectCryptoAPIProviderType = "-sy";

        /// <summary>
        /// Certificate file, cab file or CTL file that must be signed
        /// </summary>
        public const string CertificateOrCrlFileToBeSigned = "-tbs";
    }
}
