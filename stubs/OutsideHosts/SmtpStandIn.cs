// Stands in for the mail server of the smtpsettings row (plain SMTP, no TLS, any login): it takes
// HELO/EHLO, AUTH LOGIN/PLAIN, MAIL FROM, RCPT TO, DATA, RSET, NOOP and QUIT on 127.0.0.1 and keeps each
// mail in Messages (sender, recipients, the data as sent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OutsideHosts
{
    public class SmtpStandIn
    {
        public class Mail
        {
            public string From { get; set; }
            public List<string> To { get; } = new List<string>();
            public string Data { get; set; }
        }

        private TcpListener _listener;

        public List<Mail> Messages { get; } = new List<Mail>();

        public void Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _listener = listener;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Converse(client));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        private void Converse(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                var mail = new Mail();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Split(' ')[0].ToUpperInvariant();
                    switch (command)
                    {
                        case "EHLO":
                            writer.WriteLine("250-127.0.0.1");
                            writer.WriteLine("250 AUTH LOGIN PLAIN");
                            break;
                        // AUTH PLAIN without an initial response gets 235 at once here, whereas
                        // RFC 4954 has the server send 334 and wait for the credentials.
                        case "AUTH":
                            // LOGIN asks for the name and the password, each a line of Base64
                            if (line.ToUpperInvariant().Trim() == "AUTH LOGIN")
                            {
                                writer.WriteLine("334 VXNlcm5hbWU6");
                                reader.ReadLine();
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                                reader.ReadLine();
                            }
                            writer.WriteLine("235 Authentication successful");
                            break;
                        case "MAIL":
                            mail = new Mail { From = Address(line) };
                            writer.WriteLine("250 OK");
                            break;
                        // RCPT is taken even before any MAIL and adds to a mail without a sender,
                        // whereas RFC 5321 answers it with 503.
                        case "RCPT":
                            mail.To.Add(Address(line));
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                            mail.Data = data.ToString();
                            lock (Messages)
                                Messages.Add(mail);
                            mail = new Mail();
                            writer.WriteLine("250 OK: queued");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        // RSET keeps the sender and recipients gathered so far, whereas RFC 5321
                        // has it discard the current mail transaction.
                        case "HELO":
                        case "RSET":
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private static string Address(string line)
        {
            int from = line.IndexOf('<'), to = line.IndexOf('>');
            return from >= 0 && to > from ? line.Substring(from + 1, to - from - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
