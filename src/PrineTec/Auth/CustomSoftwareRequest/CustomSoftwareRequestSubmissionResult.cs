using System.ComponentModel.DataAnnotations;

namespace PrineTec.Auth.CustomSoftwareRequest
{
    /// <summary>
    /// Result returned after attempting to send a custom software request.
    /// </summary>
    public sealed class CustomSoftwareRequestSubmissionResult
    {
        /// <summary>
        /// Gets a value indicating whether the request was sent successfully.
        /// </summary>
        public bool Success
        {
            // Set only at construction; defaults to false, so a result built without it reports
            // failure.
            get;
            init;
        }

        /// <summary>
        /// Gets the status or error message.
        /// </summary>
        public string Message { get; init; } = string.Empty;
    }
}
