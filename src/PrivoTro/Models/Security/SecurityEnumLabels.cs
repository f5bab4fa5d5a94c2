/*
 * Turns each security-related enum value into display text by returning a string property of
 * EvOperationWindowStrings, with one Get overload per enum type so the compiler picks the mapping
 * from the argument's static type. Every switch ends in a discard arm that returns the value's own
 * ToString, so a value with no named arm, such as one cast from an out-of-range integer, still
 * yields text instead of throwing. The class holds no state and the overloads do not call one
 * another. SecurityOperationStatus, HmacAlgorithmKind and CmacAlgorithmKind have no overload here.
 */
using PrivoTro.Resources;

namespace PrivoTro.Models.Security;

public static class SecurityEnumLabels
{
    /// <summary>
    /// Maps each of the nine categories to its label. Their members are numbered 0 to 8 implicitly,
    /// so an undefined value such as (SecurityOperationCategory)42 reaches the discard arm and
    /// returns "42".
    /// </summary>
    public static string Get(SecurityOperationCategory value) => value switch
    {
        SecurityOperationCategory.SymmetricEncryption => EvOperationWindowStrings.SymmetricEncryption,
        SecurityOperationCategory.AsymmetricKeys => EvOperationWindowStrings.AsymmetricKeys,
        SecurityOperationCategory.Hash => EvOperationWindowStrings.Hash,
        SecurityOperationCategory.Authentication => EvOperationWindowStrings.Authentication,
        SecurityOperationCategory.SecOc => EvOperationWindowStrings.SecOc,
        SecurityOperationCategory.EndToEnd => EvOperationWindowStrings.EndToEnd,
        SecurityOperationCategory.Crc => EvOperationWindowStrings.Crc,
        SecurityOperationCategory.Compression => EvOperationWindowStrings.Compression,
        SecurityOperationCategory.SecurityAccessDll => EvOperationWindowStrings.SecurityAccessDll,
        _ => value.ToString()
    };

    /// <summary>
    /// Covers all 24 operation kinds with the EvOp-prefixed resource properties. A kind added to
    /// SecurityOperationKind without an arm here would show its member name instead of a resource
    /// string.
    /// </summary>
    public static string Get(SecurityOperationKind value) => value switch
    {
        SecurityOperationKind.EncryptText => EvOperationWindowStrings.EvOpEncryptText,
        SecurityOperationKind.DecryptText => EvOperationWindowStrings.EvOpDecryptText,
        SecurityOperationKind.EncryptFile => EvOperationWindowStrings.EvOpEncryptFile,
        SecurityOperationKind.DecryptFile => EvOperationWindowStrings.EvOpDecryptFile,
        SecurityOperationKind.GenerateHash => EvOperationWindowStrings.EvOpGenerateHash,
        SecurityOperationKind.VerifyHash => EvOperationWindowStrings.EvOpVerifyHash,
        SecurityOperationKind.CompareFiles => EvOperationWindowStrings.EvOpCompareFiles,
        SecurityOperationKind.GenerateMac => EvOperationWindowStrings.EvOpGenerateMac,
        SecurityOperationKind.VerifyMac => EvOperationWindowStrings.EvOpVerifyMac,
        SecurityOperationKind.GenerateKeys => EvOperationWindowStrings.EvOpGenerateKeys,
        SecurityOperationKind.ImportKey => EvOperationWindowStrings.EvOpImportKey,
        SecurityOperationKind.ExportKey => EvOperationWindowStrings.EvOpExportKey,
        SecurityOperationKind.SecOcProtect => EvOperationWindowStrings.EvOpSecOcProtect,
        SecurityOperationKind.SecOcVerify => EvOperationWindowStrings.EvOpSecOcVerify,
        SecurityOperationKind.E2EProtect => EvOperationWindowStrings.EvOpE2EProtect,
        SecurityOperationKind.E2EVerify => EvOperationWindowStrings.EvOpE2EVerify,
        SecurityOperationKind.ComputeCrc => EvOperationWindowStrings.EvOpComputeCrc,
        SecurityOperationKind.CompressFile => EvOperationWindowStrings.EvOpCompressFile,
        SecurityOperationKind.DecompressFile => EvOperationWindowStrings.EvOpDecompressFile,
        SecurityOperationKind.CompareCompressionRatio => EvOperationWindowStrings.EvOpCompareCompressionRatio,
        SecurityOperationKind.GeneratePatch => EvOperationWindowStrings.EvOpGeneratePatch,
        SecurityOperationKind.ApplyPatch => EvOperationWindowStrings.EvOpApplyPatch,
        SecurityOperationKind.VerifyPatchIntegrity => EvOperationWindowStrings.EvOpVerifyPatchIntegrity,
        SecurityOperationKind.GenerateSecurityAccessDll => EvOperationWindowStrings.EvOpGenerateSecurityAccessDll,
        _ => value.ToString()
    };

