// Stand-in for the Android device's cast server: these machines have no device.
// Listens on 127.0.0.1, port 8010, and sends each client the image files named on the command line,
// over and over, each frame as CastManager reads it: a 15-byte header whose first 4 bytes are the
// image's byte count, then the image's bytes. When the client goes, it waits for the next one.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TalroDor.Stubs
{
    class Program
    {
        private const int SEND_RECEIVE_COUNT = 15;

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8010);
            listener.Start();
            System.Console.WriteLine("Cast server listening on 127.0.0.1:8010");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    System.Console.WriteLine("Client connected");
                    try
                    {
                        NetworkStream ns = client.GetStream();
                        for (int i = 0; ; i = (i + 1) % args.Length)
                        {
                            byte[] image = File.ReadAllBytes(args[i]);
                            byte[] header = new byte[SEND_RECEIVE_COUNT];
                            BitConverter.GetBytes(image.Length).CopyTo(header, 0);
                            ns.Write(header, 0, header.Length);
                            ns.Write(image, 0, image.Length);
                            Thread.Sleep(100);
                        }
                    }
                    catch (IOException)
                    {
                        System.Console.WriteLine("Client gone");
                    }
                }
            }
        }
    }
}
