using System.Text;
using System.Text.Json;
using PrineTec.Auth.CustomSoftwareRequest;

namespace PrineTec.Auth.Services;

/// <summary>
/// HTTP client of the sign-in service: each call posts a JSON body to one route under the base URL
/// from the settings and reads the JSON answer. Transport and format errors are thrown to the
/// caller.
/// </summary>
public sealed class AuthApiClient : IAuthRemoteService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IAuthAppConfiguration _configuration;
    private readonly HttpClient _http;

    public AuthApiClient(IAuthAppConfiguration configuration, HttpClient? http = null)
    {
        _configuration = configuration;
        _http = http ?? new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    }

    /// <summary>
    /// Read on every call, so a changed setting applies at once. The service connection URL comes
    /// first; the sign-in settings' URL is the fallback when it is blank.
    /// </summary>
    public string BaseUrl => AuthEndpointResolver.Resolve(_configuration.Service.ServiceBaseUrl, _configuration.Auth.ServiceBaseUrl);

    public async Task<SendCodeResult> SendCodeAsync(string name, string email, string company, CancellationToken cancellationToken = default) =>
        (await PostAsync<SendCodeResult>("/api/auth/send-code", new { name, email, company }, cancellationToken).ConfigureAwait(false)).Answer;

    /// <summary>
    /// RetryAfterSeconds is the wait the service asks for (HTTP Retry-After) before the next code
    /// may be verified; 0 when it asks for none.
    /// </summary>
    public async Task<(AuthActionResult Result, int RetryAfterSeconds)> VerifyCodeAsync(
        string name,
        string email,
        string company,
        string code,
        CancellationToken cancellationToken = default)
    {
        var payload = new { name, email, company, code, toolName = _configuration.ToolName, toolVersion = _configuration.Version };
        var (answer, retryAfter) = await PostAsync<AuthActionResult>("/api/auth/verify", payload, cancellationToken).ConfigureAwait(false);
        return (answer, (int)Math.Ceiling(retryAfter?.TotalSeconds ?? 0));
    }

    public async Task<AuthActionResult> ValidateSessionAsync(string userName, string sessionToken, CancellationToken cancellationToken = default) =>
        (await PostAsync<AuthActionResult>("/api/auth/validate-session", new { userName, sessionToken }, cancellationToken).ConfigureAwait(false)).Answer;

    public async Task<FeedbackSubmissionResult> SubmitFeedbackAsync(
        string name,
        string email,
        string company,
        string issue,
        string description,
        CancellationToken cancellationToken = default)
    {
        var payload = new { name, email, company, issue, description, toolName = _configuration.ToolName, toolVersion = _configuration.Version };
        return (await PostAsync<FeedbackSubmissionResult>("/api/feedback", payload, cancellationToken).ConfigureAwait(false)).Answer;
    }

    public async Task<CustomSoftwareRequestSubmissionResult> SubmitCustomSoftwareRequestAsync(
        string name,
        string email,
        string company,
        string mainCategory,
        string subcategory,
        string description,
        string targetPlatform,
        string timeline,
        IReadOnlyList<CustomSoftwareAttachmentPayload> attachments,
        CancellationToken cancellationToken = default)
    {
        var payload = new
        {
            name,
            email,
            company,
            mainCategory,
            subcategory,
            description,
            targetPlatform,
            timeline,
            attachments,
            toolName = _configuration.ToolName,
            toolVersion = _configuration.Version
        };
        return (await PostAsync<CustomSoftwareRequestSubmissionResult>("/api/custom-software-requests", payload, cancellationToken).ConfigureAwait(false)).Answer;
    }

    private async Task<(T Answer, TimeSpan? RetryAfter)> PostAsync<T>(string route, object payload, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + route)
        {
            Content = new StringContent(JsonSerializer.Serialize(payload, JsonOptions), Encoding.UTF8, "application/json")
        };
        if (!string.IsNullOrWhiteSpace(_configuration.Service.ApiKey))
        {
            request.Headers.Add("X-Api-Key", _configuration.Service.ApiKey);
        }

        // Refusals come back as JSON answers too, whatever the status code, so the body is read in
        // every case; a body that is no such answer throws JsonException.
        using var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var answer = JsonSerializer.Deserialize<T>(body, JsonOptions) ?? throw new JsonException($"{route} answered {(int)response.StatusCode} without a body.");
        return (answer, response.Headers.RetryAfter?.Delta);
    }
}
