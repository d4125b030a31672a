/*
 * Loads the program's options from a per-version key under HKEY_CURRENT_USER and writes any
 * missing value back with its default. It then asks a remote license check whether the SIP and HTD
 * features may be enabled. Load_Registry must run before Parse_Parameters, which turns the string
 * fields into typed values in the static Settings class. SetRegistry, Save_Registry and
 * Register_VOIP_Client write single values back to the same key, reopening it on each call. The
 * key name depends on the product version, which the constructor fixes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;
using System.Collections.Specialized;

namespace EasyHost
{
    public class RegClass
    {
        private string regGroup = "Easy Host x.x";

        // base parameters
        private string initial_presetFor = "";
        /// <summary>
        /// "0" means no HTD client socket; Load_Registry enables HTD only when this value parses
        /// above zero.
        /// </summary>
        private string initial_androidClientSocket = "0";
        private string initial_sipEnabled = "FALSE";

        public string appCaption;
        public string presettedFor;

        public string hidVID;
        public string hidPID;

        public string PopUpMode;
        public string ServerMode;

        /// <summary>
        /// Filled from the comma-separated AppSocketString; slots with no matching entry keep "0".
        /// </summary>
        public string[] ApplicationSockets = new string[] { "0", "0", "0", "0" };

        public string LoggerMode;

        public String AppSocketString;
        public string LogFilePath;

        public string WebAppURL;

        public string UseLocalTime;
        public string SerialPrefixFilter;
        public string RegionalNumberFormat;

        public string enableCheckDigitControl;

        /// <summary>
        /// Set only by CheckLicenses from the license response, never read from the registry.
        /// </summary>
        public Boolean sipEnabled = false;
        public string SIPClientIP;
        public string SIPDomainIP;
        public string SIPPort;
        public string SIPUserId;
        public string SIPPassword;
        public string ExcludeRules;

        public Boolean htdEnabled = false;
        public string HtdClientSocket;
        /// <summary>
        /// Client count taken from the license response; it stays 0 when the license check fails or
        /// reports no license.
        /// </summary>
        public int htdClientLimit = 0;

        public string FollowLineEvents;

        /// <summary>
        /// Set when the settings key did not exist yet; it forces isAdminRequired.
        /// </summary>
        private Boolean isFirstRun = false;
        public Boolean isAdminRequired = false;

        string userDocFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public RegClass()
        {
            // Application.ProductVersion must parse as a Version, otherwise the constructor
            // throws.
            Version ver = new Version( System.Windows.Forms.Application.ProductVersion );
            regGroup = "Easy Host " + ver.Major.ToString() + "." + ver.Minor.ToString();
        }

        public void Load_Registry()
        {
            // The key is opened writable because getRegisteryValue stores defaults for missing
            // values.
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\Obretra Software\\CID Easy\\" + regGroup, true);

            if (reg == null)
            {
                // On a first run the key is created empty, so every read below writes its default.
                isFirstRun = true;
                reg = Registry.CurrentUser.CreateSubKey("Software\\Obretra Software\\CID Easy\\" + regGroup);
            }

            appCaption = getRegisteryValue( reg, "@AppCaption", "Easy Host" );
            presettedFor = getRegisteryValue(reg, "@Presetted For", initial_presetFor);

            hidVID = getRegisteryValue( reg, "DevVID", "0x1234" );
            hidPID = getRegisteryValue( reg, "DevPID", "0x0001" );

            PopUpMode = getRegisteryValue( reg, "Pop-Up On Event", "POP-UP" );
            AppSocketString = getRegisteryValue( reg, "Application Socket", "1468" );
            ServerMode = getRegisteryValue( reg, "Run As Server", "TRUE" );
            LoggerMode = getRegisteryValue( reg, "Run As Logger", "FALSE" );

            LogFilePath = getRegisteryValue( reg, "Log Directory", userDocFolder + @"\CID Easy\Logs" );

            WebAppURL = getRegisteryValue( reg, "Web App URL", "--http://www.xyz.com/callerid.php?caller=<Caller>&callee=<Callee>&devserial=<DeviceSerial>&inpport=<InputPort>&date=<Year><Month><Day>&time=<Hour><Minute>&extrainfoyouneed1=123&extrainfoyouneed2=123&extrainfoyouneed3=123" );
            UseLocalTime = getRegisteryValue( reg, "Use Local Time", "TRUE" );
            SerialPrefixFilter = getRegisteryValue( reg, "Serial Prefix Filter", "X" );
            enableCheckDigitControl = getRegisteryValue( reg, "Enable Check Digit Control", "TRUE" );
            ExcludeRules = getRegisteryValue(reg, "Exclude Rules", "9,+9,009,09" );
            RegionalNumberFormat = getRegisteryValue(reg, "Regional Number Format", "XXX XXX XXX XXX XXXX" );

            FollowLineEvents = getRegisteryValue( reg, "Follow Line Events", "FALSE" );
            
            HtdClientSocket = getRegisteryValue(reg, "Android Client Socket", initial_androidClientSocket);
            // Convert.ToInt32 throws FormatException if the stored socket value is not an integer.
            htdEnabled = (Convert.ToInt32(HtdClientSocket) > 0);

            // Example: "1468, 1470" gives 1468, 1470, 0, 0 after trimming; entries past the fourth
            // are ignored.
            string[] appSockets = AppSocketString.Split(',');
            for (int k = 0; k < ApplicationSockets.Length; k++)
            {
                if( k <= appSockets.GetUpperBound(0) ) ApplicationSockets[k] = appSockets[k].Trim();
            }

            LoadSipParameters(reg);
            // CheckLicenses reads presettedFor and HtdClientSocket, so it must run after both are
            // loaded; it may override sipEnabled and htdEnabled.
            CheckLicenses();

            // Admin rights are needed on the first run or when either licensed feature ends up
            // enabled.
            isAdminRequired = (isFirstRun||sipEnabled||htdEnabled);
            reg.Close();
        }

        public void SetApplicationAutoStart()
        {
            string basePath = Path.GetDirectoryName( Application.ExecutablePath );
            // CreateSubKey opens the Windows Run key, or creates it if missing, so that the
            // executable starts at user logon.
            RegistryKey reg = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
            reg.SetValue("Auto Start Easy Host 2", basePath + @"\EasyHost.Exe");
            reg.Close();
        }

        private void LoadSipParameters( RegistryKey Reg)
        {
            SIPClientIP = getRegisteryValue(Reg, "SIP Client Ip", "(localip)");
            SIPDomainIP = getRegisteryValue(Reg, "SIP Domain Name or Ip", "");
            SIPPort = getRegisteryValue(Reg, "SIP Port", "");
            SIPUserId = getRegisteryValue(Reg, "SIP User Id", "");
            SIPPassword = getRegisteryValue(Reg, "SIP Password", "");
        }

        /// <summary>
        /// Updates both the in-memory fields and the registry; each SetRegistry call opens the key
        /// separately.
        /// </summary>
        public void Register_VOIP_Client(string uid, string pwd)
        {
            SIPUserId = uid;
            SIPPassword = pwd;
            SetRegistry("SIP User Id", uid);
            SetRegistry("SIP Password", pwd);
        }

        /// <summary>
        /// Only these three options are written back; the others reach the registry only as
        /// defaults on first read.
        /// </summary>
        public void Save_Registry()
        {
            SetRegistry("Pop-Up On Event", PopUpMode);
            SetRegistry("Run As Server", ServerMode);
            SetRegistry("Run As Logger", LoggerMode);
        }

        /// <summary>
        /// Returns the stored value, or stores and returns rDefault when the value is absent. The
        /// string cast throws InvalidCastException if a value was stored as a non-string type such
        /// as a DWORD.
        /// </summary>
        private string getRegisteryValue(RegistryKey Reg, string rKey, string rDefault)
        {
            string retVal = "";
            String rVal = (string)Reg.GetValue(rKey);

            if (rVal == null)
            {
                Reg.SetValue(rKey, rDefault);
                retVal = rDefault;
            }
            else
            {
                retVal = rVal;
            }
            return retVal;
        }

        /// <summary>
        /// Opens the key afresh so it also works before Load_Registry, and creates the key when it
        /// is missing.
        /// </summary>
        public void SetRegistry(string theKey, string theValue)
        {
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\Obretra Software\\CID Easy\\" + regGroup, true);
            if (reg == null) reg = Registry.CurrentUser.CreateSubKey("Software\\Obretra Software\\CID Easy\\" + regGroup);
            reg.SetValue(theKey, theValue);
            reg.Close();
        }

        /// <summary>
        /// Must run after Load_Registry. Booleans are true only for "TRUE" in any letter case. The
        /// base-16 conversion accepts a "0x" prefix, so "0x1234" becomes 4660.
        /// </summary>
        public void Parse_Parameters()
        {
            Settings.appCaption = appCaption;

            Settings.hidVID = Convert.ToInt32(hidVID, 16);
            Settings.hidPID = Convert.ToInt32(hidPID, 16);

            Settings.PopUpMode = PopUpMode;
            Settings.ServerMode = (ServerMode.ToUpper() == "TRUE");
            Settings.LoggerMode = (LoggerMode.ToUpper() == "TRUE");
            
            Settings.LogFilePath = LogFilePath;
            Settings.WebAppURL = WebAppURL;

            Settings.UseLocalTime = (UseLocalTime.ToUpper() == "TRUE");
            Settings.SerialPrefixFilter = SerialPrefixFilter;
            Settings.enableCheckDigitControl = (enableCheckDigitControl.ToUpper() == "TRUE");
            Settings.ExcludeRules = ExcludeRules;
            Settings.FollowLineEvents = ( FollowLineEvents.ToUpper() == "TRUE" );

            // TryParse stores 0 on failure, so a slot holding "abc" becomes 0.
            int.TryParse(ApplicationSockets[0], out Settings.ApplicationSockets[0]);
            int.TryParse(ApplicationSockets[1], out Settings.ApplicationSockets[1]);
            int.TryParse(ApplicationSockets[2], out Settings.ApplicationSockets[2]);
            int.TryParse(ApplicationSockets[3], out Settings.ApplicationSockets[3]);

            Settings.sipEnabled = sipEnabled;
            Settings.SIPClientIP = this.SIPClientIP;
            Settings.SIPDomainIP = this.SIPDomainIP;
            // The default empty SIPPort parses to 0.
            int.TryParse(this.SIPPort, out Settings.SIPPort);

            Settings.RegionalNumberFormat = RegionalNumberFormat;

            Settings.htdEnabled = htdEnabled;
            int.TryParse(HtdClientSocket, out Settings.HtdClientSocket);
            Settings.HtdClientLimit = htdClientLimit;
        }

        /// <summary>
        /// Sends the machine name and a '|'-joined key list in the query string as an empty POST,
        /// then checks the response text for fixed markers.
        /// </summary>
        private void CheckLicenses()
        {
            string mName = System.Environment.MachineName;
            string macs = GetMacAddresses();
            // A preset value is appended as an extra key, for example "001122AABBCC|X".
            if (presettedFor != "") macs += "|" + presettedFor;

            string url = "http://www.vendor.example/lic-tools/check-eh-license.php?prg=easyhost&mac=" + mName + "&keys=" + macs;

            // Any exception is caught, so on a network or parse failure sipEnabled stays false and
            // htdEnabled keeps the value computed from the socket setting.
            try
            {
                using (WebClient wc = new WebClient())
                {

                    NameValueCollection postData = new NameValueCollection();

                    byte[] response = wc.UploadValues(url, postData);
                    // The response bytes are decoded with the system's default ANSI code page.
                    string strResult = System.Text.Encoding.Default.GetString(response);

                    // When licensed, SIP follows the "SIP":"1" marker, and HTD is reset before
                    // being read from its own field.
                    if (strResult.Length >= 0 && strResult.Contains("\"EHLICENSE\":\"LICENSED\""))
                    {
                        sipEnabled = strResult.Contains("\"SIP\":\"1\"");
                        if (sipEnabled == false) SetRegistry("Sip Enabled", "FALSE");

                        htdEnabled = false;
                        htdClientLimit = 0;

                        if (strResult.Contains("\"HTD\":"))
                        {
                            // Takes the three characters after "HTD": and removes quotes; for
                            // example, "HTD":"5", gives "5" and then 5. Convert.ToByte throws
                            // outside 0–255, and that exception falls to the catch below.
                            htdClientLimit = Convert.ToByte(strResult.Substring(strResult.IndexOf("\"HTD\":") + 6, 3).Replace("\"", ""));
                            // HTD needs both a licensed count above zero and a configured socket
                            // above zero.
                            htdEnabled = (htdClientLimit > 0 && Convert.ToInt32(HtdClientSocket) > 0);
                            SetRegistry("Android Client Limit", Convert.ToString(htdClientLimit));
                            // Resetting the socket makes the next Load_Registry compute htdEnabled
                            // as false.
                            if (htdClientLimit == 0) SetRegistry("Android Client Socket", "0");
                        }
                    }

                    // This marker is checked on its own test; it disables both features in the
                    // registry and in memory, then shows a blocking message box.
                    if (strResult.Length >= 0 && strResult.Contains("\"EHLICENSE\":\"NOTLICENSED\""))
                    {

                        SetRegistry("Sip Enabled", "FALSE");
                        SetRegistry("Android Client Socket", "0");

                        sipEnabled = false;
                        htdEnabled = false;
                        htdClientLimit = 0;
                        MessageBox.Show("SIP|HTD registration records can't be reached.\r\nPlease declare machine name (" + mName + ") and client count to Obretra Software (info@vendor.example) and request for new registration\r\n\r\n(SIP:HTD parameters will be disabled so you don't get any more this notification)", "Easy Host");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Joins the physical addresses of Ethernet interfaces only, with '|' between them.
        /// PhysicalAddress.ToString gives hex digits without separators, such as "001122AABBCC",
        /// and the result is an empty string when no such interface exists.
        /// </summary>
        private string GetMacAddresses()
        {
            string output = "";
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    if (output != "") output += "|";
                    output += nic.GetPhysicalAddress()?.ToString();
                }
            }
            return (output);
        }
    }
}
