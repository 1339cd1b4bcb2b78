using TitleOpt.Web;

namespace TitleOpt.Tests;

public class WebHostTests
{
    [Fact]
    public async Task EnvAsync_hands_every_caller_the_same_task_and_creates_the_folder()
    {
        var first = WebHost.EnvAsync();
        Assert.Same(first, WebHost.EnvAsync());
        // No WebView2 runtime exists off Windows, so the cached task faults after creating the folder.
        if (WebHost.RuntimeVersion() is null)
            await Assert.ThrowsAnyAsync<Exception>(() => first);
        Assert.True(Directory.Exists(WebHost.UserDataFolder));
        Assert.EndsWith(Path.Combine("TitleOpt", "WebView2"), WebHost.UserDataFolder);
    }
}