    /// <summary>
    /// AesKeySize members carry their bit counts as values, so the fallback prints a number:
    /// (AesKeySize)512 yields "512". AesKeySize.Aes128 yields the Aes128 resource string, not
    /// "128".
    /// </summary>
    public static string Get(AesKeySize value) => value switch
    {
        AesKeySize.Aes128 => EvOperationWindowStrings.Aes128,
        AesKeySize.Aes192 => EvOperationWindowStrings.Aes192,
        AesKeySize.Aes256 => EvOperationWindowStrings.Aes256,
        _ => value.ToString()
    };

    /// <summary>
    /// Each of the four modes has its own resource entry, so the fallback is reached only for
    /// values cast into the enum that match no member.
    /// </summary>
    public static string Get(AesCipherMode value) => value switch
    {
        AesCipherMode.Ecb => EvOperationWindowStrings.Ecb,
        AesCipherMode.Cbc => EvOperationWindowStrings.Cbc,
        AesCipherMode.Ctr => EvOperationWindowStrings.Ctr,
        AesCipherMode.Gcm => EvOperationWindowStrings.Gcm,
        _ => value.ToString()
    };

    /// <summary>
    /// Rsa, Ecdsa and Ecdh each map to a resource property of the same name. An unlisted value
    /// falls back to its numeric text; for example, (AsymmetricAlgorithmKind)3 gives "3".
    /// </summary>
    public static string Get(AsymmetricAlgorithmKind value) => value switch
    {
        AsymmetricAlgorithmKind.Rsa => EvOperationWindowStrings.Rsa,
        AsymmetricAlgorithmKind.Ecdsa => EvOperationWindowStrings.Ecdsa,
        AsymmetricAlgorithmKind.Ecdh => EvOperationWindowStrings.Ecdh,
        _ => value.ToString()
    };

    /// <summary>
    /// RsaKeySize values equal the numbers in their names (2048, 3072, 4096), so an undefined value
    /// such as (RsaKeySize)1024 prints "1024" through the fallback.
    /// </summary>
    public static string Get(RsaKeySize value) => value switch
    {
        RsaKeySize.Rsa2048 => EvOperationWindowStrings.Rsa2048,
        RsaKeySize.Rsa3072 => EvOperationWindowStrings.Rsa3072,
        RsaKeySize.Rsa4096 => EvOperationWindowStrings.Rsa4096,
        _ => value.ToString()
    };

    /// <summary>
    /// The two curves have the implicit values 0 and 1, so fallback text for any other value is a
    /// bare index with no size in it.
    /// </summary>
    public static string Get(EcdsaCurve value) => value switch
    {
        EcdsaCurve.Secp256r1 => EvOperationWindowStrings.Secp256r1,
        EcdsaCurve.Secp384r1 => EvOperationWindowStrings.Secp384r1,
        _ => value.ToString()
    };

    /// <summary>
    /// Returns the label for the two export formats. (KeyExportFormat)2 falls through to "2".
    /// </summary>
    public static string Get(KeyExportFormat value) => value switch
    {
        KeyExportFormat.Pem => EvOperationWindowStrings.Pem,
        KeyExportFormat.Der => EvOperationWindowStrings.Der,
        _ => value.ToString()
    };

