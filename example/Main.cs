// The start: does Unity's part for the boot scene. It sets Application's paths, builds the scene's
// objects, asks for each bundle named on the command line as game code would, runs a second of frames
// and quits. Usage: dotnet run -- <StreamingAssets folder> [bundle ...]
using System;
using System.IO;
using UnityEngine;

static class Program
{
    static void Main(string[] args)
    {
        Application.streamingAssetsPath = Path.GetFullPath(args[0]);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "CSXMApp");
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
        Directory.CreateDirectory(Application.persistentDataPath);

        new GameObject("CSXMApp").AddComponent<CSXMApp>();
        GameObject cube = new GameObject("Cube");
        cube.AddComponent<Rotate>();
        GameObject reporter = new GameObject("Reporter");
        reporter.AddComponent<Reporter>();
        reporter.AddComponent<ReporterGUI>();

        DebugInfo.getInstance();
        for (int i = 1; i < args.Length; i++)
        {
            string name = args[i];
            ABMgr.getInstance().loadAssetBundleAsync(name, ab => Debug.Log(name + ": " + (ab != null ? "loaded" : "null")));
        }

        Host.Run(60, 1 / 60f);
        Console.WriteLine("Cube angle: " + cube.transform.eulerAngles.y);
        Console.WriteLine("Screen:");
        foreach (string line in GUI.drawn)
        {
            Console.WriteLine(line);
        }
        Host.Quit();
    }
}
