/*
 * Holds one call record: device serial, caller, callee, call id, a single-character port, date and
 * time as separate strings, last status and a numeric duration.
 */
namespace EasyHost
{
    public struct CallListType
    {
        public int cIndex;

        public string cDeviceSerial;
        public string cCaller;
        public string cCallee;
        public string cCallId;

        public char cPort;

        public string cYear;
        public string cMonth;
        public string cDay;
        public string cHour;
        public string cMinute;

        public string cLastStatus;
        public long cDuration;

    }
}
