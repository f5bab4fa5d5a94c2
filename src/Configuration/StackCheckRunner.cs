/*
 * Runs the stack diagnostic and writes its text to the console. Returns 1 when the result is not
 * production ready or any exception is thrown, and 0 otherwise.
 */
using System;

namespace Configuration;

internal static class StackCheckRunner
{
    public static int RunStackCheck()
    {
        try
        {
            var result = StackDiagnostics.bfj();
            Console.Write(result.bge());
            return result.ProductionReady ? 0 : 1;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}
