using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EasyHost;
using Microsoft.Win32;
using Xunit;

// The program as Program.Main starts it, on a UI thread of its own, with HOME pointed at a
// temporary folder by the test command; every test class shares it and runs one at a time.
[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppFixture> { }

public class AppFixture
{
    public const string Group = @"Software\Obretra Software\CID Easy\Easy Host 2.0";
    public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    public static readonly string ListFile = Path.Combine(Home, "CID Easy", "EASYHOST-CALL-LIST.DTA");

    public FormMain Main;
    public bool RegistryWasFresh;
    public Exception StartError;
    public List<Exception> LoadErrors = new List<Exception>();
    public Dictionary<string, object> LoadedSettings = new Dictionary<string, object>();

    public AppFixture()
    {
        RegistryWasFresh = Registry.CurrentUser.OpenSubKey(Group) == null;
        Thread ui = new Thread(() =>
        {
            Application.ThreadException += (s, e) => LoadErrors.Add(e.Exception);
            try { Program.Main(new string[0]); } catch (Exception e) { StartError = e; }
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();

        for (int i = 0; i < 300 && Main == null && StartError == null; i++)
        {
            Thread.Sleep(100);
            FormMain form = Application.OpenForms.OfType<FormMain>().FirstOrDefault();
            if (form != null && form.IsHandleCreated && form.BeginInvoke(new Action(() => { })).AsyncWaitHandle.WaitOne(30000)) Main = form;
        }
        LoadErrors = new List<Exception>(LoadErrors);
        RegistryKey reg = Registry.CurrentUser.OpenSubKey(Group);
        if (reg != null) foreach (string name in reg.GetValueNames()) LoadedSettings[name] = reg.GetValue(name);
    }

    public void Ui(Action action)
    {
        Main.Invoke(action);
    }

    // A second FormMain on the same UI thread, loaded with these registry values over a baseline
    // that keeps the shared application sockets, the Android listener and the web post off.
    public FormMain NewForm(params string[] keyValues)
    {
        RegClass reg = new RegClass();
        string[] baseline = { "Application Socket", "0", "Android Client Socket", "0", "Web App URL", "--", "Serial Prefix Filter", "X", "Run As Logger", "FALSE" };
        foreach (string[] pairs in new[] { baseline, keyValues })
            for (int i = 0; i < pairs.Length; i += 2) reg.SetRegistry(pairs[i], pairs[i + 1]);

        FormMain form = null;
        Ui(() => { form = new FormMain(); form.Show(); });
        return form;
    }

    public static string LastListLine()
    {
        return File.ReadAllLines(ListFile).LastOrDefault() ?? "";
    }
}

// A plain TCP client of an application socket: one CR LF-ended line out, one line back.
public class LineClient : IDisposable
{
    private TcpClient client;
    private StreamReader reader;

    public LineClient(int port)
    {
        client = new TcpClient("127.0.0.1", port);
        client.ReceiveTimeout = 10000;
        reader = new StreamReader(client.GetStream(), Encoding.Default);
    }

    public string Ask(string command)
    {
        byte[] data = Encoding.Default.GetBytes(command + "\r\n");
        client.GetStream().Write(data, 0, data.Length);
        return ReadLine();
    }

    public string ReadLine()
    {
        return reader.ReadLine();
    }

    public void Dispose()
    {
        client.Close();
    }
}
