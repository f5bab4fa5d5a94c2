using System;

namespace App.Dbc
{
    public interface IGenerationCommands
    {
        void AddChanged(EventHandler handler);
        void RemoveChanged(EventHandler handler);
        /// <summary>
        /// These overloads take no handler, so implementations decide what gets registered or
        /// removed.
        /// </summary>
        void AddChanged();
        void RemoveChanged();
        void Start();
        void Stop();
        void Reset();
        void Flush();
    }
}
