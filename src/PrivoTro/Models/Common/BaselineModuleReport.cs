namespace PrivoTro.Models.Common
{
    /// <summary>
    /// Provides read-only access to baseline module configuration information, including module name, summary, and
    /// validation details.
    /// </summary>
    public sealed record BaselineModuleReport(string Module, string Summary, ConfigValidation Validation)
    {
        /// <summary>
        /// Gets a value indicating whether the component is ready to use.
        /// </summary>
        public bool IsReady => !Validation.HasErrors;
    }
}
