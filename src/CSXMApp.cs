using UnityEngine;

/// <summary>
/// The app's root object, held by the boot scene. ABMgr and DebugInfo live on its GameObject.
/// </summary>
public class CSXMApp : MonoBehaviour
{
    static GameObject m_object = null;

    public static GameObject getObject()
    {
        return m_object;
    }

    void Awake()
    {
        m_object = gameObject;
        // Unity names the root manifest bundle after the folder the bundles were built into. ABMgr
        // needs it read before any load.
        ABMgr.getInstance().loadDeps("StreamingAssets");
    }
}
