/*
 * Declares an internal asynchronous call that validates a user's session token, with optional
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using PrineTec.Auth.Feedback;

namespace PrineTec.Auth.Services;

internal interface IAuthRemoteService
{
    Task<AuthActionResult> ValidateSessionAsync(string userName, string sessionToken, CancellationToken cancellationToken = default);
}
