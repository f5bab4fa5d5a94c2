namespace PrivoTro.Models.EcuM;

/// <summary>The bus or pin a wakeup arrives on.</summary>
public enum EcuMWakeupBus
{
    Can,
    Lin,
    Ethernet,
    ExternalPin
}

/// <summary>The state a normal shutdown lands on.</summary>
public enum EcuMShutdownTarget
{
    Off,
    Sleep
}
