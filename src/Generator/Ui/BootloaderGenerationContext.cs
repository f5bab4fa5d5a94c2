using Configuration;

namespace Generator.Ui
{
    /// <summary>
    /// The bootloader generation that the code-generation tab's status bar reports. Nothing in this
    /// program generates a bootloader yet, so there is never a result.
    /// </summary>
    internal sealed class BootloaderGenerationContext
    {
        public GeneratedOutput? LastResult { get; }
    }
}
