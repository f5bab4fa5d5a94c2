namespace PrivoTro.Models.Dcm;

/// <summary>How a security-access key is derived from the seed and the configured constant.</summary>
public enum DcmSeedKeyAlgorithm
{
    XorConstant,
    AddConstant,
    XorThenAdd
}

/// <summary>Where a DID's data comes from; ROM constants unless set otherwise.</summary>
public enum DcmDidDataSource
{
    Rom,
    NvMBlock,
    RuntimeCallback
}
