/*
 * Holds the typed settings in process-wide static fields that RegClass.Parse_Parameters fills;
 * until it runs, each field holds the default declared here. isDebugMode, isAdmin and
 * enableCheckDigitCorrection are not set by Parse_Parameters.
 */
using System;

namespace EasyHost
{
    public static class Settings
    {
        public static string appCaption = "Easy Host";

        public static Boolean isDebugMode = false;
        public static Boolean isAdmin = false;

        /// <summary>
        /// These are parsed from hex strings, so "0x0001" becomes 1.
        /// </summary>
        public static int hidVID = 0;
        public static int hidPID = 0;

        public static String PopUpMode = "";
        public static Boolean ServerMode = false;
        /// <summary>
        /// Four ports, each 0 when its registry text does not parse as an integer.
        /// </summary>
        public static int[] ApplicationSockets = new int[4];
        public static Boolean LoggerMode = false;

        public static String LogFilePath = "";

        public static String WebAppURL = "";

        public static Boolean UseLocalTime = false;
        public static String SerialPrefixFilter = "";
        public static Boolean enableCheckDigitCorrection = false;
        public static Boolean enableCheckDigitControl = false;

        public static Boolean sipEnabled = false;
        public static String SIPClientIP = "";
        public static String SIPDomainIP = "";
        public static int SIPPort = 0;
        public static String ExcludeRules = "";

        public static Boolean htdEnabled = false;
        public static int HtdClientSocket = 0;
        public static int HtdClientLimit = 0;

        public static String RegionalNumberFormat = "";
        /// <summary>
        /// Starts true, but Parse_Parameters sets it to false unless the registry holds "TRUE".
        /// </summary>
        public static Boolean FollowLineEvents = true;
    }
}
