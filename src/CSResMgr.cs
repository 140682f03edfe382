using UnityEngine;
using System.IO;

/// <summary>
/// The app's resource manager. checkFile runs on ABMgr's worker thread, so Application's paths are
/// read once, when the manager is made.
/// </summary>
public class CSResMgr
{
    static CSResMgr m_instance = null;
    string m_writeablePath;
    string m_streamingPath;

    public static CSResMgr getInstance()
    {
        if (m_instance == null)
        {
            m_instance = new CSResMgr();
        }

        return m_instance;
    }

    CSResMgr()
    {
        m_writeablePath = Application.persistentDataPath + "/";
        m_streamingPath = Application.streamingAssetsPath + "/";
    }

    public string getWriteablePath()
    {
        return m_writeablePath;
    }

    /// <summary>
    /// The bytes of the packed copy under StreamingAssets, or null when there is none.
    /// </summary>
    public byte[] getStreamingFileData(string path)
    {
        string fullpath = m_streamingPath + path;
        if (File.Exists(fullpath))
        {
            return File.ReadAllBytes(fullpath);
        }

        return null;
    }

    /// <summary>
    /// Makes sure the writable copy exists: where it doesn't, writes bytes there, or the packed copy
    /// when bytes is null. A writable copy that exists (an updated file) stays as it is.
    /// </summary>
    public void checkFile(string path, byte[] bytes)
    {
        string fullpath = m_writeablePath + path;
        if (File.Exists(fullpath))
        {
            return;
        }

        if (bytes == null)
        {
            bytes = getStreamingFileData(path);
        }

        if (bytes != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullpath));
            File.WriteAllBytes(fullpath, bytes);
        }
    }
}
