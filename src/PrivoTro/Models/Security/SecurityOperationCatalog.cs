/*
 * Groups the operation kinds under their categories in one static table. It answers which kinds a
 * category offers and which of them comes first, which category owns a kind, and which kinds
 * belong to several file-related or input-related sets. Each of the 24 kinds appears in exactly
 * one category list, so GetCategory finds a single owner whatever order the dictionary enumerates
 * in. Unknown inputs fall back consistently: an unlisted category yields only EncryptText, and an
 * unlisted kind yields SymmetricEncryption, the category that owns EncryptText.
 */
namespace PrivoTro.Models.Security;

public static class SecurityOperationCatalog
{
    /// <summary>
    /// Every list is non-empty, which GetDefault relies on when it reads element 0. The order
    /// written here is the order Get returns to callers.
    /// </summary>
    private static readonly IReadOnlyDictionary<SecurityOperationCategory, IReadOnlyList<SecurityOperationKind>> Operations =
        new Dictionary<SecurityOperationCategory, IReadOnlyList<SecurityOperationKind>>
        {
            [SecurityOperationCategory.SymmetricEncryption] =
            [
                SecurityOperationKind.EncryptText,
                SecurityOperationKind.DecryptText,
                SecurityOperationKind.EncryptFile,
                SecurityOperationKind.DecryptFile
            ],
            [SecurityOperationCategory.AsymmetricKeys] =
            [
                SecurityOperationKind.GenerateKeys,
                SecurityOperationKind.ImportKey,
                SecurityOperationKind.ExportKey
            ],
            [SecurityOperationCategory.Hash] =
            [
                SecurityOperationKind.GenerateHash,
                SecurityOperationKind.VerifyHash,
                SecurityOperationKind.CompareFiles
            ],
            [SecurityOperationCategory.Authentication] =
            [
                SecurityOperationKind.GenerateMac,
                SecurityOperationKind.VerifyMac
            ],
            [SecurityOperationCategory.SecOc] =
            [
                SecurityOperationKind.SecOcProtect,
                SecurityOperationKind.SecOcVerify
            ],
            [SecurityOperationCategory.EndToEnd] =
            [
                SecurityOperationKind.E2EProtect,
                SecurityOperationKind.E2EVerify
            ],
            [SecurityOperationCategory.Crc] =
            [
                SecurityOperationKind.ComputeCrc
            ],
            [SecurityOperationCategory.Compression] =
            [
                SecurityOperationKind.CompressFile,
                SecurityOperationKind.DecompressFile,
                SecurityOperationKind.CompareCompressionRatio,
                SecurityOperationKind.GeneratePatch,
                SecurityOperationKind.ApplyPatch,
                SecurityOperationKind.VerifyPatchIntegrity
            ],
            [SecurityOperationCategory.SecurityAccessDll] =
            [
                SecurityOperationKind.GenerateSecurityAccessDll
            ]
        };

    /// <summary>
    /// Returns the stored list itself. For a value with no entry, such as
    /// (SecurityOperationCategory)99, it builds a new one-element list holding EncryptText.
    /// </summary>
    public static IReadOnlyList<SecurityOperationKind> Get(SecurityOperationCategory category) =>
        Operations.TryGetValue(category, out var values)
            ? values
            : [SecurityOperationKind.EncryptText];

    /// <summary>
    /// Index 0 always exists because every table entry and the fallback list hold at least one
    /// kind. For example, Compression yields CompressFile and Crc yields ComputeCrc.
    /// </summary>
    public static SecurityOperationKind GetDefault(SecurityOperationCategory category) =>
        Get(category)[0];

    /// <summary>
    /// Scans each category's list in turn. If a kind were listed twice, the result would be
    /// whichever category the dictionary enumerates first.
    /// </summary>
    public static SecurityOperationCategory GetCategory(SecurityOperationKind kind)
    {
        foreach (var item in Operations)
        {
            if (item.Value.Contains(kind))
            {
                return item.Key;
            }
        }

        return SecurityOperationCategory.SymmetricEncryption;
    }

    /// <summary>
    /// True for the nine kinds that work on files. Every kind accepted by IsSecondaryFileOperation
    /// is also accepted here.
    /// </summary>
    public static bool IsFileOperation(SecurityOperationKind kind) => kind is
        SecurityOperationKind.EncryptFile or
        SecurityOperationKind.DecryptFile or
        SecurityOperationKind.CompareFiles or
        SecurityOperationKind.CompressFile or
        SecurityOperationKind.DecompressFile or
        SecurityOperationKind.CompareCompressionRatio or
        SecurityOperationKind.GeneratePatch or
        SecurityOperationKind.ApplyPatch or
        SecurityOperationKind.VerifyPatchIntegrity;

    public static bool IsSecondaryFileOperation(SecurityOperationKind kind) => kind is
        SecurityOperationKind.CompareFiles or
        SecurityOperationKind.GeneratePatch or
        SecurityOperationKind.ApplyPatch or
        SecurityOperationKind.VerifyPatchIntegrity;

    /// <summary>
    /// This set is separate from IsFileOperation: it includes EncryptFile and
    /// GenerateSecurityAccessDll but excludes CompareCompressionRatio and VerifyPatchIntegrity, so
    /// each helper must be checked on its own.
    /// </summary>
    public static bool RequiresCompressionInputs(SecurityOperationKind kind) => kind is
        SecurityOperationKind.EncryptFile or
        SecurityOperationKind.DecryptFile or
        SecurityOperationKind.CompressFile or
        SecurityOperationKind.DecompressFile or
        SecurityOperationKind.GeneratePatch or
        SecurityOperationKind.ApplyPatch or
        SecurityOperationKind.GenerateSecurityAccessDll;

    /// <summary>
    /// Covers nine kinds across four categories: all four symmetric encryption kinds, both MAC
    /// kinds, ExportKey and both SecOc kinds.
    /// </summary>
    public static bool UsesExpectedValue(SecurityOperationKind kind) => kind is
        SecurityOperationKind.EncryptText or
        SecurityOperationKind.DecryptText or
        SecurityOperationKind.EncryptFile or
        SecurityOperationKind.DecryptFile or
        SecurityOperationKind.GenerateMac or
        SecurityOperationKind.VerifyMac or
        SecurityOperationKind.ExportKey or
        SecurityOperationKind.SecOcProtect or
        SecurityOperationKind.SecOcVerify;
}
