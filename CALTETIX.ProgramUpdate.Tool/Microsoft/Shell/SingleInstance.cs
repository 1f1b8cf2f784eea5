/*
 * Keeps one instance of the application. The first launch holds a global named mutex and listens
 * on a named pipe of its own user. A later launch by the same user writes its arguments to that
 * pipe and returns; the first instance hands them to the application's
 * SignalExternalCommandLineArgs on its UI thread. A launch by another user finds the mutex held
 * but no pipe of its own user behind it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implemented by the application that receives the arguments of later launches.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        /// <summary>
        /// How long a later launch waits for the first instance's pipe, in milliseconds.
        /// </summary>
        private const int SIGNAL_TIMEOUT = 2000;

        private static Mutex _singleInstanceMutex;
        private static CancellationTokenSource _channelCancellation;

        /// <summary>
        /// True when this process is the first instance; otherwise the arguments of this launch
        /// are handed to the first instance of the same user.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool firstInstance;
            try
            {
                _singleInstanceMutex = new Mutex(true, uniqueName, out firstInstance);
            }
            catch (UnauthorizedAccessException)
            {
                // The mutex exists and another user's instance holds it.
                firstInstance = false;
            }

            var channelName = GetChannelName(uniqueName);
            if (firstInstance)
            {
                CreateRemoteService(channelName);
            }
            else
            {
                SignalFirstInstance(channelName, GetCommandLineArgs());
            }
            return firstInstance;
        }

        /// <summary>
        /// True when the running instance cannot be reached through this user's pipe. The probe
        /// sends an empty list, which the first instance of this user ignores.
        /// </summary>
        public static bool IsInstanceExistInOtherUser(string uniqueName)
        {
            return !SignalFirstInstance(GetChannelName(uniqueName), new string[0]);
        }

        public static void Cleanup()
        {
            _channelCancellation?.Cancel();
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Dispose();
                _singleInstanceMutex = null;
            }
        }

        private static string GetChannelName(string uniqueName)
        {
            // Pipe names cannot hold a backslash, so "Global\" becomes "Global_".
            return uniqueName.Replace('\\', '_') + ":" + Environment.UserDomainName + "_" + Environment.UserName;
        }

        private static IList<string> GetCommandLineArgs()
        {
            // The first element is the program path, as in Environment.GetCommandLineArgs.
            return NativeMethods.CommandLineToArgvW(Environment.CommandLine);
        }

        private static void CreateRemoteService(string channelName)
        {
            _channelCancellation = new CancellationTokenSource();
            var token = _channelCancellation.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        using (var server = new NamedPipeServerStream(channelName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                        {
                            await server.WaitForConnectionAsync(token);
                            using (var reader = new StreamReader(server, Encoding.UTF8))
                            {
                                var text = await reader.ReadToEndAsync();
                                ActivateFirstInstance(text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (IOException)
                    {
                        // A client that went away mid-way; listen again.
                    }
                }
            });
        }

        private static bool SignalFirstInstance(string channelName, IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    client.Connect(SIGNAL_TIMEOUT);
                    var data = Encoding.UTF8.GetBytes(string.Join("\n", args));
                    client.Write(data, 0, data.Length);
                }
                return true;
            }
            catch (Exception)
            {
                // No pipe of this user (timeout) or no access to it.
                return false;
            }
        }

        private static void ActivateFirstInstance(IList<string> args)
        {
            // Application.Current is null until the first instance has built its application.
            var application = Application.Current;
            application?.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((TApplication)application).SignalExternalCommandLineArgs(args);
            }));
        }
    }
}
