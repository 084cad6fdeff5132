/*
 * Checks that with appsettings.json deleted, SyncClient prints only the message naming the missing
 * file's full path.
 */
namespace SyncClient.Tests;

public class StartTests
{
    [Fact]
    public void WithoutSettingsFileItSaysSoAndEnds()
    {
        using var harness = new Harness(startHq: false);
        File.Delete(Path.Combine(harness.WorkDir, "appsettings.json"));

        var output = harness.Run("SyncOutPos");

        Assert.Equal("Configuration file not found: " + Path.Combine(harness.WorkDir, "appsettings.json"), output.Trim());
    }
}
