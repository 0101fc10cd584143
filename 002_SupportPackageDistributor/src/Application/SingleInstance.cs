using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using System.IO.Pipes;
using Serilog;

namespace SupportPackageDistributor.Application
{
    /// <summary>
    /// A named mutex decides which instance is first. A named pipe with the same name carries
    /// arguments from later instances.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class SingleInstance : IDisposable
    {
        private readonly ILogger<SingleInstance> _logger;
        private readonly Mutex? _mutex;
        private readonly string _mutexId;
        private readonly bool _ownsMutex;

        public SingleInstance(string mutexId, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<SingleInstance>();
            _mutexId = mutexId;
            LoggerFactory = loggerFactory;

            // grant permissions
            var securitySettings = new MutexSecurity();
            // Grants everyone full control of the mutex, so instances under other accounts can
            // open it.
            var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl, AccessControlType.Allow);

            securitySettings.AddAccessRule(rule);

            // Only the creator owns the mutex. _ownsMutex is false when it already existed.
            _mutex = new Mutex(true, mutexId, out _ownsMutex);
            _mutex.SetAccessControl(securitySettings);
        }

        public event EventHandler<GenericEventArgs<string>>? ArgumentsReceived;
        public bool IsFirstInstance => _ownsMutex;
        public ILoggerFactory LoggerFactory { get; }

        public void Dispose()
        {
            // Only the owner may release. ReleaseMutex throws when called by a thread that does
            // not own the mutex. Every instance closes its handle.
            if (_ownsMutex)
            {
                _mutex?.ReleaseMutex();
            }

            _mutex?.Dispose();
        }

        /// <summary>
        ///     Listens for arguments being passed from successive instances of the application via a NamedPipe.
        /// </summary>
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            // The loop never ends and serves one client at a time. All lines from a single
            // connection form one argument list.
            Task.Factory.StartNew(() =>
            {
                using var pipeServer = new NamedPipeServerStream(_mutexId);
                using var sr = new StreamReader(pipeServer);

                while (true)
                {
                    _logger.LogDebug($"Waiting for connection to receive arguments form successive (second) instances");
                    pipeServer.WaitForConnection();

                    _logger.LogDebug("Server connection established...receiving arguments");
                    var args = new List<string>();
                    while (pipeServer.IsConnected)
                    {
                        string? line;

                        // Reads until the client closes its end. The same reader is reused for
                        // every connection.
                        while ((line = sr.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }

                    // Spawn notification:
                    CallOnArgumentsReceived(args.ToArray());

                    // Disconnect to send a signal to the client.
                    pipeServer.Disconnect();
                }
            });
        }

        /// <summary>
        ///     Passes the arguments to the another process that was launched previously.
        /// </summary>
        /// <remarks>
        /// This is for the subsequent process to communicate with the first process that was launched.
        /// </remarks>
        /// <param name="arguments">The arguments array.</param>
        public void PassArgumentsToFirstInstance(string[] arguments)
        {
            NamedPipeClientStream? pipeClient = null;
            try
            {
                pipeClient = new NamedPipeClientStream(_mutexId);
                // No timeout is given, so this blocks until the first instance is listening.
                pipeClient.Connect();

                using var sw = new StreamWriter(pipeClient);
                // The StreamWriter now owns the pipe and disposes it. Nulling it stops the finally
                // block from disposing it a second time.
                pipeClient = null;
                foreach (var arg in arguments)
                {
                    sw.WriteLine(arg);
                }
            }
            finally
            {
                pipeClient?.Dispose();
            }
        }

        private void CallOnArgumentsReceived(string[]? args)
        {
            // Null args become a one-element array holding null.
            ArgumentsReceived?.Invoke(this, new GenericEventArgs<string>(args ?? new string[1]));
        }
    }
}
