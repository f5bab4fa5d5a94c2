/*
 * Lists three failure phases: startup, runtime and fatal.
 */
using PrineTec.Auth.Abstractions;
using System.Windows.Forms;

namespace PrineTec.Auth.Startup;

public enum ApplicationFailurePhase
{
    Startup,
    Runtime,
    Fatal
}
