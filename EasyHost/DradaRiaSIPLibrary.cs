/*
 * Registers a user on a SIP server over UDP, keeps that registration alive, and turns each
 * incoming INVITE into an OnNewCall event carrying the caller's number. Register only stores the
 * credentials. Start_Listening then resolves the server, opens a UDP socket, starts the background
 * receive thread and sends the first REGISTER. Responses to REGISTER drive the state: a 401 or 407
 * is answered once with a digest header, a 200 arms reRegisterTimer for half the granted lifetime
 * and raises OnClientArrival on the first success, and other failures clear SipClientConnected.
 * Requests get minimal replies built from their own headers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace CESIPLibrary
{
    public delegate void SipNewCallHandler(string sDeviceSerial, char sPort, string sYear, string sMonth, string sDay, string sHour, string sMinute, string sNumber, string sDtmfSequences);
    public delegate void SipClientArrivalHandler();

    // -------------------------------------------------------
    // SIP user agent over UDP (RFC 3261): registers the account on the SIP server, answers
    // one digest challenge (RFC 2617), and reports the INVITEs it receives as new calls.
    // -------------------------------------------------------
    public class DradaRiaSIPLibrary
    {
        public event SipNewCallHandler OnNewCall;
        public event SipClientArrivalHandler OnClientArrival;

        /// <summary>
        /// Start_Listening picks the first non-loopback IPv4 address of this host when this is
        /// "(localip)" or any text that does not parse as an IP address.
        /// </summary>
        public string SIPClientIP = "(localip)";
        public string SIPDomainIP = "";
        public string SIPPort = "";
        public bool SipClientConnected = false;

        private string userId = "";
        private string password = "";

        private UdpClient udp;
        private IPEndPoint server;
        private string localAddress;
        private string callId;
        private string fromTag;
        /// <summary>
        /// callId and fromTag stay fixed for the whole registration, while cSeq rises by one for
        /// each REGISTER sent, so every request under that Call-ID has a higher CSeq.
        /// </summary>
        private int cSeq = 0;
        /// <summary>
        /// Permits exactly one authenticated retry per registration attempt; a Send_Register call
        /// without authorization clears it, so a second 401 or 407 to the authenticated request is
        /// not answered again.
        /// </summary>
        private bool challenged = false;
        /// <summary>
        /// Call-ID of the last reported INVITE, so retransmissions of the same INVITE are answered
        /// but not reported twice.
        /// </summary>
        private string lastInviteId = "";
        private Timer reRegisterTimer;

        public bool Register(ref string uid, ref string pwd)
        {
            userId = uid ?? "";
            password = pwd ?? "";
            // True only when a non-empty user id was given; nothing is sent until Start_Listening
            // runs.
            return userId.Length > 0;
        }

        public void Start_Listening()
        {
            // Without a domain nothing starts, and udp stays null.
            if (string.IsNullOrEmpty(SIPDomainIP)) return;

            int port;
            // An empty or non-numeric SIPPort falls back to 5060, the standard SIP port.
            if (!int.TryParse(SIPPort, out port)) port = 5060;

            IPAddress clientIP;
            if (SIPClientIP == "(localip)" || !IPAddress.TryParse(SIPClientIP, out clientIP)) clientIP = Local_IPv4();
            // Uses the first address DNS returns for SIPDomainIP; an IP literal resolves to
            // itself.
            server = new IPEndPoint(Dns.GetHostAddresses(SIPDomainIP)[0], port);

            // Port 0 lets the OS choose the local port, which is read back into localAddress for
            // the Via and Contact headers.
            udp = new UdpClient(new IPEndPoint(clientIP, 0));
            localAddress = clientIP + ":" + ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            callId = Guid.NewGuid().ToString("N") + "@" + clientIP;
            fromTag = Guid.NewGuid().ToString("N").Substring(0, 10);

            Thread receiver = new Thread(Receive_Messages);
            receiver.IsBackground = true;
            receiver.Start();

            // Created with no due time, so the timer fires only after a 200 arms it; its callback
            // sends a fresh, unauthenticated REGISTER.
            reRegisterTimer = new Timer(delegate { Send_Register(null); });
            // The timer must exist before this send, because the 200 handled on the receive thread
            // calls Change on it.
            Send_Register(null);
        }

        private static IPAddress Local_IPv4()
        {
            foreach (IPAddress addr in Dns.GetHostAddresses(Dns.GetHostName()))
                if (addr.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr)) return addr;
            return IPAddress.Loopback;
        }

        private void Send_Register(string authorization)
        {
            if (authorization == null) challenged = false;
            cSeq++;
            string uri = "sip:" + SIPDomainIP;
            // When authorization is given it is a complete header line ending in CR LF, placed
            // before Expires; each request gets a new branch, so the server sees it as a new
            // transaction.
            string msg = "REGISTER " + uri + " SIP/2.0\r\n" +
                         "Via: SIP/2.0/UDP " + localAddress + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N") + ";rport\r\n" +
                         "Max-Forwards: 70\r\n" +
                         "From: <sip:" + userId + "@" + SIPDomainIP + ">;tag=" + fromTag + "\r\n" +
                         "To: <sip:" + userId + "@" + SIPDomainIP + ">\r\n" +
                         "Call-ID: " + callId + "\r\n" +
                         "CSeq: " + cSeq + " REGISTER\r\n" +
                         "Contact: <sip:" + userId + "@" + localAddress + ">\r\n" +
                         (authorization ?? "") +
                         "Expires: 3600\r\n" +
                         "Content-Length: 0\r\n\r\n";
            Send(msg, server);
        }

        private void Send(string msg, IPEndPoint to)
        {
            byte[] data = Encoding.UTF8.GetBytes(msg);
            // Each message goes out as a single datagram.
            udp.Send(data, data.Length, to);
        }

        private void Receive_Messages()
        {
            while (true)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                string msg;
                try
                {
                    // A SocketException, such as one reported after an earlier send failed, is
                    // skipped and the loop keeps receiving.
                    msg = Encoding.UTF8.GetString(udp.Receive(ref from));
                }
                catch (SocketException)
                {
                    continue;
                }
                // A response starts with the version, as in "SIP/2.0 401 Unauthorized"; anything
                // else is handled as a request.
                if (msg.StartsWith("SIP/2.0 ")) Handle_Response(msg);
                else Handle_Request(msg, from);
            }
        }

        private void Handle_Response(string msg)
        {
            int status;
            // Characters 8 to 10 hold the status code, "401" in the example above; a non-numeric
            // code leaves status at 0, which matches no branch below.
            int.TryParse(msg.Substring(8, 3), out status);
            // Responses whose CSeq method is not REGISTER are ignored.
            if (!Header(msg, "CSeq").EndsWith("REGISTER")) return;

            if ((status == 401 || status == 407) && !challenged)
            {
                challenged = true;
                // A 401 carries WWW-Authenticate and is answered with Authorization; a 407 carries
                // Proxy-Authenticate and is answered with Proxy-Authorization.
                string challenge = Header(msg, status == 401 ? "WWW-Authenticate" : "Proxy-Authenticate");
                // The digest is computed for method REGISTER and the same request URI that
                // Send_Register uses.
                Send_Register((status == 401 ? "Authorization: " : "Proxy-Authorization: ") + Digest(challenge, "REGISTER", "sip:" + SIPDomainIP) + "\r\n");
            }
            else if (status == 200)
            {
                int expires;
                string contact = Header(msg, "Contact");
                int at = contact.IndexOf("expires=", StringComparison.OrdinalIgnoreCase);
                // The granted lifetime comes from an expires= parameter in Contact if present,
                // else from the Expires header, else 3600; for example, "<sip:u@h>;expires=600"
                // yields 600.
                if (!int.TryParse(at >= 0 ? contact.Substring(at + 8).Split(';', ',')[0] : Header(msg, "Expires"), out expires)) expires = 3600;
                // Re-registers once at half the lifetime: 600 gives 300000 ms, and a lifetime
                // under 2 still waits 1 second.
                reRegisterTimer.Change(Math.Max(1, expires / 2) * 1000, Timeout.Infinite);

                // OnClientArrival fires only on the change from unregistered to registered, not on
                // each refresh.
                bool arrived = !SipClientConnected;
                SipClientConnected = true;
                if (arrived && OnClientArrival != null) OnClientArrival();
            }
            else if (status >= 300)
            {
                // Any other final status of 300 or more marks the account unregistered, including
                // a second 401 or 407 after the one retry; 1xx responses fall through unchanged.
                SipClientConnected = false;
            }
        }

        private void Handle_Request(string msg, IPEndPoint from)
        {
            // The method is the text before the first space; a message with no space gives an
            // empty method and gets no reply.
            string method = msg.Substring(0, Math.Max(0, msg.IndexOf(' ')));
            if (method == "INVITE")
            {
                // Every INVITE, retransmissions included, gets 180 Ringing; this handler sends no
                // 200 for it.
                Send(Reply(msg, "180 Ringing"), from);
                string inviteId = Header(msg, "Call-ID");
                if (inviteId == lastInviteId) return;
                lastInviteId = inviteId;

                // the caller's number is the user part of the From URI
                string caller = Header(msg, "From");
                // Keeps what follows the first "sip:" and cuts at '@', '>' or ';', so
                // "<sip:05551234567@host>;tag=x" gives 05551234567.
                caller = caller.Substring(caller.IndexOf("sip:") + 4);
                int end = caller.IndexOfAny(new char[] { '@', '>', ';' });
                if (end >= 0) caller = caller.Substring(0, end);

                DateTime now = DateTime.Now;
                if (OnNewCall != null)
                    OnNewCall("SIP", 'S', now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"), now.ToString("HH"), now.ToString("mm"), caller, "");
            }
            else if (method == "CANCEL" || method == "BYE")
            {
                // CANCEL and BYE are only acknowledged with 200 OK; other methods get no reply.
                Send(Reply(msg, "200 OK"), from);
            }
        }

        private static string Reply(string request, string status)
        {
            string to = Header(request, "To");
            // Adds a new random 10-character To tag when the request carried none.
            if (to.IndexOf(";tag=") < 0) to += ";tag=" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Via, From, Call-ID and CSeq are copied from the request; Header returns only the
            // first matching line, so only the top Via is echoed.
            return "SIP/2.0 " + status + "\r\n" +
                   "Via: " + Header(request, "Via") + "\r\n" +
                   "From: " + Header(request, "From") + "\r\n" +
                   "To: " + to + "\r\n" +
                   "Call-ID: " + Header(request, "Call-ID") + "\r\n" +
                   "CSeq: " + Header(request, "CSeq") + "\r\n" +
                   "Content-Length: 0\r\n\r\n";
        }

        private static string Header(string msg, string name)
        {
            foreach (string line in msg.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                // An empty line ends the headers, so the body is never searched.
                if (line.Length == 0) break;
                // The name match is case-insensitive, so asking for CSeq in "cseq: 2 REGISTER"
                // returns "2 REGISTER".
                if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) return line.Substring(name.Length + 1).Trim();
            }
            return "";
        }

        // RFC 2617 digest response to a challenge (with qop=auth when the server offers it)
        private string Digest(string challenge, string method, string uri)
        {
            string realm = Param(challenge, "realm"), nonce = Param(challenge, "nonce");
            string opaque = Param(challenge, "opaque"), qop = Param(challenge, "qop");
            // HA1 is MD5(user:realm:password) and HA2 is MD5(method:uri).
            string ha1 = MD5Hex(userId + ":" + realm + ":" + password);
            string ha2 = MD5Hex(method + ":" + uri);
            string auth = "Digest username=\"" + userId + "\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri + "\", algorithm=MD5";

            // Only the first qop option is checked: "auth,auth-int" selects the qop=auth form, and
            // anything else gets the older MD5(HA1:nonce:HA2) response.
            if (qop.Split(',')[0].Trim() == "auth")
            {
                string cnonce = Guid.NewGuid().ToString("N").Substring(0, 16);
                // With qop=auth the response is MD5(HA1:nonce:nc:cnonce:auth:HA2); nc stays
                // 00000001 because each challenge is answered with one request only.
                auth += ", response=\"" + MD5Hex(ha1 + ":" + nonce + ":00000001:" + cnonce + ":auth:" + ha2) + "\", qop=auth, nc=00000001, cnonce=\"" + cnonce + "\"";
            }
            else
            {
                auth += ", response=\"" + MD5Hex(ha1 + ":" + nonce + ":" + ha2) + "\"";
            }
            // opaque is echoed unchanged whenever the server sent one.
            if (opaque.Length > 0) auth += ", opaque=\"" + opaque + "\"";
            return auth;
        }

        private static string Param(string header, string name)
        {
            // Skips the scheme word, then splits on commas, so Digest realm="x", nonce="abc"
            // yields realm x and nonce abc with the quotes stripped.
            foreach (string part in header.Substring(header.IndexOf(' ') + 1).Split(','))
            {
                // Splits at the first '=' only, so values that contain '=' stay whole.
                string[] pair = part.Trim().Split(new char[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return pair[1].Trim().Trim('"');
            }
            return "";
        }

        private static string MD5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                // Lowercase hex with two digits per byte, the form digest responses use.
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text))) hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
