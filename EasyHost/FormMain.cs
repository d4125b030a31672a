/*
 * Runs a borderless, tray-resident window that gathers incoming caller ID events from the CEHID,
 * CESIP and CEHTD libraries and passes them on to local socket clients, a daily log file, a web
 * URL and an on-screen call list. FormMain_Load reads settings through REG_Manager, wires every
 * source's new-call event to NewCallOccured, and starts up to four ApplicationSocket listeners
 * whose one-line text commands go through Handle_Host_Command. NewCallOccured normalises the
 * number and then, depending on three settings flags, stores it in CL_Manager and notifies socket
 * clients, logs it, or pops the window up. A one-second timer blinks the tray icon, auto-hides the
 * window, redraws the header status icons and posts call-list entry 0 to the web URL. Drawing goes
 * to the shared tCanvas bitmap and to control surfaces through CreateGraphics, and the Invoke_*
 * methods marshal onto the UI thread when events arrive from other threads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace EasyHost
{
    public partial class FormMain : Form 
    {
        /// <summary>
        /// Reported to socket clients in the VERSION field of the HALO reply.
        /// </summary>
        const string ProtocolVersion="2.1.1234";

        /// <summary>
        /// Receives this window's messages through WndProc, so it only reports device changes after
        /// ConstructModels has been given this form's handle in FormMain_Load.
        /// </summary>
        private CEHIDLibrary.DradaRiaHIDLibrary CEHID_Library = new CEHIDLibrary.DradaRiaHIDLibrary();
        private CESIPLibrary.DradaRiaSIPLibrary CESIP_Library = new CESIPLibrary.DradaRiaSIPLibrary();
        /// <summary>
        /// The four listeners are static and fixed in number; the index given to start (0 to 3)
        /// comes back as tSocket.Index, and only index 0 may read or delete real call-list entries
        /// through COUNT, DATA and KILL.
        /// </summary>
        private static AppSocketLibrary.ApplicationSocket AppSocket0 = new AppSocketLibrary.ApplicationSocket();
        private static AppSocketLibrary.ApplicationSocket AppSocket1 = new AppSocketLibrary.ApplicationSocket();
        private static AppSocketLibrary.ApplicationSocket AppSocket2 = new AppSocketLibrary.ApplicationSocket();
        private static AppSocketLibrary.ApplicationSocket AppSocket3 = new AppSocketLibrary.ApplicationSocket();
        
        /// <summary>
        /// Shared call store: ADD appends, FETCH(i) returns a fixed-column record or the text "NO
        /// DATA/INVALID INDEX", KILL removes one entry and CLEARLIST empties it.
        /// </summary>
        private CallListManager CL_Manager = new CallListManager();
        private RegClass REG_Manager = new RegClass();
        /// <summary>
        /// Stays null unless htdEnabled is set, which is why timer1_Tick checks for null before
        /// calling it.
        /// </summary>
        private CEHTDLibrary.DradaRiaHTDLibrary CEHTD_Library = null;

        private string WebAppURL = "";
        /// <summary>
        /// Web posting state: -1 means posting is off, a positive value counts down one per timer
        /// tick, and 0 means a post is tried on every tick while calls remain.
        /// </summary>
        private int WebPostCounter = -1;

        private int ivrCounter = 5;

    // -------------------------------------------------------
    // Compute Workspace Height/Width to feed Form Load position
    // -------------------------------------------------------

    private int BoundsHeight = Screen.PrimaryScreen.Bounds.Height - Screen.PrimaryScreen.WorkingArea.Height;
    /// <summary>
    /// Screen area taken by the taskbar on each axis, e.g. a 1080-pixel-high screen with a
    /// 1040-pixel working area gives BoundsHeight 40; used to keep windows above it when placing
    /// them at the bottom right.
    /// </summary>
    private int BoundsWidth = Screen.PrimaryScreen.Bounds.Width - Screen.PrimaryScreen.WorkingArea.Width;

    // -------------------------------------------------------
    // Drawing resources and state
    // -------------------------------------------------------

        private int nodeHeight = 60;
        /// <summary>
        /// Three tray frames built from TrayIcons in FormMain_Load; index 0 alternates with 1 (a
        /// device or SIP client present) or 2 (none) to make the icon blink.
        /// </summary>
        private System.Drawing.Icon[] icons = new System.Drawing.Icon[3];
        private int TrayIconIndex = 0;
        /// <summary>
        /// Counts consecutive timer ticks with the cursor away from the window; the window hides
        /// once it passes 5.
        /// </summary>
        private int autoHideCounter = 0;
        /// <summary>
        /// Used as both BackColor and TransparencyKey in Prepare_Form, so every form pixel of this
        /// colour is see-through and only the picture boxes show.
        /// </summary>
        private Color colorTransparent = Color.FromArgb(77, 109, 243);

        private Font Arial8  = new Font("Arial", 8F, FontStyle.Bold);
        private Font Arial10 = new Font("Arial", 10F, FontStyle.Bold);
        private Font Arial12 = new Font("Arial", 12F, FontStyle.Bold);
        private Font Arial18 = new Font("Arial", 18F, FontStyle.Bold);

        private Brush greenBrush  = new SolidBrush(Color.FromArgb(0, 193, 19));
        private Brush whiteBrush  = new SolidBrush(Color.FromArgb(255, 255, 255));
        private Brush gray5eBrush = new SolidBrush(Color.FromArgb(94, 94, 94));
        private Brush grayAABrush = new SolidBrush(Color.FromArgb(170, 170, 170));
        private Brush blackBrush  = new SolidBrush(Color.FromArgb(0, 0, 0));

        /// <summary>
        /// Off-screen bitmap shared by Display_CallList and Display_DeviceList and then assigned to
        /// picMain; at 60 pixels per row from Y=10, 2500 pixels hold 41 full rows and further rows
        /// fall outside the bitmap.
        /// </summary>
        private Bitmap tCanvas = new Bitmap(500, 2500);

        /// <summary>
        /// These three flags mirror CheckBox1..3.Tag ("1" for on) and the matching REG_Manager
        /// strings; FormMain_Load and the CheckBox click handlers keep all three in step.
        /// </summary>
        private bool Settings_PopUpOnEvent = false;
        private bool Settings_ServerMode   = false;
        private bool Settings_LoggerMode   = false;

        private string tExcludeRules = "";
        /// <summary>
        /// Set only when the registry value does not start with "--"; NewCallOccured reads
        /// ExcludeRules only when this is true.
        /// </summary>
        private bool ExcludeRulesDefined = false;

    // -------------------------------------------------------
    // Constructor
    // -------------------------------------------------------


        public FormMain()
        {
            InitializeComponent();
        }

    // -------------------------------------------------------
    // WndProc Override...
    // -------------------------------------------------------

        protected override void WndProc(ref Message Mes)
        {
            // Each window message is first handed to the HID library so it can spot device
            // notifications; its return value is ignored and the message always reaches
            // base.WndProc as well.
            if (CEHID_Library.ParseMessage(Mes) == true)
            {
                // nothing done here...
            }

            base.WndProc(ref Mes);
        }



    // -------------------------------------------------------
    // On Window Loading...
    // -------------------------------------------------------
        private void FormMain_Load(object sender, EventArgs e)
        {

         // Show Notification Icon and Notification Information
         trayIcon = new NotifyIcon();
         // Created here rather than in the designer; double-clicking toggles the window through
         // trayIcon_DoubleClick.
         trayIcon.Text = "Easy Host v2.0";
         trayIcon.BalloonTipText = "Easy Host v2.0";
         trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
         trayIcon.Visible = true;
         
         // Set Notification Icon
         icons[0] = System.Drawing.Icon.FromHandle(((Bitmap)TrayIcons.Images[0]).GetHicon());
         // GetHicon turns each ImageList bitmap into an icon handle, in the order of the keys set
         // in the designer.
         icons[1] = System.Drawing.Icon.FromHandle(((Bitmap)TrayIcons.Images[1]).GetHicon());
         icons[2] = System.Drawing.Icon.FromHandle(((Bitmap)TrayIcons.Images[2]).GetHicon());
         trayIcon.Icon = icons[0];

            // ----- Easy Host Configuration -----
            REG_Manager.Load_Registry();
            // Parse_Parameters runs after Load_Registry, and every REG_Manager value read below
            // comes from these calls.
            REG_Manager.Parse_Parameters();
            REG_Manager.SetApplicationAutoStart();
            // ----- Exclude Rules -----

            tExcludeRules = REG_Manager.ExcludeRules;

            // A value starting with "--" means no rules; otherwise it is split on commas, e.g.
            // "9,00" becomes the prefixes "9" and "00".
            if (!tExcludeRules.StartsWith("--"))
            {
                ExcludeRules = tExcludeRules.Split(new Char[] { ',' });
                ExcludeRulesDefined = true;
            }

            // -----   Connect to the CID Easy and/or VoIP/SoftPhone

            if (Settings.isDebugMode == false)
            {
         // ----- Connect to the CID Easy Device(s)

                int devVID = Convert.ToInt32(REG_Manager.hidVID, 16);
                // Vendor and product IDs are stored as hexadecimal text, e.g. "1A2B" converts to
                // 6699.
                int devPID = Convert.ToInt32(REG_Manager.hidPID, 16);

                // HID notifications for this window are delivered as window messages and reach the
                // library through WndProc.
                CEHID_Library.ConstructModels(this.Handle, devVID, devPID);
                CEHID_Library.OnNewCall += new CEHIDLibrary.NewCallHandler(NewCallOccured);
                CEHID_Library.DeviceArrival += new CEHIDLibrary.DeviceArrivalHandler(Devices_Changed);
                // Both arrival and removal run the same handler, which pushes STATUS to clients
                // and redraws the device list.
                CEHID_Library.DeviceRemove += new CEHIDLibrary.DeviceRemoveHandler(Devices_Changed);

            // ----- Connect to the VoIP/SoftPhone client (licensed feature)

              if (REG_Manager.sipEnabled)
              {
                string tempUid = REG_Manager.SIPUserId;
                string tempPwd = REG_Manager.SIPPassword;

                // Register may change the two values through ref; only when it returns true are
                // the resulting user id and password handed to Register_VOIP_Client.
                if (CESIP_Library.Register(ref tempUid, ref tempPwd))
                {
                    REG_Manager.Register_VOIP_Client(tempUid, tempPwd);
                }

                CESIP_Library.SIPClientIP = REG_Manager.SIPClientIP;
                CESIP_Library.SIPDomainIP = REG_Manager.SIPDomainIP;
                CESIP_Library.SIPPort     = REG_Manager.SIPPort;
                // Client IP, domain IP and port are set before Start_Listening, so listening
                // begins with the registry values.
                CESIP_Library.Start_Listening();
                
                CESIP_Library.OnNewCall += new CESIPLibrary.SipNewCallHandler(NewCallOccured);
                CESIP_Library.OnClientArrival += new CESIPLibrary.SipClientArrivalHandler(SipClientArrival);
              }

            // ----- Listen to the Android client(s)

                if (REG_Manager.htdEnabled)
                {
                    CEHTD_Library = new CEHTDLibrary.DradaRiaHTDLibrary();
                    CEHTD_Library.InitLibrary();
                    // Adapts the HTD event to NewCallOccured's order: the caller becomes the
                    // number, callee and call id are dropped, and the DTMF text is empty.
                    CEHTD_Library.OnNewCall += (sSerial, sCaller, sCallee, sCallId, sPort, sYear, sMonth, sDay, sHour, sMinute) =>
                        NewCallOccured(sSerial, sPort, sYear, sMonth, sDay, sHour, sMinute, sCaller, "");
                    CEHTD_Library.OnClientArrival += new CEHTDLibrary.HtdClientArrivalHandler(SipClientArrival);
                    // Client removal is routed to the same handler as arrival, so clients receive
                    // a fresh STATUS either way.
                    CEHTD_Library.OnClientRemove += new CEHTDLibrary.HtdClientRemoveHandler(SipClientArrival);
                    CEHTD_Library.SetHTDListener(Settings.HtdClientSocket);
                    // The listener from Settings.HtdClientSocket is set before Run starts the
                    // library.
                    CEHTD_Library.Run();
                }

            }
            else
            {
         // ----- THIS IS DESIGNED FOR DEBUG ONLY ! ! ! !
         
               FormDebugger debugWindow = new FormDebugger();
               debugWindow.Show();
               // Places the debug window at the bottom right of the virtual screen, 10 pixels
               // clear of the taskbar gap, the same way Prepare_Form places the main window.
               debugWindow.Left = SystemInformation.VirtualScreen.Width - (debugWindow.Width + BoundsWidth + 10);
               debugWindow.Top  = SystemInformation.VirtualScreen.Height - (debugWindow.Height + BoundsHeight + 10);
               debugWindow.BundleMe(this);
            }

            // Prepares the call store that NewCallOccured, the socket commands and the web poster
            // all use.
            CL_Manager.Initialize_Call_List();
            

    	// ----- Look for Post-To-Web (the Listener of Permanence)

            WebAppURL = REG_Manager.WebAppURL;
            
            // The value must hold at least two characters; a leading "--" turns posting off and
            // leaves WebPostCounter at -1.
            if (WebAppURL.Substring(0,2) == "--")
            {
            	WebAppURL = "";
            }
            else
            {
            	// With timer1's 1000 ms interval the first web post is tried about 15 seconds
            	// after loading.
            	WebPostCounter = 15;
            }
		
	// ----- Initialize Settings
           Settings_PopUpOnEvent = false; 
           // All flags and tags are reset first, so a setting is on only when the registry holds
           // exactly "POP-UP" or "TRUE".
           Settings_ServerMode   = false; 
           Settings_LoggerMode   = false; 
           CheckBox1.Tag         = "0";
           CheckBox2.Tag         = "0";
           CheckBox3.Tag         = "0";

           if (REG_Manager.PopUpMode == "POP-UP")
           {
               CheckBox1.Tag = "1";
               Settings_PopUpOnEvent = true;
           }

           if (REG_Manager.ServerMode == "TRUE")
           {
               CheckBox2.Tag = "1";
               Settings_ServerMode = true;
           }

           if (REG_Manager.LoggerMode == "TRUE")
           {
               CheckBox3.Tag = "1";
               Settings_LoggerMode = true;
           }
	
         
	// -------------------------------------------------------
	// Initialize Application Sockets (intializing Server)
	// -------------------------------------------------------
      
            if (Settings.ApplicationSockets[0] > 0)
            {
                // A port greater than 0 enables this listener; each packet goes to its own
                // ClientSocketDataArrival handler, and the index passed to start becomes
                // tSocket.Index.
                AppSocket0.PacketReceived += new AppSocketLibrary.PacketReceivedHandler(ClientSocketDataArrival_0);
                AppSocket0.ClientArrival += new AppSocketLibrary.ClientArrivalHandler(AppClientArrival);
                AppSocket0.ClientLeave   += new AppSocketLibrary.ClientLeaveHandler(AppClientLeave);
                AppSocket0.start(Settings.ApplicationSockets[0], 0);
            }

            if (Settings.ApplicationSockets[1] > 0)
            {
                AppSocket1.PacketReceived += new AppSocketLibrary.PacketReceivedHandler(ClientSocketDataArrival_1);
                AppSocket1.ClientArrival += new AppSocketLibrary.ClientArrivalHandler(AppClientArrival);
                AppSocket1.ClientLeave   += new AppSocketLibrary.ClientLeaveHandler(AppClientLeave);
                AppSocket1.start(Settings.ApplicationSockets[1], 1);
            }

            if (Settings.ApplicationSockets[2] > 0)
            {
                AppSocket2.PacketReceived += new AppSocketLibrary.PacketReceivedHandler(ClientSocketDataArrival_2);
                AppSocket2.ClientArrival += new AppSocketLibrary.ClientArrivalHandler(AppClientArrival);
                AppSocket2.ClientLeave   += new AppSocketLibrary.ClientLeaveHandler(AppClientLeave);
                AppSocket2.start(Settings.ApplicationSockets[2], 2);
            }

            if (Settings.ApplicationSockets[3] > 0)
            {
                AppSocket3.PacketReceived += new AppSocketLibrary.PacketReceivedHandler(ClientSocketDataArrival_3);
                AppSocket3.ClientArrival += new AppSocketLibrary.ClientArrivalHandler(AppClientArrival);
                AppSocket3.ClientLeave   += new AppSocketLibrary.ClientLeaveHandler(AppClientLeave);
                AppSocket3.start(Settings.ApplicationSockets[3], 3);
            }

	// -------------------------------------------------------
	// Prepare the Form
	// -------------------------------------------------------
            
            Prepare_Form(0);
            // Prepare_Form(0) sizes the window to header and footer only, and the settings panel
            // starts hidden.
            ShowHide_Settings(false);
            // The window stays hidden until a tray double-click, a new call in pop-up mode or a
            // device change shows it.
            this.Visible = false;

        }

    // --------------------------------------------------------------
    // Incoming New Call or RING all this from CID Easy or SoftPhone
    // --------------------------------------------------------------

        public void NewCallOccured(string sDeviceSerial,char sPort,string sYear,string sMonth,string sDay,string sHour,string sMinute,string sNumber, string sDtmfSequences)
        {
            // Handles every new call from the HID, SIP and HTD sources; with a prefix filter set,
            // calls whose serial does not start with that prefix are dropped without any other
            // effect.
            bool isCorrectSerial=true;
            int i=0;

            // A filter of "X" accepts every serial; any other value must match the first
            // characters of the serial exactly.
            if (REG_Manager.SerialPrefixFilter !="X")
            {
                isCorrectSerial=sDeviceSerial.Substring(0,REG_Manager.SerialPrefixFilter.Length) == REG_Manager.SerialPrefixFilter;
            }

            if (isCorrectSerial==true)
            {

                // Replaces the timestamp reported by the source with this PC's clock, formatted
                // with leading zeros, e.g. month 3 becomes "03".
                if (REG_Manager.UseLocalTime == "TRUE")
                {
                    sYear   = DateTime.Now.Year.ToString("0000");
                    sMonth  = DateTime.Now.Month.ToString("00");
                    sDay    = DateTime.Now.Day.ToString("00");
                    sHour   = DateTime.Now.Hour.ToString("00");
                    sMinute = DateTime.Now.Minute.ToString("00");
                }

                if(ExcludeRulesDefined==true)
                {
                    // Rules are applied in order, and each one tests the number left by the
                    // previous rules, so several matching prefixes can be stripped one after
                    // another.
                    for(i=0;i<ExcludeRules.Length;i++)
                        if (sNumber.StartsWith(ExcludeRules[i]))
                        sNumber=sNumber.Substring(ExcludeRules[i].Length,sNumber.Length-ExcludeRules[i].Length);
                }

                // A 10-digit number without a leading zero gets one, e.g. "1234567890" becomes
                // "01234567890"; other lengths are left as they are.
                if (sNumber.Length==10 && !sNumber.StartsWith("0"))
                    sNumber="0"+sNumber;                    

                // Reads the registry string, which CheckBox2_Click keeps in step with
                // Settings_ServerMode; the call is stored before the replies are built, so RPTCALL
                // reads the list with this call in it.
                if (REG_Manager.ServerMode == "TRUE")
                {
                    CL_Manager.ADD(sDeviceSerial, sPort, sYear, sMonth, sDay, sHour, sMinute, sNumber, sDtmfSequences);
                    string NewCallAnswer = Handle_Host_Command(AppSocket0, "_NEWCALL_", "0");
                    string ReportAnswer = Handle_Host_Command(AppSocket0, "RPTCALL", "0");

                    // Socket 0 gets only the short NEWCALL=[0] notice, while sockets 1 to 3 get
                    // the full RPTCALL record of list entry 0; unconnected sockets are skipped.
                    if (AppSocket0.Connected == true) {AppSocket0.Send(AppSocket0.theSocket, NewCallAnswer);}
                    if (AppSocket1.Connected == true) {AppSocket1.Send(AppSocket1.theSocket, ReportAnswer);}
                    if (AppSocket2.Connected == true) {AppSocket2.Send(AppSocket2.theSocket, ReportAnswer);}
                    if (AppSocket3.Connected == true) {AppSocket3.Send(AppSocket3.theSocket, ReportAnswer);}
                }
                
                // Logging and pop-up are independent of server mode, so a call can be logged or
                // shown without being stored in the list.
                if(Settings_LoggerMode)
                {
                    Log_The_Call(sDeviceSerial,sPort,sYear,sMonth,sDay,sHour,sMinute,sNumber);
                }
                
                if (Settings_PopUpOnEvent == true)
                {
                    // May run on a library thread; Invoke_CallList moves the redraw onto the UI
                    // thread.
                    Invoke_CallList();
                }

            }

        }


    // --------------------------------------------
    // Brutal Updating of Panel in case of No Device
    // --------------------------------------------

        private void Devices_Changed()
        {
            string Answer;

            // Sends each connected client its own STATUS reply, then shows the window with the
            // device list.
            if (AppSocket0.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket0, "STATUS", "-1");
                AppSocket0.Send(AppSocket0.theSocket, Answer);
            }

            if (AppSocket1.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket1, "STATUS", "-1");
                AppSocket1.Send(AppSocket1.theSocket, Answer);
            }

            if (AppSocket2.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket2, "STATUS", "-1");
                AppSocket2.Send(AppSocket2.theSocket, Answer);
            }

            if (AppSocket3.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket3, "STATUS", "-1");
                AppSocket3.Send(AppSocket3.theSocket, Answer);
            }
            
            // ----- GUI Part
            Invoke_DeviceList();

        // ----- end of GUI part
        }

        /// <summary>
        /// Pushes the same STATUS reply as Devices_Changed to every connected client, without
        /// touching the GUI; used for SIP and HTD client arrival and HTD client removal.
        /// </summary>
        private void SipClientArrival()
        {
            string Answer;

            if (AppSocket0.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket0, "STATUS", "-1");
                AppSocket0.Send(AppSocket0.theSocket, Answer);
            }

            if (AppSocket1.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket1, "STATUS", "-1");
                AppSocket1.Send(AppSocket1.theSocket, Answer);
            }

            if (AppSocket2.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket2, "STATUS", "-1");
                AppSocket2.Send(AppSocket2.theSocket, Answer);
            }

            if (AppSocket3.Connected == true)
            {
                Answer = Handle_Host_Command(AppSocket3, "STATUS", "-1");
                AppSocket3.Send(AppSocket3.theSocket, Answer);
            }
        }

    // -------------------------------------------------------
    // Mouse Click From Notification Icon in Tray
    // -------------------------------------------------------
        
        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            // Toggle visibility of the Main Form
               this.Visible=!this.Visible;

            // The designer starts the form at Opacity 0; Form clamps values above 1.0, so this
            // makes it fully opaque.
            Opacity = 100;

            // Only the hidden-to-visible toggle redraws the call list.
            if (this.Visible == true)
                Invoke_CallList();
        }

    // -------------------------------------------------------
    // Operational Methods GUI for Easy Host
    // -------------------------------------------------------

    private void Display_Statuses()
    {
        // Draws three status icons with counts straight onto picHeader; since this uses
        // CreateGraphics the drawing is not kept by the control, so timer1_Tick repeats it every
        // second.
        int DevCount=0;
        int ClientCount=0;

        Graphics gr = picHeader.CreateGraphics();

        gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

        // ----- Calls in list
        
        
        if (CL_Manager.CallsInList > 0)
        {
           // StatusIcons index 5 marks a non-empty call list and index 4 an empty one, following
           // the key order set in the designer.
           gr.DrawImage(StatusIcons.Images[5], 178, 8);
        }
        else
        {
           gr.DrawImage(StatusIcons.Images[4], 178, 8);
        }

        // Counts of 10 or more start 4 pixels further left so two digits stay centred under the
        // icon.
        if (CL_Manager.CallsInList < 10)
        {
           gr.DrawString(CL_Manager.CallsInList.ToString(), Arial10, whiteBrush, 221, 48);
        }
        else
        {
           gr.DrawString(CL_Manager.CallsInList.ToString(), Arial10, whiteBrush, 217, 48);
        }

        // -----  Number of Connected Device(s)
        
        if ((CEHID_Library.DradaRiaDeviceCount > 0)|| CESIP_Library.SipClientConnected)
        {
        // The device count is the number of HID devices plus one for a connected SIP client; HTD
        // clients are not counted.
        DevCount = CEHID_Library.DradaRiaDeviceCount;
        if (CESIP_Library.SipClientConnected) {DevCount++;}


            gr.DrawImage(StatusIcons.Images[1], 244, 8);
            gr.DrawString(DevCount.ToString(), Arial10, whiteBrush, 287, 48);

        }
        else
        {
            gr.DrawImage(StatusIcons.Images[0], 244, 8);
        }

        // -----  Number of Connected Client(s)

        ClientCount = 0;

        // One per connected application socket, so the count runs from 0 to 4.
        if (AppSocket0.Connected == true) {ClientCount++;}
        if (AppSocket1.Connected == true) {ClientCount++;}
        if (AppSocket2.Connected == true) {ClientCount++;}
        if (AppSocket3.Connected == true) {ClientCount++;}

        if (ClientCount > 0)
        {
           gr.DrawImage(StatusIcons.Images[3], 311, 8);
           gr.DrawString(ClientCount.ToString(), Arial10, whiteBrush, 355, 48);
        }
        else
        {
           gr.DrawImage(StatusIcons.Images[2], 311, 8);
        }
        gr.Dispose();
    }

    // -------------------------------------------------------

        private void Invoke_CallList()
        {
            // Library events can arrive off the UI thread; Invoke runs this same method again on
            // the UI thread and blocks the caller until it finishes.
            if (picMain.InvokeRequired == true)
            {
                SetTextCallback d = new SetTextCallback(Invoke_CallList);
                this.Invoke(d, new object[] { });  
            }
            else
            {
                // Showing the call list always makes the window visible and opaque and hides the
                // settings panel first.
                this.Visible = true;
                Opacity      = 100;
                
                ShowHide_Settings(false);
                Display_Statuses();
                Display_CallList();
            }
        }

    // -----------------------------------------------------

        private void Display_CallList()
        {
            int i;
            int Y =10;
            string Node;
            
            // Redraws every stored call onto tCanvas, one 60-pixel row per call, and then shows
            // the bitmap in picMain.
            Graphics gr = Graphics.FromImage(tCanvas);

            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Pen LinePen = new Pen(gray5eBrush, 1);

            // Resizes the window for the current call count; rows past the height allowed in
            // Prepare_Form are still drawn but lie outside picMain's visible area.
            Prepare_Form(CL_Manager.CallsInList);

            // ----- Clear IMAGE
            gr.FillRectangle(blackBrush, 0, 0, tCanvas.Width, tCanvas.Height);

            for (i = 0; i < CL_Manager.CallsInList; i++)
            {
                gr.DrawImage(ListIcons.Images[2], 12, Y);
                Node = CL_Manager.FETCH(i);
                
                // Each record is read at fixed columns, so records shorter than the sentinel text
                // are not expected here.
                if (Node.Substring(0, 21) != "NO DATA/INVALID INDEX")
                {
                // Columns 37 to 61 hold the phone number, which is trimmed and grouped by
                // Format_Phone_Number.
                gr.DrawString(Format_Phone_Number(Node.Substring(37,25).Trim()), Arial18, greenBrush, 62, Y-4);
                // The second line is built from fixed columns: 28 and 25 joined with a slash, 31
                // and 34 as hours and minutes, the trimmed serial at 6 to 20, and the port
                // character at column 23.
                gr.DrawString(Node.Substring(28, 2) + "/" + Node.Substring(25, 2) + " " + Node.Substring(31, 2) + ":" + Node.Substring(34, 2) + "   " + Node.Substring(6,15).Trim() + " / PORT : " + Node.Substring(23, 1), Arial8, grayAABrush, 66, Y + 26);
                }

                
                // Separator 50 pixels below the row top, across picMain's width less margins.
                gr.DrawLine(LinePen, new Point(8,Y+50), new Point(picMain.Width-12,Y+50) );
                Y = Y + nodeHeight;
            }
            
    
            // DUMP IMAGE   
            picMain.Image = tCanvas;
            picMain.Update();
            gr.Dispose();
        }

    // -----------------------------------------------------

        private string Format_Phone_Number(string theNumber)
       {
           string Result = "";
           int i=0;
           int Count=0;

           // Walks the digits from the end and puts a space before the 3rd, 5th, 8th and 11th
           // digit from the right; for example "01112223344" becomes "0 111 222 33 44".
           for (i = theNumber.Length - 1; i >= 0; i--)
           {

            switch(Count) 
            { 
                case 2: Result=" "+Result; break; 
                case 4: Result=" "+Result; break; 
                case 7: Result=" "+Result; break; 
                case 10: Result=" "+Result; break;
            }

            Result=theNumber.Substring(i,1)+Result;
            Count++;
            }

           return Result;
       }

    // -----------------------------------------------------
   
        private void Invoke_DeviceList()
        {
            // Same thread marshalling as Invoke_CallList, but ends by drawing the device list.
            if (picMain.InvokeRequired == true)
            {
                SetTextCallback d = new SetTextCallback(Invoke_DeviceList);
                this.Invoke(d, new object[] { });  
            }
            else
            {
                this.Visible = true;
                Opacity      = 100;
                
                ShowHide_Settings(false);
                Display_Statuses();
                Display_DeviceList();
            }
        }

    // -----------------------------------------------------

        private void Display_DeviceList()
        {
            int i=0; 
            int Y = 10;    
            string Node="";   
            int qty=CEHID_Library.DradaRiaDeviceCount;
            int LcCount=0;
            
            Graphics gr = Graphics.FromImage(tCanvas);

            gr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Pen LinePen = new Pen(gray5eBrush, 1);

            // ----- Clear IMAGE
            gr.FillRectangle(blackBrush, 0, 0, tCanvas.Width, tCanvas.Height);

            // Reserves one row for the "No CID Easy Device" placeholder when no HID device is
            // present, plus one row for a connected SIP client.
            if (qty==0) {LcCount=1;} else {LcCount=qty;}
            if (CESIP_Library.SipClientConnected) {LcCount++;}
            Prepare_Form(LcCount);

            if (qty == 0)
            {
                gr.DrawImage(ListIcons.Images[1], 12, Y);
                gr.DrawString("No CID Easy Device", Arial12, whiteBrush, 62, Y+2);
                gr.DrawString("No Caller ID Device Connected", Arial10, greenBrush, 64, Y+22);
                Y = Y + nodeHeight;
            }
            else
            {
                for (i = 0; i < CEHID_Library.DradaRiaDeviceCount; i++)
                {
                    // The first serial character picks the model text; for a 'D' serial the second
                    // character is shown as the port count.
                    if (CEHID_Library.devInfoList[i].DeviceSerialNumber[0] == 'C') { Node = "CID Device : " + "CID Easy v3"; }
                    if (CEHID_Library.devInfoList[i].DeviceSerialNumber[0] == 'D') { Node = "CID Device : " + "CID Easy v4 - ("+ CEHID_Library.devInfoList[i].DeviceSerialNumber[1]+" port)"; }

                    gr.DrawImage(ListIcons.Images[0], 12, Y);
                    gr.DrawString(CEHID_Library.devInfoList[i].DeviceSerialNumber, Arial12, whiteBrush, 62, Y+2);
                    gr.DrawString(Node, Arial10, greenBrush, 64, Y+22);


                    gr.DrawLine(LinePen, new Point(8,Y+50), new Point(picMain.Width-12,Y+50) );

                    // write text positions:
                    Y = Y + nodeHeight;
                }
            }

            // The SIP client row is drawn after the HID rows or the placeholder row.
            if (CESIP_Library.SipClientConnected)
            {
                Node = "VoIP/SoftPhone Client Connected";
                gr.DrawImage(ListIcons.Images[0], 12, Y);
                gr.DrawString("VoIP/SoftPhone (" + CESIP_Library.SIPDomainIP + ")", Arial12, whiteBrush, 62, Y + 2);
                gr.DrawString(Node, Arial10, greenBrush, 64, Y + 22);
                Y = Y + nodeHeight;
            }
    
            // DUMP IMAGE   
            picMain.Image = tCanvas;
            picMain.Update();
            gr.Dispose();
        }

    // -------------------------------------------------------

        private void Prepare_Form(int NodesCount)
        {
            int NodesCountMaxDisplayed=0;
            int H_MaxAllowed;

            NodesCountMaxDisplayed=NodesCount;
            // Caps the window at 80 percent of the virtual screen height; e.g. on a 1080-pixel
            // screen with the 77 and 78 pixel header and footer from the designer, 20 rows need
            // 1355 pixels, over the 864 allowed, so (864 - 155) / 60 gives 11 rows and a height of
            // 815.
            if(NodesCount*nodeHeight+picHeader.Height+picFooter.Height>SystemInformation.VirtualScreen.Height*0.8)
            {
            H_MaxAllowed=Convert.ToInt16(SystemInformation.VirtualScreen.Height*0.8)-(picHeader.Height+picFooter.Height);
            NodesCountMaxDisplayed=H_MaxAllowed/nodeHeight;
            
            }

            // Form pixels in this colour become transparent, leaving only the picture boxes
            // visible.
            this.TransparencyKey=colorTransparent;
            this.BackColor = colorTransparent;
            this.Height = NodesCountMaxDisplayed*nodeHeight+picHeader.Height+picFooter.Height;
            this.Width = 390;

    	    // Anchors the window's bottom-right corner 10 pixels clear of the taskbar gap on the
    	    // virtual screen, so a height change moves the top edge.
    	    this.Left = SystemInformation.VirtualScreen.Width-(this.Width + BoundsWidth+ 10);
            this.Top = SystemInformation.VirtualScreen.Height-(this.Height + BoundsHeight+ 10);

            picHeader.Left = 0;
            picHeader.Top = 0;

            picFooter.Left = 0;
            picFooter.Top = this.Height - picFooter.Height;

            picMain.BackColor= Color.Black;
            picMain.Left = 3;
            picMain.Top = picHeader.Height;
            picMain.Width=384;
            // picMain and picSettings reach 5 pixels past the header-to-footer gap.
            picMain.Height = this.Height - (picHeader.Height + picFooter.Height)+5;

            picSettings.BackColor= Color.Black;
            picSettings.Left = 3;
            picSettings.Top = picHeader.Height;
            picSettings.Width=384;
            picSettings.Height = this.Height - (picHeader.Height + picFooter.Height)+5;
            

            lblSettings1.BackColor =  Color.Black;
            lblSettings2.BackColor =  Color.Black;
            lblSettings3.BackColor =  Color.Black;

            this.BackColor = colorTransparent;
        }

    // -------------------------------------------------------

        private void timer1_Tick(object sender, EventArgs e)
        {

            // Swap the application icon index for Blinking the TrayIcon from 0 to 1
            if(TrayIconIndex==0) 
            {
                // Alternates between frame 0 and frame 1 or 2 every second, so the second frame
                // shows whether any HID device or SIP client is present.
                if ((CEHID_Library.DradaRiaDeviceCount>0) || (CESIP_Library.SipClientConnected))
                {
                    TrayIconIndex = 1;
                }
                else
                {
                    TrayIconIndex = 2;
                }
            }
            else
            {
                TrayIconIndex = 0;
            }
            trayIcon.Icon.Dispose();
            trayIcon.Icon = icons[TrayIconIndex];
            if (this.Visible == true)
            {
                // The cursor counts as over the window when it is right of the left edge and below
                // the top edge; the window hides on the sixth tick in a row outside that area.
                if ((Cursor.Position.X > this.Left) && (Cursor.Position.Y > this.Top))
                {
                    autoHideCounter = 0;
                }
                else
                {
                    autoHideCounter++;
                    if (autoHideCounter > 5)
                    {
                        this.Visible = false;
                        ShowHide_Settings(false);
                        autoHideCounter = 0;
                    }
                }
            }

            // Status icons are redrawn every tick because CreateGraphics output on picHeader is
            // not kept.
            Display_Statuses();

            // ----- Android client watchdogs (once a second)
            if (CEHTD_Library != null) CEHTD_Library.CheckClientConnections();

            // ----- Web Posting of Data
            if (WebPostCounter == 0)
            {
            	// WebPostCounter holds -1 while a post runs and goes back to 0 afterwards, so a
            	// post is tried on every tick while the list has calls; a WebException is ignored
            	// and the next tick tries again.
            	if (CL_Manager.CallsInList > 0)
            	{
                    WebPostCounter = -1;
                    try { Post_Data_toWeb(); } catch (WebException) { }
                    WebPostCounter = 0;
            	}
            }
            else
            { 
            	if (WebPostCounter > 0)
            	{   
            		WebPostCounter--;
            	}
            }
            
        }

    // ------------------------------------------
    // DRAWING CALL LIST
    // ------------------------------------------

        private void FormMain_Paint(object sender, PaintEventArgs e)
        {
            // Draws gray side borders at x=2 and x=387 for the full form height.
            Graphics g = this.CreateGraphics();

            Brush LineColor = new SolidBrush(Color.FromArgb(126, 126, 126));
            Pen LinePen = new Pen(LineColor, 1);

            g.DrawLine(LinePen, new Point(2, 0), new Point(2, this.Height));
            g.DrawLine(LinePen, new Point(387, 0), new Point(387, this.Height));
            LinePen.Dispose(); LineColor.Dispose(); g.Dispose();
        }

    // ------------------------------------------

        private void picFooter_MouseUp(object sender, MouseEventArgs e)
        {
            int Ret=-1;
            
            // The footer has three square hot spots about 37 pixels wide at 13, 58 and 103 pixels
            // from its left edge; a release outside them only hides the settings panel.
            if ((e.X > 13) && (e.X < 50) && (e.Y > 13) && (e.Y < 50)) {Ret = 1;}
            if ((e.X > 58) && (e.X < 96) && (e.Y > 13) && (e.Y < 50)) {Ret = 2;}
            if ((e.X > 103) && (e.X < 140) && (e.Y > 13) && (e.Y < 50)) {Ret = 3;}
            
            ShowHide_Settings(false);
                              
            switch (Ret)
            {
                case 1: Display_CallList();break;
                case 2: Display_DeviceList(); break;
                // The settings view uses a 3-row window; the checkbox images are painted after the
                // panel is shown, because CreateGraphics drawing on hidden controls does not
                // remain.
                case 3: Prepare_Form(3); ShowHide_Settings(true); set_CheckBox1_Image(); set_CheckBox2_Image(); set_CheckBox3_Image();break;
            }
        }


    // ------------------------------------------

        private void ShowHide_Settings(bool Vsbl)
        {
        // Refresh Controls Before Toggling visibility
            picSettings.Refresh();
            // Controls are refreshed before the visibility change and updated afterwards, so each
            // toggle is repainted at once.
            CheckBox1.Refresh();
            CheckBox2.Refresh();
            CheckBox3.Refresh();

        // Toggle visibility !

            picSettings.Visible = Vsbl;
            CheckBox1.Visible   = Vsbl;
            CheckBox2.Visible   = Vsbl;
            CheckBox3.Visible   = Vsbl;
            lblSettings1.Visible   = Vsbl;
            lblSettings2.Visible   = Vsbl;
            lblSettings3.Visible   = Vsbl;
            ClearButton.Visible    = Vsbl;

        // Refresh Controls After Toggling visibility
            CheckBox1.Update();
            CheckBox2.Update();
            CheckBox3.Update();
            picSettings.Update();
            this.Update();

        }
    // ------------------------------------------

        private void CheckBox1_Click(object sender, EventArgs e)
        {
            // Each click flips the Tag between "0" and "1", writes the matching registry string,
            // saves the registry and updates the flag used by NewCallOccured, then repaints the
            // box.
            if (CheckBox1.Tag == "0") 
            { 
                CheckBox1.Tag = "1"; 
                REG_Manager.PopUpMode = "POP-UP";
                REG_Manager.Save_Registry();
                Settings_PopUpOnEvent = true;
            }
            else 
            { 
                CheckBox1.Tag = "0"; 
                REG_Manager.PopUpMode = "NOTHING";
                REG_Manager.Save_Registry();
                Settings_PopUpOnEvent = false;
            }
            set_CheckBox1_Image();
        }

    // ------------------------------------------

        private void CheckBox2_Click(object sender, EventArgs e)
        {
            // Same toggle for server mode, saving "TRUE" or "FALSE"; NewCallOccured reads the
            // registry string directly.
            if (CheckBox2.Tag == "0") 
            { 
                CheckBox2.Tag = "1"; 
                REG_Manager.ServerMode = "TRUE";
                REG_Manager.Save_Registry();
                Settings_ServerMode = true;
            }
            else 
            { 
                CheckBox2.Tag = "0"; 
                REG_Manager.ServerMode = "FALSE";
                REG_Manager.Save_Registry();
                Settings_ServerMode = false;
            }
            set_CheckBox2_Image();
        }

    // ------------------------------------------

        private void CheckBox3_Click(object sender, EventArgs e)
        {
            // Same toggle for logger mode, saving "TRUE" or "FALSE".
            if (CheckBox3.Tag == "0") 
            { 
                CheckBox3.Tag = "1"; 
                REG_Manager.LoggerMode = "TRUE";
                REG_Manager.Save_Registry();
                Settings_LoggerMode = true;
            }
            else 
            { 
                CheckBox3.Tag = "0"; 
                REG_Manager.LoggerMode = "FALSE";
                REG_Manager.Save_Registry();
                Settings_LoggerMode = false;
            }
            set_CheckBox3_Image();
        }

    // ------------------------------------------

        private void set_CheckBox1_Image()
        {
            Graphics gr ;
            gr = CheckBox1.CreateGraphics();
            // cbImages index 0 is the unchecked picture and 1 the checked one; the image is drawn
            // over the control and is not kept across repaints.
            if (CheckBox1.Tag == "0") { gr.DrawImage(cbImages.Images[0], 0, 0); }
            else { gr.DrawImage(cbImages.Images[1], 0, 0); }
            gr.Dispose();
        }

    // ------------------------------------------

        private void set_CheckBox2_Image()
        {
            Graphics gr ;
            gr = CheckBox2.CreateGraphics();
            if (CheckBox2.Tag == "0") { gr.DrawImage(cbImages.Images[0], 0, 0); }
            else { gr.DrawImage(cbImages.Images[1], 0, 0); }
            gr.Dispose();
        }
    // ------------------------------------------

        private void set_CheckBox3_Image()
        {
            Graphics gr ;
            gr = CheckBox3.CreateGraphics();
            if (CheckBox3.Tag == "0") { gr.DrawImage(cbImages.Images[0], 0, 0); }
            else { gr.DrawImage(cbImages.Images[1], 0, 0); }
            gr.Dispose();
        }

    // ------------------------------------------

        private void ClearButton_MouseDown(object sender, MouseEventArgs e)
        {
            Graphics gr ;
            gr = ClearButton.CreateGraphics();
            // Draws the pressed picture while the mouse button is down.
            gr.DrawImage(btImages.Images[1], 0, 0);
            gr.Dispose();
        }
        private void ClearButton_MouseUp(object sender, MouseEventArgs e)
        {
            Graphics gr ;
            gr = ClearButton.CreateGraphics();
            gr.DrawImage(btImages.Images[0], 0, 0);
            gr.Dispose();

            // The list is cleared on mouse-up rather than in the empty Click handler, then the
            // window shows the now empty call list.
            CL_Manager.CLEARLIST();
            Invoke_CallList();
        }

    // ------------------------------------------

        private void Post_Data_toWeb()
        {

            bool PostSucceed = false;
            string UrlToPost = "";

            // Builds the post URL from call-list entry 0 and WebAppURL; the sentinel text means
            // there is nothing to send.
            UrlToPost = CL_Manager.FETCH_DATA_POST_FORMAT(0, WebAppURL);


            if (UrlToPost != "NO DATA/INVALID INDEX") 
                        {
                            using (var client = new WebClient())
                            {
                                //This prepares our request....
                                System.Collections.Specialized.NameValueCollection postData = new NameValueCollection();

                                //...and here we send our request getting any return
                                byte[] result = client.UploadValues(UrlToPost, postData);

                                //Now to interpret the returned data
                                string Reply = Encoding.Default.GetString(result);

                                // Only an exact three-character "ACK" reply counts as success; any
                                // other reply leaves the entry in place for the next tick.
                                if (Reply.Length == 3)
                                {
                                    PostSucceed = (Reply.Substring(0, 3) == "ACK");
                                }
                                
                            }
                         }
               if (PostSucceed)
                 {
                    // Entry 0 is deleted only after the server accepts it, so calls are posted one
                    // per tick in list order.
                    CL_Manager.KILL(0);
                            if(Settings_PopUpOnEvent==true)
                     {
                         Invoke_CallList();
                     }

                 }
        }

    // ------------------------------------------

        private void Log_The_Call(string sDeviceSerial,char sPort,string sYear,string sMonth,string sDay,string sHour,string sMinute,string sNumber)
        {

// "SERIAL","PORT","MM/DD/YYYY","HH:MM","NUMBER"
            Directory.CreateDirectory(REG_Manager.LogFilePath);
            // One file per day under LogFilePath, named with day and month without leading zeros
            // and a four-digit year, and dated by this PC's clock even when the call time came
            // from the device.
            string fpath=Path.Combine(REG_Manager.LogFilePath,"CALL-LOG-" + string.Format("{0:d-M-yyyy}", DateTime.Now) + ".TXT");
            StreamWriter xFile = File.AppendText(fpath);
                // Writes one line of five double-quoted, comma-separated fields: serial, port,
                // month/day/year and hour:minute, and the number.
                xFile.Write('"');
                xFile.Write(sDeviceSerial);
                xFile.Write('"');
                xFile.Write(',');
                xFile.Write('"');
                xFile.Write(sPort);
                xFile.Write('"');
                xFile.Write(',');
                xFile.Write('"');
                xFile.Write(sMonth + "/" + sDay + "/" + sYear);
                xFile.Write('"');
                xFile.Write(',');
                xFile.Write('"');
                xFile.Write(sHour + ":" + sMinute);
                xFile.Write('"');
                xFile.Write(',');
                xFile.Write('"');
                xFile.Write(sNumber);
                xFile.Write('"');
                xFile.WriteLine("");
             xFile.Close();


        }

    // ------------------------------------------

        private void ClientSocketDataArrival_0(string packet)
        {
            string Letter = packet;
            string Parameter = "0";

            // Only text before the first CRLF is handled; a packet without CRLF, or one starting
            // with it, gets no reply.
            if (Letter.IndexOf("\r\n") > 0)
            {
                // The added space means Split always returns at least two parts, so "STATUS\r\n"
                // yields the command "STATUS" with an empty parameter and "DATA 3\r\n" yields
                // "DATA" with "3".
                Letter = Letter.Substring(0, Letter.IndexOf("\r\n")) + " ";
                string[] words = Letter.Split(' ');

                // A line starting with a space gives an empty first word and is ignored.
                if (words[0].Length > 0)
                {

                    Letter = words[0];
                    if (words.Length > 1) { Parameter = words[1]; }

                    string Answer = Handle_Host_Command(AppSocket0, Letter, Parameter);
                    AppSocket0.Send(AppSocket0.theSocket, Answer);
                }
            }
        }
        /// <summary>
        /// Same parsing as ClientSocketDataArrival_0, replying on socket 1.
        /// </summary>
        private void ClientSocketDataArrival_1(string packet)
        {
            string Letter = packet;
            string Parameter = "0";

            if (Letter.IndexOf("\r\n") > 0)
            {
                Letter = Letter.Substring(0, Letter.IndexOf("\r\n")) + " ";
                string[] words = Letter.Split(' ');

                if (words[0].Length > 0)
                {

                    Letter = words[0];
                    if (words.Length > 1) { Parameter = words[1]; }

                    string Answer = Handle_Host_Command(AppSocket1, Letter, Parameter);
                    AppSocket1.Send(AppSocket1.theSocket, Answer);
                }
            }
        }

        /// <summary>
        /// Same parsing as ClientSocketDataArrival_0, replying on socket 2.
        /// </summary>
        private void ClientSocketDataArrival_2(string packet)
        {
            string Letter = packet;
            string Parameter = "0";

            if (Letter.IndexOf("\r\n") > 0)
            {
                Letter = Letter.Substring(0, Letter.IndexOf("\r\n")) + " ";
                string[] words = Letter.Split(' ');

                if (words[0].Length > 0)
                {

                    Letter = words[0];
                    if (words.Length > 1) { Parameter = words[1]; }

                    string Answer = Handle_Host_Command(AppSocket2, Letter, Parameter);
                    AppSocket2.Send(AppSocket2.theSocket, Answer);
                }
            }
        }

        /// <summary>
        /// Same parsing as ClientSocketDataArrival_0, replying on socket 3.
        /// </summary>
        private void ClientSocketDataArrival_3(string packet)
        {
            string Letter = packet;
            string Parameter = "0";

            if (Letter.IndexOf("\r\n") > 0)
            {
                Letter = Letter.Substring(0, Letter.IndexOf("\r\n")) + " ";
                string[] words = Letter.Split(' ');

                if (words[0].Length > 0)
                {

                    Letter = words[0];
                    if (words.Length > 1) { Parameter = words[1]; }

                    string Answer = Handle_Host_Command(AppSocket3, Letter, Parameter);
                    AppSocket3.Send(AppSocket3.theSocket, Answer);
                }
            }
        }

        private void AppClientArrival(int SocketIndex)
        {

        }

        private void AppClientLeave(int SocketIndex)
        {

        }


    // ------------------------------------------
        private string Handle_Host_Command(AppSocketLibrary.ApplicationSocket tSocket, string sCommand, string sParameter)
        {

            string Result = "";
            int ListIndex = 0;

            // The socket's endpoints are used by HALO; its index limits COUNT, DATA and KILL for
            // sockets other than 0.
            Socket handler     = tSocket.theSocket;
            int    SocketIndex = tSocket.Index;


            //  +----------------------------------+ 
            //  | PARSING COMMANDS FROM INCOMING   | 
            //  | MESSAGES                         | 
            //  +----------------------------------+ 


            if (!int.TryParse(sParameter, out ListIndex))
            {
                // A parameter that is not an integer, including the empty one from a bare command,
                // becomes list index 0.
                ListIndex = 0;
            }

            // Matching is exact and case-sensitive; TIME returns an empty string and any unknown
            // word returns an "Undefined Command" line naming it.
            switch(sCommand) 
            {
                 case "HALO":
                     Result = Exec_HALO(handler);
                     break; 
                 case "STATUS": 
                     Result = Exec_STATUS(); 
                     break; 
                 case "TIME": 
                     break; 
                 case "METRICS": 
                     Result = Exec_METRICS(); 
                     break; 
                 case "COUNT": 
                     Result = Exec_COUNT(tSocket.Index);
                     break; 
                 case "DATA": 
                     Result = Exec_DATA(tSocket.Index,ListIndex);
                     break; 
                 case "KILL": 
                     Result = Exec_KILL(tSocket.Index,ListIndex);
                     break; 
                 case "QUERY": 
                     Result = Exec_QUERY(sParameter);
                     break; 
                 case "_NEWCALL_": 
                     Result = Exec_NEWCALL();
                     break; 
                 case "RPTCALL": 
                     Result = Exec_RPTCALL();
                     break; 
                default:
                     Result = "Undefined Command : [" + sCommand + "]";
                     break;
            }

            return Result; 

        }
    // ------------------------------------------

        private string Exec_HALO(Socket handler)
       {
           string Result="";
           string LocalIP="";
           string RemoteIP="";


           byte TAB=0x09;

           // Reports this socket's local and remote IP addresses, without ports, from its
           // IPEndPoints.
           LocalIP  = Convert.ToString(((IPEndPoint)handler.LocalEndPoint).Address);
           RemoteIP = Convert.ToString(((IPEndPoint)handler.RemoteEndPoint).Address);

           // The four fields VERSION, LOCALIP, REMOTEIP and METRICS are separated by tab
           // characters.
           Result = "HALO=VERSION:["+ProtocolVersion+"] "+Convert.ToChar(TAB);
           Result = Result + "LOCALIP:[" + LocalIP + "] "+Convert.ToChar(TAB);
           Result = Result + "REMOTEIP:[" + RemoteIP + "]"+Convert.ToChar(TAB);
           Result = Result + "METRICS:[1]";

           return Result;

       }
    // ------------------------------------------

        private string Exec_STATUS()
        {
            // *** VALUES DESCRIPTION ***
            // DEVICE PLUGGED / DEVICE UNPLUGGED

            string Result = "STATUS=[";

            // Reports DEVICE PLUGGED when at least one HID device or a SIP client is connected.
            if ((CEHID_Library.DradaRiaDeviceCount>0) || CESIP_Library.SipClientConnected)
            {
                Result = Result + "DEVICE PLUGGED" ;
            } 
            else
            {
                Result = Result + "DEVICE UNPLUGGED";
            }
            Result = Result + "]";
            return Result; 
        }
    // ------------------------------------------

        private string Exec_COUNT(int SocketIndex)
        {
            string Result;
            // Only socket 0 gets the real call count; the other sockets always get COUNT=0.
            if (SocketIndex == 0) { Result = "COUNT=" + Convert.ToString(CL_Manager.CallsInList); } else { Result = "COUNT=0"; }
            return Result; 
        }
    // ------------------------------------------

        private string Exec_METRICS()
        {
            string Result = "METRICS=1";
            return Result; 
        }
    // ------------------------------------------

        private string Exec_QUERY(string sParameter)
       {
           string Result;
           string Entry;
           string Decoder;
           
           int k= 0;
           byte Cvalue=0;

            Result="";

            // The parameter must hold at least 144 characters: 16 index characters followed by a
            // 128-character table; shorter input returns "QUERY[]".
            if (sParameter == null || sParameter.Length < 16 + 128)
            {
                return "QUERY[" + Result + "]";
            }

             Entry=sParameter.Substring(0,16);
             Decoder=sParameter.Substring(16,128);
            
            for(k=0;k<16;k++)            
            {
                // Each index character's code, cut to a byte, selects a table character counting
                // from 1, e.g. code 3 selects the third; codes 0 and above 128 add nothing.
                Cvalue=(byte)Entry[k];
                if (Cvalue >= 1 && Cvalue <= Decoder.Length)
                {
                    Result=Result+Decoder[Cvalue-1];
                }
            }
            
            Result="QUERY["+Result+"]";

            return Result; 
        }

    // ------------------------------------------

        private string Exec_DATA(int SocketIndex, int ListIndex)
        {
            string Result; 
            // Socket 0 receives the record at the requested index; other sockets get FETCH(-1)
            // under the same DATA[n]= heading.
            if (SocketIndex == 0) { Result = "DATA[" + Convert.ToString(ListIndex) + "]=" + CL_Manager.FETCH(ListIndex); } else { Result = "DATA[" + Convert.ToString(ListIndex) + "]=" + CL_Manager.FETCH(-1);}
            return Result;
        }
    // ------------------------------------------

        private string Exec_KILL(int SocketIndex, int Index)
        {
            string Result; 
            
            // Socket 0 deletes the requested entry, other sockets call KILL(-1); in pop-up mode
            // the call list is redrawn afterwards.
            if (SocketIndex == 0) { Result = "KILLED[" + Convert.ToString(Index) + "]=[" + CL_Manager.KILL(Index) + "]"; } else { Result = "KILLED[" + Convert.ToString(Index) + "]=[" + CL_Manager.KILL(-1) + "]"; }
            
            if (Settings_PopUpOnEvent == true)
            {
                Invoke_CallList();
            }

            return Result;
        }

    // ------------------------------------------

        private string Exec_NEWCALL()
        {
            string Result; 
            // Fixed reply, sent to socket 0 by NewCallOccured as a new-call notice.
            Result = "NEWCALL=[0]";
            return Result; 
        }
    // ------------------------------------------

        private void ClearButton_Click(object sender, EventArgs e)
        {

        }
        private void picHeader_Click(object sender, EventArgs e)
        {

        }
        private string Exec_RPTCALL()
        {
            string Result;

            // Wraps call-list entry 0 in brackets; NewCallOccured sends this to sockets 1 to 3.
            Result = "RPTCALL=["+CL_Manager.FETCH(0)+"]";
            return Result;
        }
                           
    }
}
