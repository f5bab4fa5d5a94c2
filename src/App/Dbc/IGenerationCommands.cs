using System;

namespace App.Dbc
{
    /// <summary>
    /// The File menu's commands; MainForm sends them to the panel behind the selected tab.
    /// </summary>
    public interface IGenerationCommands
    {
        void NewConfiguration();
        void OpenFile();
        void SaveConfiguration();
        void RunCodeGeneration();
    }
}
