// Stand-in for the local crypto-provider modules (CSP, KSP, PKCS#11) that ask the program for
// cards, keys, certificates, signatures and PIN jobs through its named pipe (PipeProtocol.cs).
// Sends one request, "<own process id in hex>,<arguments joined by commas>", and prints the
// reply; a request the program drops gets no reply. The pipe name is the user's registry value
// PipeName (Config.cs) unless --pipe NAME is given. Under Mono the pipe is the Unix socket
// CoreFxPipe_<name> in the temp folder (TMPDIR), the same for both ends.
// PipeClient.exe [--pipe NAME] COMMAND [FIELD ...], e.g. PipeClient.exe get_softcard_status 1111000000000001
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace PipeClient
{
    static class Program
    {
        static int Main(string[] args)
        {
            int first = 0;
            string name = null;
            if (args.Length > 1 && args[0] == "--pipe")
            {
                name = args[1];
                first = 2;
            }
            else
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CloudService"))
                    name = key?.GetValue("PipeName") as string;
            if (name == null || args.Length == first)
            {
                Console.Error.WriteLine("usage: PipeClient.exe [--pipe NAME] COMMAND [FIELD ...]");
                return 2;
            }
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut))
            {
                pipe.Connect(5000);
                byte[] request = Encoding.UTF8.GetBytes(Process.GetCurrentProcess().Id.ToString("x") + "," + string.Join(",", args, first, args.Length - first));
                pipe.Write(request, 0, request.Length);
                pipe.Flush();
                // The reply has no framing: it is what arrives until the pipe stays quiet for a
                // moment. The first part may wait for the login dialog the request brings up.
                byte[] buffer = new byte[65536];
                MemoryStream reply = new MemoryStream();
                int wait = Timeout.Infinite;
                Task<int> read = pipe.ReadAsync(buffer, 0, buffer.Length);
                while (read.Wait(wait) && read.Result > 0)
                {
                    reply.Write(buffer, 0, read.Result);
                    wait = 500;
                    read = pipe.ReadAsync(buffer, 0, buffer.Length);
                }
                if (reply.Length == 0)
                {
                    Console.Error.WriteLine("no reply (request dropped)");
                    return 1;
                }
                Console.WriteLine(Encoding.UTF8.GetString(reply.ToArray()));
            }
            return 0;
        }
    }
}
