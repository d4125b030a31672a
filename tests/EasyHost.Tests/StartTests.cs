/*
 * Checks, through the shared "App" fixture, that startup on an empty registry loads the main form
 * without errors and writes the expected default settings.
 */
using Xunit;

[Collection("App")]
public class StartTests
{
    private readonly AppFixture app;
    public StartTests(AppFixture app) { this.app = app; }

    [Fact]
    public void MainLoadsFormMainOnAFreshRegistryAndWritesTheDefaults()
    {
        Assert.True(app.RegistryWasFresh);
        Assert.Null(app.StartError);
        Assert.Empty(app.LoadErrors);
        Assert.NotNull(app.Main);

        Assert.Equal("1468", app.LoadedSettings["Application Socket"]);
        Assert.Equal("POP-UP", app.LoadedSettings["Pop-Up On Event"]);
        Assert.Equal("TRUE", app.LoadedSettings["Run As Server"]);
        Assert.Equal("FALSE", app.LoadedSettings["Run As Logger"]);
        Assert.Equal("0", app.LoadedSettings["Android Client Socket"]);
        Assert.Equal("(localip)", app.LoadedSettings["SIP Client Ip"]);
        // Only the "--" prefix of the default Web App URL is fixed by this test.
        Assert.StartsWith("--", (string)app.LoadedSettings["Web App URL"]);
        Assert.Equal("FALSE", app.LoadedSettings["Follow Line Events"]);
        Assert.False(EasyHost.Settings.FollowLineEvents);
    }
}
