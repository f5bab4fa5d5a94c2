/*
 * Declares info, debug and error logging, where errors may carry an exception.
 */
namespace PrineTec.Auth.Abstractions;

public interface IAuthLogger
{
    void Info(string message);
    void Debug(string message);
    void Error(string message, Exception? exception = null);
}
