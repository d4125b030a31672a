// STAND-IN for the CID Easy USB caller-ID device library (CEHIDLibrary), which can't be had
// here: no device and no Windows HID messages. It takes the device's events as lines on the
// program's standard input instead:
//   PLUG serial                  a device appears (DeviceArrival)
//   UNPLUG serial                it goes (DeviceRemove)
//   RING serial port number      a call on that device's port (OnNewCall)
// As a device's window messages would, each event reaches the window's own thread, once its
// message loop runs.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace CEHIDLibrary
{
    public delegate void NewCallHandler(string sDeviceSerial, char sPort, string sYear, string sMonth, string sDay, string sHour, string sMinute, string sNumber, string sDtmfSequences);
    public delegate void DeviceArrivalHandler();
    public delegate void DeviceRemoveHandler();

    public class DeviceInfo
    {
        public string DeviceSerialNumber;
    }

    public class DradaRiaHIDLibrary
    {
        public event NewCallHandler OnNewCall;
        public event DeviceArrivalHandler DeviceArrival;
        public event DeviceRemoveHandler DeviceRemove;

        public List<DeviceInfo> devInfoList = new List<DeviceInfo>();
        private Control window;

        public int DradaRiaDeviceCount
        {
            get { return devInfoList.Count; }
        }

        public void ConstructModels(IntPtr handle, int vid, int pid)
        {
            window = Control.FromHandle(handle);
            Thread reader = new Thread(Read_Events);
            reader.IsBackground = true;
            reader.Start();
        }

        // No Windows device messages here.
        public bool ParseMessage(Message msg)
        {
            return false;
        }

        private void Read_Events()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                window.BeginInvoke(new Action(() => Raise_Event(words)));
            }
        }

        private void Raise_Event(string[] words)
        {
            if (words.Length == 2 && words[0] == "PLUG")
            {
                devInfoList.Add(new DeviceInfo { DeviceSerialNumber = words[1] });
                if (DeviceArrival != null) DeviceArrival();
            }
            else if (words.Length == 2 && words[0] == "UNPLUG")
            {
                devInfoList.RemoveAll(d => d.DeviceSerialNumber == words[1]);
                if (DeviceRemove != null) DeviceRemove();
            }
            else if (words.Length == 4 && words[0] == "RING" && OnNewCall != null)
            {
                DateTime now = DateTime.Now;
                OnNewCall(words[1], words[2][0], now.ToString("yyyy"), now.ToString("MM"), now.ToString("dd"),
                          now.ToString("HH"), now.ToString("mm"), words[3], "");
            }
        }
    }
}
