/*
 * Drives FormDebugger on the program's UI thread: fills its fields by control name, clicks Call,
 * and checks that the last call list line carries the serial, port and number.
 */
using System.Windows.Forms;
using EasyHost;
using Xunit;

[Collection("App")]
public class DebuggerTests
{
    private readonly AppFixture app;
    public DebuggerTests(AppFixture app) { this.app = app; }

    [Fact]
    public void TheDebugWindowRaisesACallOnItsBundledForm()
    {
        app.Ui(() =>
        {
            FormDebugger debugger = new FormDebugger();
            debugger.Show();
            debugger.BundleMe(app.Main);
            // Controls are found by the Name values FormDebugger assigns.
            debugger.Controls["txtSerial"].Text = "C2V10009";
            debugger.Controls["txtPort"].Text = "3";
            debugger.Controls["txtNumber"].Text = "05557770000";
            ((Button)debugger.Controls["btnCall"]).PerformClick();
            debugger.Close();
        });

        string[] fields = AppFixture.LastListLine().Split('\t');
        Assert.Equal("C2V10009", fields[0]);
        Assert.Equal("3", fields[1]);
        Assert.Equal("05557770000", fields[7]);
    }
}
