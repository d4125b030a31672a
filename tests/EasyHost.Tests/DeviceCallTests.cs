/*
 * Feeds calls straight into FormMain.NewCallOccured on forms loaded with chosen settings, then
 * checks the call list file and the daily log. The second test covers the incoming-call rules: a
 * serial that does not start with the prefix filter is dropped, +905556667777 is stored as
 * 05556667777, and the ten-digit 5558889999 gets a leading 0.
 */
using System;
using System.IO;
using Xunit;

[Collection("App")]
public class DeviceCallTests
{
    private readonly AppFixture app;
    public DeviceCallTests(AppFixture app) { this.app = app; }

    [Fact]
    public void ADeviceCallReachesTheListItsFileAndTheLog()
    {
        string logDir = Path.Combine(AppFixture.Home, "Logs-" + Guid.NewGuid().ToString("N"));
        EasyHost.FormMain form = app.NewForm("Run As Logger", "TRUE", "Log Directory", logDir);

        form.NewCallOccured("C2V10001", '2', "2026", "12", "14", "10", "30", "05552223333", "");

        // Tab-separated fields: 0 is the serial, 1 the port and 7 the number.
        string[] fields = AppFixture.LastListLine().Split('\t');
        Assert.Equal("C2V10001", fields[0]);
        Assert.Equal("2", fields[1]);
        Assert.Equal("05552223333", fields[7]);
        // The log file is named CALL-LOG- plus today's date as day-month-year without leading
        // zeros, and holds quoted, comma-separated fields.
        string log = File.ReadAllText(Path.Combine(logDir, "CALL-LOG-" + string.Format("{0:d-M-yyyy}", DateTime.Now) + ".TXT"));
        Assert.StartsWith("\"C2V10001\",\"2\",\"", log);
        Assert.EndsWith("\",\"05552223333\"" + Environment.NewLine, log);
    }

    [Fact]
    public void NewCallRulesFilterTheSerialStripExcludesAndPadTenDigits()
    {
        EasyHost.FormMain form = app.NewForm("Serial Prefix Filter", "C2");

        string before = File.ReadAllText(AppFixture.ListFile);
        form.NewCallOccured("D4V10001", '1', "2026", "12", "14", "10", "30", "05554445555", "");
        // A call that is filtered out must leave the file unchanged.
        Assert.Equal(before, File.ReadAllText(AppFixture.ListFile));

        form.NewCallOccured("C2V10001", '1', "2026", "12", "14", "10", "30", "+905556667777", "");
        Assert.Equal("05556667777", AppFixture.LastListLine().Split('\t')[7]);

        form.NewCallOccured("C2V10001", '1', "2026", "12", "14", "10", "30", "5558889999", "");
        Assert.Equal("05558889999", AppFixture.LastListLine().Split('\t')[7]);
    }
}
