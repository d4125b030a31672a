/*
 * Runs the SIP client library against an in-process UDP registrar on loopback and checks what it
 * reports. Each test builds a Registrar, which starts its own receive thread, and then creates a
 * client aimed at the registrar's port. The tests then start listening and wait on fixed sleeps
 * before reading the event counters and the registrar's Received log. Received is written on the
 * server thread and read by the test thread, so both sides lock it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CESIPLibrary;
using Xunit;

public class SipTests
{
    // A SIP registrar on loopback UDP: it challenges the first REGISTER, accepts a digest made
    // with its password (403 otherwise), then calls the client from sip:05551234567@...
    private class Registrar
    {
        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, and Port reads it back so the client can
        /// be pointed at it.
        /// </summary>
        public UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        public int Port { get { return ((IPEndPoint)Udp.Client.LocalEndPoint).Port; } }
        public List<string> Received = new List<string>();
        private string password;

        public Registrar(string password)
        {
            this.password = password;
            // After 5 seconds with no datagram, Receive throws SocketException, which Serve
            // catches, so the background thread ends once the test goes quiet.
            Udp.Client.ReceiveTimeout = 5000;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static string Header(string msg, string name)
        {
            // When the header is absent, the match fails and Groups[1].Value is "", which Serve
            // relies on to spot a REGISTER without Authorization. TrimEnd removes the CR left
            // before the line end that $ matches.
            Match m = Regex.Match(msg, "^" + name + ": *(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return m.Groups[1].Value.TrimEnd('\r');
        }

        private static string Md5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }

        private void Send(string msg, IPEndPoint to)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);
            Udp.Send(data, data.Length, to);
        }

        private string Answer(string request, string status, string extra)
        {
            // Echoes Via, From, Call-ID and CSeq from the request and adds a tag to To. Each
            // header passed in extra must end with CRLF.
            return "SIP/2.0 " + status + "\r\nVia: " + Header(request, "Via") + "\r\nFrom: " + Header(request, "From") +
                   "\r\nTo: " + Header(request, "To") + ";tag=srv\r\nCall-ID: " + Header(request, "Call-ID") +
                   "\r\nCSeq: " + Header(request, "CSeq") + "\r\n" + extra + "Content-Length: 0\r\n\r\n";
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string msg = Encoding.UTF8.GetString(Udp.Receive(ref from));
                    lock (Received) Received.Add(msg);
                    // Everything is logged, but only REGISTER gets a reply, so the client's
                    // responses to the INVITE are simply recorded.
                    if (!msg.StartsWith("REGISTER ")) continue;

                    string auth = Header(msg, "Authorization");
                    if (auth == "")
                    {
                        Send(Answer(msg, "401 Unauthorized", "WWW-Authenticate: Digest realm=\"test\", nonce=\"n0nce\", qop=\"auth\", algorithm=MD5\r\n"), from);
                        continue;
                    }
                    // Reads a quoted or unquoted digest parameter up to the next quote or comma. A
                    // missing parameter yields "".
                    Func<string, string> p = name => Regex.Match(auth, name + "=\"?([^\",]*)").Groups[1].Value;
                    // Computes the qop=auth digest:
                    // MD5(MD5(user:realm:password):nonce:nc:cnonce:auth:MD5(method:uri)), with
                    // realm "test" and nonce "n0nce" matching the 401 challenge.
                    string expected = Md5(Md5(p("username") + ":test:" + password) + ":n0nce:" + p("nc") + ":" + p("cnonce") + ":auth:" + Md5("REGISTER:" + p("uri")));
                    if (p("response") != expected)
                    {
                        Send(Answer(msg, "403 Forbidden", ""), from);
                        continue;
                    }
                    Send(Answer(msg, "200 OK", "Contact: <sip:alice@" + from + ">;expires=60\r\n"), from);
                    string invite = "INVITE sip:alice@" + from + " SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:" + Port + ";branch=z9hG4bK1\r\n" +
                                    "From: \"Caller\" <sip:05551234567@127.0.0.1>;tag=c1\r\nTo: <sip:alice@127.0.0.1>\r\n" +
                                    "Call-ID: call-1\r\nCSeq: 1 INVITE\r\nContent-Length: 0\r\n\r\n";
                    // The INVITE goes out twice with the same Call-ID and branch, and the first
                    // test expects exactly one OnNewCall.
                    Send(invite, from);
                    Send(invite, from);
                }
            }
            catch (SocketException)
            {
            }
        }
    }

    /// <summary>
    /// Register must accept the credentials before the client is aimed at the loopback registrar's
    /// port.
    /// </summary>
    private static DradaRiaSIPLibrary Client(Registrar server, string password)
    {
        DradaRiaSIPLibrary sip = new DradaRiaSIPLibrary();
        string uid = "alice";
        Assert.True(sip.Register(ref uid, ref password));
        sip.SIPClientIP = "127.0.0.1";
        sip.SIPDomainIP = "127.0.0.1";
        sip.SIPPort = server.Port.ToString();
        return sip;
    }

    [Fact]
    public void RegistersThroughTheDigestChallengeAndReportsAnInvite()
    {
        Registrar server = new Registrar("secret");
        DradaRiaSIPLibrary sip = Client(server, "secret");
        int arrivals = 0;
        List<string> calls = new List<string>();
        sip.OnClientArrival += () => arrivals++;
        sip.OnNewCall += (serial, port, y, mo, d, h, mi, number, dtmf) => { lock (calls) calls.Add(serial + "|" + port + "|" + number + "|" + dtmf); };

        sip.Start_Listening();

        // Polls for up to 50 × 100 ms = 5 s, then waits 300 ms more so that a second report of the
        // repeated INVITE would still be caught.
        for (int i = 0; i < 50 && calls.Count == 0; i++) Thread.Sleep(100);
        Thread.Sleep(300);
        Assert.Equal(new[] { "SIP|S|05551234567|" }, calls);
        Assert.True(sip.SipClientConnected);
        Assert.Equal(1, arrivals);
        lock (server.Received) Assert.Contains(server.Received, m => m.StartsWith("SIP/2.0 180 Ringing") && m.Contains("Call-ID: call-1"));
    }

    [Fact]
    public void AWrongPasswordNeverConnects()
    {
        Registrar server = new Registrar("secret");
        DradaRiaSIPLibrary sip = Client(server, "wrong");
        int arrivals = 0;
        sip.OnClientArrival += () => arrivals++;

        sip.Start_Listening();

        Thread.Sleep(1500);
        Assert.False(sip.SipClientConnected);
        Assert.Equal(0, arrivals);
        // The two messages are the unauthenticated REGISTER and the retry whose digest fails.
        // After the 403, no further request may arrive within 1.5 s.
        lock (server.Received) Assert.Equal(2, server.Received.Count);
    }
}
