/*
 * Loads and caches Unity AssetBundles by lowercased path, using dependency lists that loadDeps
 * reads from a manifest. loadAssetBundle loads on the calling thread. loadAssetBundleAsync queues
 * requests that a background thread passes through CSResMgr.checkFile; Update then hands the
 * results back on the main thread, where a coroutine loads each bundle. Two locked queues carry
 * requests between the threads, and m_abReference caches bundles for both paths. m_waiting merges
 * concurrent async requests for one path, and loadDeps must run before any load because
 * getDependencies reads m_deps without creating it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

//assetbundle 只能缓存一个,不能缓存多个，多个的话，必须要加上不同的前缀
//具体：AssetBundle.LoadFromFile方法中传入path，有多个AB加载并且外部依赖又相同的话，path必须要不同
//来确保静态缓存的唯一性
class ABMgr : MonoBehaviour
{
    /// <summary>
    /// One queued async request, whose callbacks, path and deps the worker passes on unchanged.
    /// bytes holds the streaming-assets read done on Android when the writeable copy is absent, and
    /// error marks that read as null, in which case the worker skips checkFile.
    /// </summary>
    private class FileCheck
    {
        public Action<string, Action<AssetBundle>, List<string>> readFileFinishCallback;
        public Action<AssetBundle> loadAssetBundleFinishCallback;
        public List<string> deps;
        public string path;
        public byte[] bytes;
        public bool error;
    }

    private class FileCheckResult
    {
        public Action<string, Action<AssetBundle>, List<string>> readFileFinishCallback;
        public Action<AssetBundle> loadAssetBundleFinishCallback;
        public List<string> deps;
        public string path;
    }

    Thread m_worker;
    Dictionary<string, string[]> m_deps = null;
    /// <summary>
    /// Cache of loaded bundles keyed by lowercased path; only unloadAssetBundle removes entries.
    /// </summary>
    Dictionary<string, AssetBundle> m_abReference = new Dictionary<string, AssetBundle>();
    Queue<FileCheck> m_applys = new Queue<FileCheck>();
    Queue<FileCheckResult> m_results = new Queue<FileCheckResult>();
    object m_applylock = new object();
    object m_resultlock = new object();
    bool m_run = false;
    /// <summary>
    /// Callbacks waiting on an in-flight coroutine load, keyed by path; an entry exists only while
    /// that load runs.
    /// </summary>
    Dictionary<string, Queue<Action<AssetBundle>>> m_waiting = new Dictionary<string, Queue<Action<AssetBundle>>>();

    static ABMgr m_instance = null;

    public static ABMgr getInstance()
    {
        if (m_instance != null)
            return m_instance;

        m_instance = CSXMApp.getObject().GetComponent<ABMgr>();

        if (m_instance == null)
        {
            m_instance = CSXMApp.getObject().AddComponent<ABMgr>();
        }

        return m_instance;
    }

    void Awake()
    {
        m_run = true;
        m_worker = new Thread(worker);
        m_worker.Start();
    }

    /// <summary>
    /// Only stops the worker loop: the thread finishes its current request and exits, and it is not
    /// joined.
    /// </summary>
    void OnDestroy()
    {
        m_run = false;
    }

    /// <summary>
    /// Drains every finished result each frame, holding the lock only to dequeue, so callbacks
    /// (getFileDataResult here) run on the main thread without the lock.
    /// </summary>
    void Update()
    {
        while (true)
        {
            FileCheckResult result = null;
            lock (m_resultlock)
            {
                if (m_results.Count > 0)
                {
                    result = m_results.Dequeue();
                }
            }
            if (result != null)
            {
                result.readFileFinishCallback(result.path, result.loadAssetBundleFinishCallback, result.deps);
            }
            else
            {
                break;
            }
        }
    }

    //处理差异化文件保存，加密等等操作
    void worker()
    {
        // Polls m_applys and sleeps 1 ms when it is empty. Holding m_applylock during checkFile
        // makes getFileData on the main thread wait until the check ends.
        while (m_run)
        {
            FileCheck check = null;
            lock (m_applylock)
            {
                if (m_applys.Count > 0)
                {
                    check = m_applys.Dequeue();
                }
            }

            if (check != null)
            {
                FileCheckResult result = new FileCheckResult();
                //如果不需要读取，出差异化文件夹，则这个步骤不需要
                if (!check.error)
                {
                    lock (m_applylock)
                    {
                        CSResMgr.getInstance().checkFile(check.path , check.bytes);
                    }
                }
                result.loadAssetBundleFinishCallback = check.loadAssetBundleFinishCallback;
                result.path = check.path;
                result.readFileFinishCallback = check.readFileFinishCallback;
                result.deps = check.deps;
                lock (m_resultlock)
                {
                    m_results.Enqueue(result);
                }
            }
            else
            {
                Thread.Sleep(1);
            }
        }
    }

    /// <summary>
    /// Runs checkFile on the manifest bundle and its .manifest file, then stores every bundle's
    /// GetAllDependencies list, which includes indirect dependencies. The manifest bundle is
    /// unloaded with its assets at once, or deleted if it fails to load. Old entries are
    /// overwritten, never cleared.
    /// </summary>
    public void loadDeps(string path)
    {
        if (m_deps == null)
        {
            m_deps = new Dictionary<string, string[]>();
        }

        CSResMgr.getInstance().checkFile(path, null);
        CSResMgr.getInstance().checkFile(path + ".manifest", null);

        AssetBundle ab = AssetBundle.LoadFromFile(CSResMgr.getInstance().getWriteablePath() + path);

        if (ab != null)
        {
            AssetBundleManifest manifest = ab.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            string[] abs = manifest.GetAllAssetBundles();
            for (int i = 0; i < abs.Length; i++)
            {
                m_deps[abs[i]] = manifest.GetAllDependencies(abs[i]);
            }

            ab.Unload(true);
        }
        else
        {
            File.Delete(CSResMgr.getInstance().getWriteablePath() + path);
        }
    }

    /// <summary>
    /// unloadmode goes to AssetBundle.Unload, where true also destroys objects already loaded from
    /// the bundle.
    /// </summary>
    public void unloadAssetBundle(string prefix, bool unloadmode)
    {
        foreach(var item in m_abReference)
        {
            // Matches keys that contain prefix anywhere, not only at the start. A missing bundle is
            // cached as null: it has nothing to unload and is only forgotten below.
            if (item.Key.Contains(prefix) && item.Value != null)
            {
				item.Value.Unload(unloadmode);
            }
        }

        // Removes one matching key per pass and restarts the foreach, so the enumerator never
        // advances after the dictionary changes; it ends on a pass with no match.
        while (true)
        {
            bool foreachFinish = true;
            foreach (var item in m_abReference)
            {
                if (item.Key.Contains(prefix))
                {
                    m_abReference.Remove(item.Key);
                    foreachFinish = false;
                    break;
                }
            }
            if (foreachFinish)
            {
                break;
            }
        }


    }

    /// <summary>
    /// Loads dependencies first so references resolve. A dependency whose file is missing is
    /// neither loaded nor cached, so a later call retries it; a missing main file returns null
    /// uncached. Example: "UI/Main" with deps ["common"] caches "common", then "ui/main".
    /// </summary>
    public AssetBundle loadAssetBundle(string path)
    {
        path = path.ToLower();
        if (m_abReference.ContainsKey(path))
        {
            return m_abReference[path];
        }

        List<string> deps = new List<string>();
        getDependenciesRecursion(path, ref deps);

        //先加载依赖
        for(int i = 0; i < deps.Count; i++)
        {
            if (m_abReference.ContainsKey(deps[i]))
            {
                continue;
            }

            CSResMgr.getInstance().checkFile(deps[i], null);
            string fullpath = CSResMgr.getInstance().getWriteablePath() + deps[i];
            if (File.Exists(fullpath))
            {
                AssetBundle ab0 = AssetBundle.LoadFromFile(fullpath);
                m_abReference.Add(deps[i], ab0);
            }
        }

        CSResMgr.getInstance().checkFile(path, null);
        string fullpath0 = CSResMgr.getInstance().getWriteablePath() + path;
        if (File.Exists(fullpath0))
        {
            AssetBundle ab = AssetBundle.LoadFromFile(fullpath0);
            m_abReference.Add(path, ab);
            return ab;
        }

        return null;
    }

    /// <summary>
    /// Queues one request per dependency with no callback, then the bundle's own request carrying
    /// callback and deps. The FIFO queue lets dependencies reach the coroutine first, and the
    /// bundle's coroutine still waits until all of them are cached.
    /// </summary>
    public void loadAssetBundleAsync(string path, Action<AssetBundle> callback)
    {
        path = path.ToLower();
        if (m_abReference.ContainsKey(path))
        {
            callback(m_abReference[path]);
            return;
        }

        List<string> deps = new List<string>();
        getDependenciesRecursion(path, ref deps);

        //先加载依赖
        for (int i = 0; i < deps.Count; i++)
        {
            getFileData(deps[i], getFileDataResult, null, null);
        }

        getFileData(path, getFileDataResult, callback, deps);
    }

    IEnumerator loadAssetBundleFromFile(string path, Action<AssetBundle> callback, List<string> deps)
    {
        // A load for this path is already running, so this request only joins its callback queue.
        if (m_waiting.ContainsKey(path))
        {
            m_waiting[path].Enqueue(callback);
            yield break;
        }

        m_waiting.Add(path, new Queue<Action<AssetBundle>>());
        m_waiting[path].Enqueue(callback);

        AssetBundle ab = null;

        AssetBundleCreateRequest req = null;
        if (!m_abReference.ContainsKey(path))
        {
			string fullpath = CSResMgr.getInstance().getWriteablePath() + path;
			if (File.Exists(fullpath))
			{
			    req = AssetBundle.LoadFromFileAsync(CSResMgr.getInstance().getWriteablePath() + path);
			    yield return req;
			}
        }
        else
        {
            ab = m_abReference[path];
        }

        //如果是有依赖的AB包，传入的path一定不能相同,否则加载不出来
        if (req != null && req.assetBundle != null)
        {
            ab = req.assetBundle;
        }

        if (!m_abReference.ContainsKey(path))
        {
            m_abReference.Add(path, ab);
        }

        // Checks at each end of frame until every dependency is cached; a failed dependency is
        // cached as null and still counts.
        if (deps != null)
        {
            for (; ; )
            {
                bool bwait = false;
                for (int i = 0; i < deps.Count; i++)
                {
                    if (!m_abReference.ContainsKey(deps[i]))
                    {
                        bwait = true;
                        break;
                    }
                }
                if (bwait)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    break;
                }
            }
        }

        // Dependency requests carry a null callback, hence the check.
        while (m_waiting[path].Count > 0)
        {
            Action<AssetBundle> cb = m_waiting[path].Dequeue();
            if (cb != null)
            {
                cb(ab);
            }
        }
        m_waiting.Remove(path);
    }

    void getFileDataResult(string path, Action<AssetBundle> callback, List<string> deps)
    {
        StartCoroutine(loadAssetBundleFromFile(path, callback, deps));
    }

    /// <summary>
    /// Runs on the main thread. Only on Android with no writeable copy is the file read from
    /// streaming assets here; elsewhere bytes stays null and the worker calls checkFile with null.
    /// </summary>
    void getFileData(string path, Action<string, Action<AssetBundle>, List<string>> callback, Action<AssetBundle> loadcallback, List<string> deps)
    {
        path = path.ToLower();
        lock (m_applylock)
        {
            FileCheck fc = new FileCheck();
            //在移动端都是StreamingAssetsPath不可写
            if (Application.platform == RuntimePlatform.Android)
            {
                string fullpath = CSResMgr.getInstance().getWriteablePath() + path;
                if (!File.Exists(fullpath))
                {
                    
                    fc.bytes = CSResMgr.getInstance().getStreamingFileData(path);
                    if (fc.bytes == null)
                    {
                        fc.error = true;
                    }
                }
            }

            fc.readFileFinishCallback = callback;
            fc.loadAssetBundleFinishCallback = loadcallback;
            fc.deps = deps;
            fc.path = path;
            m_applys.Enqueue(fc);
        }
    }

    /// <summary>
    /// One lookup covers all levels, since the manifest list already holds indirect dependencies;
    /// unknown paths add nothing.
    /// </summary>
    void getDependenciesRecursion(string path, ref List<string> result)
    {
        string[] deps = getDependencies(path);
        if (deps.Length > 0)
        {
            for (int i = 0; i < deps.Length; i++)
            {
                result.Add(deps[i]);
            }
        }
    }

    string[] getDependencies(string abname)
    {
        if (m_deps.ContainsKey(abname))
        {
            return m_deps[abname];
        }

        return new string[0];
    }
}
