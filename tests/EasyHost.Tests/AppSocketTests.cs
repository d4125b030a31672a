/*
 * Talks to the running program's application sockets over TCP through LineClient and checks the
 * line protocol's replies. The first test uses port 1468 of the shared main form, which sees the
 * call list. The second loads a new form with Application Socket set to "0,15469" and expects the
 * empty-list answers on port 15469.
 */
using System;
using Xunit;

[Collection("App")]
public class AppSocketTests
{
    private readonly AppFixture app;
    public AppSocketTests(AppFixture app) { this.app = app; }

    [Fact]
    public void SocketZeroReadsAndKillsTheCallList()
    {
        // Adds a call first so the list has an entry to read and kill.
        app.Main.NewCallOccured("C2V10001", '1', "2026", "12", "14", "10", "30", "05550001111", "");

        using (LineClient client = new LineClient(1468))
        {
            int count = int.Parse(client.Ask("COUNT").Substring("COUNT=".Length));
            Assert.True(count > 0);
            string data = client.Ask("DATA 0");
            Assert.StartsWith("DATA[0]=_PV:3_C2V10001        _1_", data);
            Assert.Contains("_05550001111 ", data);
            // KILL answers with the removed entry's data in brackets, which must match what DATA
            // returned for it.
            Assert.Equal("KILLED[0]=[" + data.Substring("DATA[0]=".Length) + "]", client.Ask("KILL 0"));
            Assert.Equal("COUNT=" + (count - 1), client.Ask("COUNT"));
        }
    }

    [Fact]
    public void OtherSocketsSeeNoListAndCommandsAnswerByTheirRules()
    {
        app.NewForm("Application Socket", "0,15469");

        using (LineClient client = new LineClient(15469))
        {
            Assert.Equal("COUNT=0", client.Ask("COUNT"));
            Assert.Equal("DATA[0]=NO DATA/INVALID INDEX :[-1]", client.Ask("DATA 0"));
            Assert.Equal("KILLED[2]=[NO DATA/INVALID INDEX :[-1]]", client.Ask("KILL 2"));
            Assert.Equal("STATUS=[DEVICE UNPLUGGED]", client.Ask("STATUS"));
            Assert.StartsWith("HALO=VERSION:[2.1.1234] \tLOCALIP:[127.0.0.1] \tREMOTEIP:[127.0.0.1]", client.Ask("HALO"));
            Assert.Equal("Undefined Command : [FOO]", client.Ask("FOO 1"));
            Assert.Equal("QUERY[]", client.Ask("QUERY ABCDEFGHIJKLMNOP"));

            string table = "";
            // Builds 128 characters cycling through 90 codes from '!'; the expected QUERY answer
            // is the 16 characters at offset 64.
            for (int i = 0; i < 128; i++) table += (char)('!' + i % 90);
            Assert.Equal("QUERY[" + table.Substring(64, 16) + "]", client.Ask("QUERY ABCDEFGHIJKLMNOP" + table));
        }
    }
}
