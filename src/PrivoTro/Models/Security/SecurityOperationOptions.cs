/*
 * Holds every setting a security operation can need in one mutable object whose properties start
 * with usable defaults, so a caller sets only the fields a given operation reads. Strings start
 * empty rather than null. Category and Operation keep their zero values, SymmetricEncryption and
 * EncryptText, which match the catalog's fallbacks.
 */
namespace PrivoTro.Models.Security;

public sealed class SecurityOperationOptions
{
    public SecurityOperationCategory Category { get; set; }
    public SecurityOperationKind Operation { get; set; }
    public AesKeySize AesKeySize { get; set; } = AesKeySize.Aes256;
    public AesCipherMode AesMode { get; set; } = AesCipherMode.Cbc;
    public string InputText { get; set; } = string.Empty;
    public string KeyMaterial { get; set; } = string.Empty;
    public string IvOrNonce { get; set; } = string.Empty;
    public string AdditionalData { get; set; } = string.Empty;
    public string ExpectedValue { get; set; } = string.Empty;
    public string InputFilePath { get; set; } = string.Empty;
    public string SecondaryFilePath { get; set; } = string.Empty;
    public string OutputFolder { get; set; } = string.Empty;
    public AsymmetricAlgorithmKind AsymmetricAlgorithm { get; set; } = AsymmetricAlgorithmKind.Rsa;
    public RsaKeySize RsaKeySize { get; set; } = RsaKeySize.Rsa2048;
    public EcdsaCurve EcdsaCurve { get; set; } = EcdsaCurve.Secp256r1;
    public MacAlgorithmKind MacAlgorithm { get; set; } = MacAlgorithmKind.HmacSha256;
    public HashAlgorithmKind HashAlgorithm { get; set; } = HashAlgorithmKind.Sha256;
    public HmacAlgorithmKind HmacAlgorithm { get; set; } = HmacAlgorithmKind.HmacSha256;
    public CmacAlgorithmKind CmacAlgorithm { get; set; } = CmacAlgorithmKind.AesCmac128;
    /// <summary>
    /// Starts at 64 bits. SecOcFreshnessCounter below has no initializer, so it starts at 0.
    /// </summary>
    public int SecOcMacTruncationBits { get; set; } = 64;
    public int SecOcFreshnessCounter { get; set; }
    public E2EProfileKind E2EProfile { get; set; } = E2EProfileKind.Profile1;
    public CrcKind CrcAlgorithm { get; set; } = CrcKind.Crc32;
    public CompressionAlgorithm CompressionAlgorithm { get; set; } = CompressionAlgorithm.Lz4;
    public KeyExportFormat KeyFormat { get; set; } = KeyExportFormat.Pem;
    public SecurityAccessAlgorithm SecurityAccessAlgorithm { get; set; } = SecurityAccessAlgorithm.Aes256;
    /// <summary>
    /// The level and the maximum level both start at 1, so the two are equal on a fresh instance.
    /// </summary>
    public int SecurityAccessLevel { get; set; } = 1;
    public int SecurityAccessMaxLevel { get; set; } = 1;
    public bool GenerateCppDll { get; set; } = true;
    public bool GenerateCSharpDll { get; set; } = true;
    public bool ExportDocumentation { get; set; } = true;
    public string CustomOemAlgorithmName { get; set; } = string.Empty;

    /// <summary>
    /// MemberwiseClone makes a shallow copy. Every property is an enum, int, bool or immutable
    /// string, so changing the copy never affects the original.
    /// </summary>
    public SecurityOperationOptions Clone() => (SecurityOperationOptions)MemberwiseClone();
}
