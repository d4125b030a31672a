/*
 * Checks the HTTP listener for Android clients twice: once through a FormMain with Android Client
 * Socket set to 18080, and once through a DradaRiaHTDLibrary used directly. Requests are plain
 * GETs whose query carries ID, CALLER and DEVICE, and replies start with ACK- or contain NAK-.
 */
using System.Collections.Generic;
using System.Net;
using CEHTDLibrary;
using Xunit;

[Collection("App")]
public class HtdTests
{
    private readonly AppFixture app;
    public HtdTests(AppFixture app) { this.app = app; }

    private static string Get(string url)
    {
        using (WebClient client = new WebClient()) return client.DownloadString(url);
    }

    [Fact]
    public void AnAndroidClientCallReachesTheCallList()
    {
        app.NewForm("Android Client Socket", "18080");

        Assert.StartsWith("ACK-", Get("http://localhost:18080/NEWCALL?ID=1&CALLER=05551234567&DEVICE=Pixel"));

        string[] fields = AppFixture.LastListLine().Split('\t');
        // Calls from this listener are stored with serial HTD and port H.
        Assert.Equal("HTD", fields[0]);
        Assert.Equal("H", fields[1]);
        Assert.Equal("05551234567", fields[7]);
    }

    [Fact]
    public void TheListenerKeepsWholeValuesAndDropsASilentClient()
    {
        DradaRiaHTDLibrary htd = new DradaRiaHTDLibrary();
        List<string> callers = new List<string>();
        int arrivals = 0, removals = 0;
        htd.OnNewCall += (serial, caller, callee, id, port, y, mo, d, h, mi) => callers.Add(caller);
        htd.OnClientArrival += () => arrivals++;
        htd.OnClientRemove += () => removals++;
        htd.InitLibrary();
        htd.SetHTDListener(18081);
        htd.Run();

        Assert.StartsWith("ACK-", Get("http://localhost:18081/TESTCONN?ID=1&DEVICE=Pixel&VER=2"));
        Assert.Contains("NAK-", Get("http://localhost:18081/UNKNOWN"));
        Get("http://localhost:18081/NEWCALL?ID=1&CALLER=05551234567&DEVICE=Pixel");
        // The same parameters in another order must still yield the whole CALLER value.
        Get("http://localhost:18081/NEWCALL?ID=1&DEVICE=Pixel&CALLER=05557654321");
        htd.Stop();

        Assert.Equal("Pixel", htd.ClientList[0].deviceName);
        Assert.Equal(new[] { "05551234567", "05557654321" }, callers);

        // 119 checks with no new request keep the client, and the 120th drops it and raises
        // OnClientRemove once.
        for (int second = 0; second < 119; second++) htd.CheckClientConnections();
        Assert.Equal(1, arrivals);
        Assert.Equal(0, removals);
        htd.CheckClientConnections();
        Assert.Equal(1, removals);
        Assert.False(htd.ClientList[0].Connected);
    }
}
