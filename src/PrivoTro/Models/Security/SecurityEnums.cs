/*
 * Declares the enums that describe a security operation: its category and concrete kind, its run
 * status, and the algorithm, size, curve, format, profile and compression choices that
 * parameterize it. Most enums take implicit values from 0, so their default is their first member.
 * AesKeySize and RsaKeySize use bit counts instead, which makes default(AesKeySize) equal 0 and
 * match no member.
 */
namespace PrivoTro.Models.Security;

public enum SecurityOperationCategory
{
    SymmetricEncryption,
    AsymmetricKeys,
    Hash,
    Authentication,
    SecOc,
    EndToEnd,
    Crc,
    Compression,
    SecurityAccessDll
}

public enum SecurityOperationKind
{
    EncryptText,
    DecryptText,
    EncryptFile,
    DecryptFile,
    GenerateHash,
    VerifyHash,
    CompareFiles,
    GenerateMac,
    VerifyMac,
    GenerateKeys,
    ImportKey,
    ExportKey,
    SecOcProtect,
    SecOcVerify,
    E2EProtect,
    E2EVerify,
    ComputeCrc,
    CompressFile,
    DecompressFile,
    CompareCompressionRatio,
    GeneratePatch,
    ApplyPatch,
    VerifyPatchIntegrity,
    GenerateSecurityAccessDll
}

public enum SecurityOperationStatus
{
    Idle,
    Running,
    Completed,
    CompletedWithWarnings,
    Failed
}

/// <summary>
/// Because the values are explicit, casting an integer bit count gives the member directly:
/// (AesKeySize)192 is Aes192.
/// </summary>
public enum AesKeySize
{
    Aes128 = 128,
    Aes192 = 192,
    Aes256 = 256
}

public enum AesCipherMode
{
    Ecb,
    Cbc,
    Ctr,
    Gcm
}

public enum AsymmetricAlgorithmKind
{
    Rsa,
    Ecdsa,
    Ecdh
}

public enum RsaKeySize
{
    Rsa2048 = 2048,
    Rsa3072 = 3072,
    Rsa4096 = 4096
}

public enum EcdsaCurve
{
    Secp256r1,
    Secp384r1
}

public enum KeyExportFormat
{
    Pem,
    Der
}

public enum HashAlgorithmKind
{
    Sha256,
    Sha384,
    Sha512
}

public enum MacAlgorithmKind
{
    HmacSha256,
    HmacSha384,
    AesCmac128,
    AesCmac256
}

/// <summary>
/// HmacAlgorithmKind and CmacAlgorithmKind reuse names from MacAlgorithmKind but not its values.
/// Casting MacAlgorithmKind.AesCmac128 (value 2) to CmacAlgorithmKind gives a value no member has.
/// </summary>
public enum HmacAlgorithmKind
{
    HmacSha256,
    HmacSha384
}

public enum CmacAlgorithmKind
{
    AesCmac128,
    AesCmac256
}

public enum E2EProfileKind
{
    Profile1,
    Profile2
}

public enum CrcKind
{
    Crc8,
    Crc16,
    Crc32,
    Crc64
}

public enum CompressionAlgorithm
{
    Lz4,
    Lzss,
    Heatshrink,
    Rle,
    HDiffPatch
}

public enum SecurityAccessAlgorithm
{
    Aes128,
    Aes256,
    HmacSha256,
    Sha256,
    Cmac,
    CustomOem
}
