/*
 * Checks what the debug screens draw and how far the cube spins, by running frames and reading
 * GUI.drawn, which holds only the last frame's lines.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ScreenTests : Scene
{
    [Fact]
    public void DebugInfoShowsMemoryAndFpsAndItsButtonUnloadsUnusedAssets()
    {
        GameObject app = start();
        GameObject log = new GameObject("Reporter");
        log.AddComponent<Reporter>();
        log.AddComponent<ReporterGUI>();
        DebugInfo info = DebugInfo.getInstance();
        Assert.Same(info, DebugInfo.getInstance());
        Assert.Same(info, app.GetComponent<DebugInfo>());

        Host.Run(60, 1 / 60f);
        string screen = string.Join("\n", GUI.drawn);
        // A Box with empty text was drawn, so its line ends right after the prefix.
        Assert.Contains("Box: \n", screen);
        Assert.Matches("Label: MonoHeap: [0-9]+\\.[0-9]{2}M\n(.*: [0-9]+\\.[0-9]{2}M\n){4}TotalUnusedReservedMemory: [0-9]+\\.[0-9]{2}M\n", screen);
        int fps = int.Parse(Regex.Match(screen, "Label: FPS: ([0-9]+)").Groups[1].Value);
        Assert.InRange(fps, 55, 65);

        int unloads = Resources.unloadUnusedAssetsCount;
        // The click waits for a Button call with that text, so frames must run for OnGUI to take
        // it.
        GUI.click("UnloadUnusedAssets");
        Host.Run(2, 1 / 60f);
        Assert.Equal(unloads + 1, Resources.unloadUnusedAssetsCount);
        Assert.Contains("Label: UnloadUnusedAssets", GUI.drawn);
    }

    [Fact]
    public void ReporterGUIDrawsTheMessagesLoggedSoFar()
    {
        start();
        GameObject log = new GameObject("Reporter");
        log.AddComponent<Reporter>();
        log.AddComponent<ReporterGUI>();
        Debug.Log("hello");
        Host.Run(1, 1 / 60f);
        Assert.Contains("Label: hello", GUI.drawn);
    }

    [Fact]
    public void RotateSpinsAHundredDegreesASecond()
    {
        GameObject cube = new GameObject("Cube");
        cube.transform.eulerAngles = new Vector3 { y = 30 };
        cube.AddComponent<Rotate>();
        Host.Run(60, 1 / 60f);
        // Start and then sixty Updates of 1/60 s make one second, so the angle goes from 30 to 30
        // + 100 = 130 degrees.
        Assert.Equal(130f, cube.transform.eulerAngles.y, 0.01f);
    }
}
