// Example of the IPC library. With no argument it starts a center and an endpoint in this process,
// registers a reply, sends a request, subscribes and publishes, and prints what comes back.
// With arguments "<center name> <topic>" it joins that center as one more endpoint, registers a reply
// for the topic, prints the registration result and stays until its standard input closes.
using CALTETIX.IPC.Pipe;
using CALTETIX.IPC.Pipe.Modules.ApplicationLayer;
using System;
using System.Threading.Tasks;

namespace IPCExample
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            if (args.Length == 2)
            {
                Subject.InitIPCEndpoint(args[0]);
                Console.WriteLine($"Regist {args[1]}: {await Subject.RegistReply<string, string>(args[1], Echo)}");
                Console.In.ReadToEnd();
                Subject.DisposeIPCEndpoint();
                return;
            }

            const string centerName = "IPCExample.Center";
            Subject.InitIPCCenter(centerName);
            Subject.InitIPCEndpoint(centerName);

            Console.WriteLine($"Regist example.echo: {await Subject.RegistReply<string, string>("example.echo", Echo)}");
            var response = await Subject.RequestAsync<string, string>("example.echo", "ping");
            Console.WriteLine($"Reply: {response.RequestResult} {response.Content}");

            var news = new TaskCompletionSource<string>();
            Subject.Subscribe<string>("example.news", news.SetResult);
            Subject.Publish("example.news", "hello subscribers");
            Console.WriteLine($"Published message received: {await news.Task.WaitAsync(TimeSpan.FromSeconds(5))}");

            Subject.DisposeIPCEndpoint();
            Subject.DisposeIPCCenter();
        }

        private static string Echo(IPCRequest<string> request)
        {
            return $"echo from {request.Sender.ProcessName} to process {Environment.ProcessId}: {request.Content}";
        }
    }
}
