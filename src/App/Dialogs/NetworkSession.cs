/*
 * Keeps the current LIN network together with its status, source path and messages, and raises the
 * change event after every install, reset or load attempt. Subscribers are added and removed with
 * a lock-free compare-and-swap loop on the delegate field. Load installs an already parsed
 * network, and LoadFile parses first and records either the parser warnings or the failure. Reset
 * returns to the default network.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Configuration;
using PrivoTro.Models.Lin;

namespace App.Dialogs
{
    /// <summary>
    /// Holds the active LIN network and notifies subscribers whenever it changes.
    /// </summary>
    public sealed class NetworkSession
    {
        private readonly FileLogger _logger;
        private EventHandler? _linNetworkChanged;

        public NetworkSession(FileLogger logger)
        {
            _logger = logger;
        }

        public LinNetwork Network { get; private set; } = LinNetwork.CreateDefault();

        public NetworkStatus Status { get; private set; } = NetworkStatus.NoProject;

        public string SourcePath { get; private set; } = string.Empty;

        public IReadOnlyList<string> Messages { get; private set; } = Array.Empty<string>();

        /// <summary>
        /// Delegate.Combine builds a new invocation list, and CompareExchange retries if another
        /// thread replaced the field in between, so concurrent adds and removes are not lost.
        /// Adding the same handler twice registers it twice.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler? current;
            EventHandler? updated;
            do
            {
                current = _linNetworkChanged;
                updated = (EventHandler?)Delegate.Combine(current, handler);
            }
            while (Interlocked.CompareExchange(ref _linNetworkChanged, updated, current) != current);
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler? current;
            EventHandler? updated;
            do
            {
                current = _linNetworkChanged;
                // Delegate.Remove drops the last occurrence of the handler and leaves the list
                // unchanged if the handler is absent.
                updated = (EventHandler?)Delegate.Remove(current, handler);
            }
            while (Interlocked.CompareExchange(ref _linNetworkChanged, updated, current) != current);
        }

        /// <summary>
        /// Installs an already-parsed network and notifies subscribers. Does not touch disk.
        /// </summary>
        public void Load(LinNetwork network, string sourcePath = "")
        {
            // Null is rejected before any property changes, so a failed call leaves the session as
            // it was and raises no event.
            Network = network ?? throw new ArgumentNullException(nameof(network));
            SourcePath = sourcePath;
            Status = NetworkStatus.Ready;
            Messages = Array.Empty<string>();
            // Handlers run synchronously on the caller's thread after every property is set, so
            // they see a consistent state.
            _linNetworkChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Resets to the empty default network and notifies subscribers.</summary>
        public void Reset()
        {
            Network = LinNetwork.CreateDefault();
            SourcePath = string.Empty;
            Status = NetworkStatus.NoProject;
            Messages = Array.Empty<string>();
            _linNetworkChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Parses a LIN database file, installs it, and notifies subscribers.
        /// </summary>
        /// <returns>True on success; false if the file could not be parsed (holder is left unchanged
        /// except Status/Messages, which record the failure).</returns>
        public bool LoadFile(string path)
        {
            try
            {
                // If parsing throws, nothing below has run, so Network and SourcePath keep their
                // previous values.
                var result = new LinDatabaseParser().ParseFile(path);
                this.Network = result.Network;
                SourcePath = path;
                // Parser warnings do not fail the load; they are kept in Messages while Status is
                // Ready.
                Messages = result.Warnings;
                Status = NetworkStatus.Ready;

                _logger.Log($"LIN network loaded: {path} ({this.Network.Frames.Count} frames, {result.Warnings.Count} warnings)");
                _linNetworkChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Messages = new[] { "Could not read " + path + ": " + ex.Message };
                Status = NetworkStatus.Error;
                _logger.LogError("Failed to read '" + path + "'.", ex);
                // The event also fires on failure, so subscribers can react to the Error status
                // and message.
                _linNetworkChanged?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }
    }
}