    /// <summary>
    /// The Sha256 resource entry is also returned by the SecurityAccessAlgorithm overload below, so
    /// changing that string changes both labels.
    /// </summary>
    public static string Get(HashAlgorithmKind value) => value switch
    {
        HashAlgorithmKind.Sha256 => EvOperationWindowStrings.Sha256,
        HashAlgorithmKind.Sha384 => EvOperationWindowStrings.Sha384,
        HashAlgorithmKind.Sha512 => EvOperationWindowStrings.Sha512,
        _ => value.ToString()
    };

    /// <summary>
    /// The HmacSha256 entry is shared with SecurityAccessAlgorithm.HmacSha256. The two AES-CMAC
    /// kinds have entries of their own.
    /// </summary>
    public static string Get(MacAlgorithmKind value) => value switch
    {
        MacAlgorithmKind.HmacSha256 => EvOperationWindowStrings.HmacSha256,
        MacAlgorithmKind.HmacSha384 => EvOperationWindowStrings.HmacSha384,
        MacAlgorithmKind.AesCmac128 => EvOperationWindowStrings.AesCmac128,
        MacAlgorithmKind.AesCmac256 => EvOperationWindowStrings.AesCmac256,
        _ => value.ToString()
    };

    /// <summary>
    /// The four CRC members have the values 0 to 3, not their bit widths, so fallback text for an
    /// undefined value is only an index.
    /// </summary>
    public static string Get(CrcKind value) => value switch
    {
        CrcKind.Crc8 => EvOperationWindowStrings.Crc8,
        CrcKind.Crc16 => EvOperationWindowStrings.Crc16,
        CrcKind.Crc32 => EvOperationWindowStrings.Crc32,
        CrcKind.Crc64 => EvOperationWindowStrings.Crc64,
        _ => value.ToString()
    };

    /// <summary>
    /// Two profiles. (E2EProfileKind)2, or any other undefined value, yields its number.
    /// </summary>
    public static string Get(E2EProfileKind value) => value switch
    {
        E2EProfileKind.Profile1 => EvOperationWindowStrings.Profile1,
        E2EProfileKind.Profile2 => EvOperationWindowStrings.Profile2,
        _ => value.ToString()
    };

    /// <summary>
    /// Five compression kinds, HDiffPatch among them. An undefined value returns its integer text.
    /// </summary>
    public static string Get(CompressionAlgorithm value) => value switch
    {
        CompressionAlgorithm.Lz4 => EvOperationWindowStrings.Lz4,
        CompressionAlgorithm.Lzss => EvOperationWindowStrings.Lzss,
        CompressionAlgorithm.Heatshrink => EvOperationWindowStrings.Heatshrink,
        CompressionAlgorithm.Rle => EvOperationWindowStrings.Rle,
        CompressionAlgorithm.HDiffPatch => EvOperationWindowStrings.HDiffPatch,
        _ => value.ToString()
    };

    /// <summary>
    /// Most members reuse resource entries from other overloads: Aes128 and Aes256 use the AES
    /// key-size labels, HmacSha256 the MAC label and Sha256 the hash label. As a result,
    /// SecurityAccessAlgorithm.Aes128 and AesKeySize.Aes128 display identically. Only Cmac and
    /// CustomOem use entries of their own.
    /// </summary>
    public static string Get(SecurityAccessAlgorithm value) => value switch
    {
        SecurityAccessAlgorithm.Aes128 => EvOperationWindowStrings.Aes128,
        SecurityAccessAlgorithm.Aes256 => EvOperationWindowStrings.Aes256,
        SecurityAccessAlgorithm.HmacSha256 => EvOperationWindowStrings.HmacSha256,
        SecurityAccessAlgorithm.Sha256 => EvOperationWindowStrings.Sha256,
        SecurityAccessAlgorithm.Cmac => EvOperationWindowStrings.Cmac,
        SecurityAccessAlgorithm.CustomOem => EvOperationWindowStrings.CustomOem,
        _ => value.ToString()
    };
}
