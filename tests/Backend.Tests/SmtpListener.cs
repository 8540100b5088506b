/*
 * Listens on a free loopback port and accepts connections in a background loop, serving each on
 * its own task. DATA reads lines up to a lone dot, undoes dot-stuffing and parses the text into a
 * MimeMessage for Messages. Every other verb except QUIT just gets "250 ok". Dispose stops the
 * listener, which makes the pending accept throw and ends the loop.
 */
using System.Text;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using MimeKit;

namespace Backend.Tests;

/// <summary>
/// A minimal SMTP server on 127.0.0.1 that accepts every message and keeps it.
/// </summary>
public sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    /// <summary>
    /// Connections are served on separate tasks, so the queue must allow concurrent adds.
    /// </summary>
    public ConcurrentQueue<MimeMessage> Messages { get; } = new();
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public SmtpListener()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            // Any accept failure, including the one from stopping the listener, ends the loop.
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        using var reader = new StreamReader(client.GetStream());
        using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync("220 localhost ESMTP");
        string line;
        while ((line = await reader.ReadLineAsync()) != null)
        {
            // Only the first word matters, so EHLO, MAIL FROM and RCPT TO all get "250 ok".
            var verb = line.Split(' ')[0].ToUpperInvariant();
            if (verb == "DATA")
            {
                await writer.WriteLineAsync("354 go ahead");
                var data = new StringBuilder();
                // Ends at a lone "." or a closed stream. A line starting with ".." loses one dot,
                // so "..x" becomes ".x".
                while ((line = await reader.ReadLineAsync()) != "." && line != null)
                    data.Append(line.StartsWith("..") ? line[1..] : line).Append("\r\n");
                Messages.Enqueue(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(data.ToString()))));
                await writer.WriteLineAsync("250 queued");
            }
            else if (verb == "QUIT")
            {
                await writer.WriteLineAsync("221 bye");
                return;
            }
            else
            {
                await writer.WriteLineAsync("250 ok");
            }
        }
    }

    /// <summary>
    /// A port on 127.0.0.1 where nothing listens.
    /// </summary>
    public static int ClosedPort()
    {
        // Binds to port 0 and stops at once, returning a port that was free then but is not
        // reserved.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose() => _listener.Stop();
}
