/*
 * Exercises CallListManager against the call list file in the home folder. The tests cover order
 * after a reload, clearing, the web post template, a settings round-trip through RegClass, and the
 * web post retries, which stop only when the server answers ACK. All tests in the App collection
 * share that one file and run one at a time, so each starts from a list NewList has cleared.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using EasyHost;
using Xunit;

[Collection("App")]
public class CallListTests
{
    private readonly AppFixture app;
    public CallListTests(AppFixture app) { this.app = app; }

    private static CallListManager NewList(params string[] numbers)
    {
        CallListManager list = new CallListManager();
        list.Initialize_Call_List();
        // Loading and then clearing means calls left by earlier tests don't carry over.
        list.CLEARLIST();
        foreach (string number in numbers) list.ADD("C2V10001", '1', "2026", "12", "14", "10", "30", number, "");
        return list;
    }

    private static CallListManager Reload()
    {
        CallListManager list = new CallListManager();
        list.Initialize_Call_List();
        return list;
    }

    [Fact]
    public void TheListComesBackInTheOrderItWasSaved()
    {
        NewList("05550000001", "05550000002", "05550000003");

        // A fresh manager knows only what it reads from the file, so the checks below test what
        // was saved.
        CallListManager list = Reload();

        Assert.Equal(3, list.CallsInList);
        // Index 0 is the newest call: numbers added as 1, 2, 3 come back as 3, 2, 1.
        Assert.Contains("_05550000003 ", list.FETCH(0));
        Assert.Contains("_05550000002 ", list.FETCH(1));
        Assert.Contains("_05550000001 ", list.FETCH(2));
        // Loading a second time must not change the order.
        Assert.Contains("_05550000003 ", Reload().FETCH(0));
    }

    [Fact]
    public void AClearedListStaysClearedAfterALoad()
    {
        NewList("05550000001", "05550000002").CLEARLIST();

        Assert.Equal(0, Reload().CallsInList);
    }

    [Fact]
    public void TheWebPostTemplateReplacesEveryOccurrence()
    {
        CallListManager list = NewList("05550000009");

        // Tags match case-insensitively and every occurrence is replaced; <Year><Month><Day><Hour>
        // gives 2026121410.
        Assert.Equal("http://h/?n=05550000009&again=05550000009&p=1&dev=C2V10001&d=2026121410&m=30",
                     list.FETCH_DATA_POST_FORMAT(0, "http://h/?n=<CallerNumber>&again=<callernumber>&p=<InputPort>&dev=<DeviceSerial>&d=<Year><Month><Day><Hour>&m=<Minute>"));
    }

    [Fact]
    public void ASettingsToggleIsReadBackAtTheNextLoad()
    {
        RegClass reg = new RegClass();
        reg.Load_Registry();
        reg.PopUpMode = "NOTHING";
        reg.Save_Registry();

        RegClass next = new RegClass();
        next.Load_Registry();
        // Puts POP-UP back for later tests; next, loaded earlier, must still hold NOTHING.
        reg.PopUpMode = "POP-UP";
        reg.Save_Registry();

        Assert.Equal("NOTHING", next.PopUpMode);
    }

    [Fact]
    public void TheNewestCallIsPostedUntilTheServerAnswersAckThroughAServerError()
    {
        HttpListener server = new HttpListener();
        server.Prefixes.Add("http://127.0.0.1:18090/");
        server.Start();
        // Empties the list so the call raised below is the only one in the file.
        NewList();
        FormMain form = app.NewForm("Web App URL", "http://127.0.0.1:18090/post?n=<CallerNumber>&again=<CallerNumber>");
        form.NewCallOccured("C2V10001", '1', "2026", "12", "14", "10", "30", "05553334444", "");

        // The server answers first with status 500, then with a NAK body, then with ACK; each
        // request must use the same URL, and the call must stay in the file until ACK.
        foreach (string answer in new[] { "ERR", "NAK", "ACK" })
        {
            IAsyncResult pending = server.BeginGetContext(null, null);
            Assert.True(pending.AsyncWaitHandle.WaitOne(30000));
            HttpListenerContext context = server.EndGetContext(pending);
            Assert.Equal("/post?n=05553334444&again=05553334444", context.Request.Url.PathAndQuery);
            Assert.Contains("05553334444", File.ReadAllText(AppFixture.ListFile));
            byte[] body = System.Text.Encoding.ASCII.GetBytes(answer);
            if (answer == "ERR") context.Response.StatusCode = 500;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // After ACK the call is removed from the file; this polls for up to 5 seconds, 50 times
        // 100 ms.
        for (int i = 0; i < 50 && File.ReadAllText(AppFixture.ListFile).Contains("05553334444"); i++) Thread.Sleep(100);
        Assert.DoesNotContain("05553334444", File.ReadAllText(AppFixture.ListFile));
        app.Ui(() => form.Close());
        server.Stop();
    }
}
