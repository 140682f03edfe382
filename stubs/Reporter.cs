// Stand-in for the log viewer asset that ReporterGUI draws, outside code that can't be had here. It
// keeps the messages logged through Debug.Log since it started and draws them.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    readonly List<string> m_logs = new List<string>();

    void Awake()
    {
        Application.logMessageReceived += onLog;
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= onLog;
    }

    void onLog(string condition, string stackTrace, LogType type)
    {
        m_logs.Add(condition);
    }

    public void OnGUIDraw()
    {
        GUI.Box(new Rect(0, 170, 400, 200), "Reporter");
        for (int i = 0; i < m_logs.Count; i++)
        {
            GUI.Label(new Rect(10, 180 + i * 20, 380, 20), m_logs[i]);
        }
    }
}
