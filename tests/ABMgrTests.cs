/*
 * Tests ABMgr on the shared scene, where bundle a depends on b and b depends on c. The tests cover
 * loads by name with that dependency chain, the cache, async callbacks, unloading and the Android
 * path. Each test sets up its files and then starts the app, so the app's Awake reads the root
 * manifest first. Async results arrive only while runUntil runs frames.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ABMgrTests : Scene
{
    [Fact]
    public void AManifestThatCannotLoadIsDeletedAndLoadsGoOnWithNoDependencies()
    {
        File.Copy(Path.Combine(packed, "StreamingAssets"), Path.Combine(writable, "StreamingAssets"));
        Assert.NotNull(AssetBundle.LoadFromFile(Path.Combine(writable, "StreamingAssets")));
        start();
        Assert.False(File.Exists(Path.Combine(writable, "StreamingAssets")));
        Assert.NotNull(ABMgr.getInstance().loadAssetBundle("a"));
        // b never reached the writable folder, so a loaded without its dependencies.
        Assert.False(File.Exists(Path.Combine(writable, "b")));
    }

    [Fact]
    public void LoadAssetBundleLoadsIndirectDependenciesAndCaches()
    {
        start();
        Assert.True(File.Exists(Path.Combine(writable, "StreamingAssets.manifest")));
        AssetBundle a = ABMgr.getInstance().loadAssetBundle("A");
        Assert.NotNull(a);
        // c reaches the writable folder only through b, which shows that the indirect dependency
        // was loaded.
        Assert.True(File.Exists(Path.Combine(writable, "c")));
        // The stand-in refuses a second load of one file, so these come from the cache.
        Assert.Same(a, ABMgr.getInstance().loadAssetBundle("a"));
        Assert.NotNull(ABMgr.getInstance().loadAssetBundle("c"));
    }

    [Fact]
    public void AMissingBundleGivesNullAndIsNotCached()
    {
        start();
        Assert.Null(ABMgr.getInstance().loadAssetBundle("x"));
        // If the null result had been cached, this load would still give null.
        pack("x", "x");
        Assert.NotNull(ABMgr.getInstance().loadAssetBundle("x"));
    }

    [Fact]
    public void TwoAsyncRequestsShareOneLoadAndACachedBundleCallsBackAtOnce()
    {
        start();
        AssetBundle first = null, second = null, third = null;
        ABMgr.getInstance().loadAssetBundleAsync("a", ab => first = ab);
        ABMgr.getInstance().loadAssetBundleAsync("a", ab => second = ab);
        runUntil(() => first != null && second != null);
        Assert.NotNull(first);
        Assert.Same(first, second);
        // No frames run before this check, so a cached bundle must call back at once.
        ABMgr.getInstance().loadAssetBundleAsync("a", ab => third = ab);
        Assert.Same(first, third);
    }

    [Fact]
    public void AMissingBundleCallsBackWithNullAndUnloadForgetsIt()
    {
        start();
        AssetBundle a = ABMgr.getInstance().loadAssetBundle("a");
        bool called = false;
        // x starts out not null, so the Null check below shows that the callback set it.
        AssetBundle x = a;
        ABMgr.getInstance().loadAssetBundleAsync("x", ab => { called = true; x = ab; });
        runUntil(() => called);
        Assert.Null(x);

        ABMgr.getInstance().unloadAssetBundle("x", true);
        pack("x", "x");
        Assert.NotNull(ABMgr.getInstance().loadAssetBundle("x"));
        ABMgr.getInstance().unloadAssetBundle("a", false);
        Assert.True(a == null);
        AssetBundle again = ABMgr.getInstance().loadAssetBundle("a");
        Assert.NotNull(again);
        Assert.NotSame(a, again);
    }

    [Fact]
    public void OnAndroidThePackedBytesAreWrittenBeforeTheLoad()
    {
        Application.platform = RuntimePlatform.Android;
        start();
        // A missing bundle calls back with null, so a separate flag shows that the callback ran.
        AssetBundle c = null, x = c;
        bool missingCalled = false;
        ABMgr.getInstance().loadAssetBundleAsync("c", ab => c = ab);
        ABMgr.getInstance().loadAssetBundleAsync("x", ab => { missingCalled = true; x = ab; });
        runUntil(() => c != null && missingCalled);
        Assert.NotNull(c);
        Assert.Equal("c", File.ReadAllText(Path.Combine(writable, "c")));
        Assert.True(missingCalled);
        Assert.Null(x);
    }
}
