/*
 * Draws an on-screen debug panel of memory figures and frame rate, refreshed every frame, plus a
 * button that unloads unused assets and forces a garbage collection. getInstance attaches it to
 * CSXMApp.getObject() on first use.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class DebugInfo : MonoBehaviour
{
    private const float fpsMeasurePeriod = 0.5f;
    string memoryStr = string.Empty;
    string fpsStr = string.Empty;

    private int m_FpsAccumulator = 0;
    private float m_FpsNextPeriod = 0;
    private int m_CurrentFps;

    static DebugInfo m_instance = null;

    public static DebugInfo getInstance()
    {
        if (m_instance != null)
            return m_instance;

        m_instance = CSXMApp.getObject().GetComponent<DebugInfo>();

        if (m_instance == null)
        {
            m_instance = CSXMApp.getObject().AddComponent<DebugInfo>();
        }

        return m_instance;
    }

    void Start()
    {
        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
    }

    void Update()
    {
        UpdateMemory();
        UpdateFPS();
    }

    void OnGUI()
    {
        GUI.Box(new Rect(2, 2, 250, 130), string.Empty);
        // GUI.color stays red for every control drawn after it in this call, the button included.
        GUI.color = new Color(1, 0, 0);
        GUI.Label(new Rect(10, 10, 250, 100), memoryStr);
        GUI.Label(new Rect(10, 100, 100, 30), fpsStr);

        if (GUI.Button(new Rect(0, 135, 150, 30), "UnloadUnusedAssets"))
        {
            Debug.Log("UnloadUnusedAssets");
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    void UpdateMemory()
    {
		memoryStr = string.Empty;
        // Dividing byte counts by 1048576 gives mebibytes with two decimals: 52428800 bytes prints
        // as 50.00M.
        memoryStr += "MonoHeap: " + (Profiler.GetMonoHeapSizeLong() / 1048576.0f).ToString("f2") + "M\n";
        memoryStr += "MonoUsed: " + (Profiler.GetMonoUsedSizeLong() / 1048576.0f).ToString("f2") + "M\n";
        memoryStr += "TempAllocator: " + (Profiler.GetTempAllocatorSize() / 1048576.0f).ToString("f2") + "M\n";
        memoryStr += "TotalAllocatedMemory: " + (Profiler.GetTotalAllocatedMemoryLong() / 1048576.0f).ToString("f2") + "M\n";
        memoryStr += "TotalReservedMemory: " + (Profiler.GetTotalReservedMemoryLong() / 1048576.0f).ToString("f2") + "M\n";
        memoryStr += "TotalUnusedReservedMemory: " + (Profiler.GetTotalUnusedReservedMemoryLong() / 1048576.0f).ToString("f2") + "M\n";
    }

    /// <summary>
    /// Counts frames, and each time the 0.5 s window passes reports frames divided by its length:
    /// 29 frames gives 58 FPS. The deadline advances by the period, not from now, keeping windows
    /// evenly spaced.
    /// </summary>
    void UpdateFPS()
    {
        // Measure average frames per second
        m_FpsAccumulator++;
        if (Time.realtimeSinceStartup > m_FpsNextPeriod)
        {
            m_CurrentFps = (int)(m_FpsAccumulator / fpsMeasurePeriod);
            m_FpsAccumulator = 0;
            m_FpsNextPeriod += fpsMeasurePeriod;

            fpsStr = "FPS: " + m_CurrentFps;
        }
    }
}
