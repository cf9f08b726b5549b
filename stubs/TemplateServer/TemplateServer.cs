// Stand-in for the Template Server, which can't be had: keeps the templates in memory and speaks the SOLTAZO
// line protocol on TCP port 1000 (AddinModule.iOTPort), read with src/SOLTAZOProtocol.cs.
// Usage: TemplateServer.exe [address]   (default 127.0.0.1)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OT
{
    public static class TemplateServer
    {
        const int iOTPort = 1000;
        // name -> the fields that follow it in ot_set: "hot key" <binary RTF>
        static readonly Dictionary<string, byte[]> templates = new Dictionary<string, byte[]>();
        static readonly List<Socket> clients = new List<Socket>();

        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1"), iOTPort);
            listener.Start();
            Console.WriteLine("Template Server listening on " + listener.LocalEndpoint);
            while (true)
            {
                Socket c = listener.AcceptSocket();
                lock (clients) clients.Add(c);
                new Thread(Serve) { IsBackground = true }.Start(c);
            }
        }

        static void Serve(object obj)
        {
            Socket c = (Socket)obj;
            byte[] buf = new byte[65536];
            MemoryStream pending = new MemoryStream();
            try
            {
                int n;
                while ((n = c.Receive(buf)) > 0)
                {
                    pending.Write(buf, 0, n);
                    byte[] arr = pending.ToArray();
                    if (arr.Length < 2 || arr[arr.Length - 2] != 13 || arr[arr.Length - 1] != 10) continue;   // wait for the line end
                    pending.SetLength(0);
                    int i = 0;
                    lock (templates)
                        do Command(c, arr, ref i); while (SOLTAZOProtocol.NextCmd(arr, ref i));
                }
            }
            catch (SocketException) { }
            lock (clients) clients.Remove(c);
            c.Close();
        }

        static void Command(Socket c, byte[] arr, ref int i)
        {
            string cmd = SOLTAZOProtocol.GetStrPar(arr, ref i).ToLower();
            string name = SOLTAZOProtocol.GetStrPar(arr, ref i);
            switch (cmd)
            {
                case "ot_enum":
                    foreach (KeyValuePair<string, byte[]> t in templates) Send(c, "ot_get \"" + t.Key + "\" ", t.Value);
                    Send(c, "ot_enum_end", null);
                    break;
                case "ot_set":
                    int start = i;
                    SOLTAZOProtocol.SkipPar(arr, ref i);
                    SOLTAZOProtocol.SkipPar(arr, ref i);
                    byte[] fields = new byte[i - start];
                    Array.Copy(arr, start, fields, 0, fields.Length);
                    templates[name] = fields;
                    ToOthers(c, "ot_get \"" + name + "\" ", fields);
                    break;
                case "ot_del":
                    templates.Remove(name);
                    ToOthers(c, "ot_del \"" + name + "\"", null);
                    break;
                case "ot_ren":
                    string newname = SOLTAZOProtocol.GetStrPar(arr, ref i);
                    byte[] old;
                    if (templates.TryGetValue(name, out old)) { templates.Remove(name); templates[newname] = old; }
                    ToOthers(c, "ot_ren \"" + name + "\" \"" + newname + "\"", null);
                    break;
            }
        }

        static void ToOthers(Socket from, string head, byte[] fields)
        {
            lock (clients) foreach (Socket c in clients) if (c != from) Send(c, head, fields);
        }

        static void Send(Socket c, string head, byte[] fields)
        {
            MemoryStream ms = new MemoryStream();
            byte[] b = Encoding.Default.GetBytes(head);
            ms.Write(b, 0, b.Length);
            if (fields != null) ms.Write(fields, 0, fields.Length);
            ms.WriteByte(13); ms.WriteByte(10);
            try { c.Send(ms.ToArray()); }
            catch (SocketException) { }
        }
    }
}
