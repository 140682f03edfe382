using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scripts are singletons on one scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The boot scene as the start builds it, on a StreamingAssets folder of bundles a, b and c, where a
/// depends on b and b on c. Each test starts it after changing the files it needs, and quits it.
/// </summary>
public abstract class Scene : IDisposable
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "CSXMAppTests");
    protected static readonly string packed = Path.Combine(root, "StreamingAssets");
    protected static readonly string writable = Path.Combine(root, "persistent");

    protected Scene()
    {
        foreach (string dir in new[] { packed, writable })
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }
        Application.streamingAssetsPath = packed;
        Application.persistentDataPath = writable;
        string manifest = "AssetBundleInfos:\n Info_0:\n  Name: a\n  Dependencies:\n   Dependency_0: b\n"
            + " Info_1:\n  Name: b\n  Dependencies:\n   Dependency_0: c\n Info_2:\n  Name: c\n  Dependencies: {}\n";
        pack("StreamingAssets", manifest);
        pack("StreamingAssets.manifest", manifest);
        foreach (string name in new[] { "a", "b", "c" })
            pack(name, name);
    }

    protected static void pack(string name, string text)
    {
        File.WriteAllText(Path.Combine(packed, name), text);
    }

    protected static GameObject start()
    {
        GameObject app = new GameObject("CSXMApp");
        app.AddComponent<CSXMApp>();
        return app;
    }

    /// <summary>Runs frames at 1/60 s until done, two seconds at most.</summary>
    protected static void runUntil(Func<bool> done)
    {
        for (int i = 0; i < 120 && !done(); i++)
            Host.Run(1, 1 / 60f);
    }

    public void Dispose()
    {
        Host.Quit();
        Application.platform = RuntimePlatform.LinuxPlayer;
    }
}
