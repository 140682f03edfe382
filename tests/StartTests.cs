using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : Scene
{
    [Fact]
    public void StartReadsTheRootManifestAndAnAsyncLoadCallsBackWithTheBundleAfterItsDependency()
    {
        GameObject app = start();
        Assert.Same(app.GetComponent<ABMgr>(), ABMgr.getInstance());
        Assert.True(File.Exists(Path.Combine(writable, "StreamingAssets")));

        AssetBundle got = null;
        bool depCached = false;
        ABMgr.getInstance().loadAssetBundleAsync("B", ab =>
        {
            got = ab;
            // The stand-in refuses a second load of a file, so only a cached c comes back.
            depCached = ABMgr.getInstance().loadAssetBundle("c") != null;
        });
        Assert.Null(got);
        runUntil(() => got != null);
        Assert.NotNull(got);
        Assert.True(depCached);
    }
}
