namespace PrivoTro.Models.BswM;

/// <summary>The ECU mode a BswM rule belongs to.</summary>
public enum BswMMode
{
    Startup,
    Run,
    Shutdown
}
