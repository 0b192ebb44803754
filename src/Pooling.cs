/*
 * Reuses inactive copies of prefabs instead of creating and destroying them, through static
 * methods that share one set of pools keyed by prefab. Awake must run first: it makes this
 * object's transform the home of idle copies and builds the pools listed in poolableObjects.
 * Instantiate activates and places the first idle copy, or follows the pool's overflow rule when
 * none is idle. Destroy broadcasts OnDestroy, deactivates the copy and parents it back home. A
 * prefab with no pool gets a growing one on its first request.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pooling : MonoBehaviour {

    /// <summary>
    /// What Instantiate does when every copy of a prefab is active.
    /// </summary>
    public enum OverflowAction
    {
        UseEarliestInstantiated,
        GrowPool,
        DenyInstantiation
    }

    public enum PoolNotFoundAction
    {
        CreatePool,
        DenyInstantiation
    }

    [System.Serializable]
    public class PoolableObject
    {
        public int poolSize;
        public GameObject prefab;
        public OverflowAction overflowAction = OverflowAction.GrowPool;

        public PoolableObject() { }
    }

    [System.Serializable]
    public class PooledObject
    {
        public Transform t;
        /// <summary>
        /// Time.time when the copy was last handed out; 0 for a copy never handed out.
        /// </summary>
        public float lastInstantiatedTime;
        /// <summary>
        /// Set on first hand-out and never cleared, so every later hand-out counts as reuse.
        /// </summary>
        public bool handedOut;

        public PooledObject() { }
    }

    public List<PoolableObject> poolableObjects;

    static Dictionary<GameObject, List<PooledObject>> pools;
    static Dictionary<GameObject, OverflowAction> overflowActions;

    static Transform t;
    static Transform outgoingT;
    static Transform incomingT;

    /// <summary>
    /// Scratch values for InstantiatePooledObject, shared by all calls.
    /// </summary>
    static GameObject instantiatedObject;
    static PooledObject pooledObject;

    public void Awake()
    {
        t = transform;

        pools = new Dictionary<GameObject, List<PooledObject>>();
        overflowActions = new Dictionary<GameObject, OverflowAction>();

        for(int i = 0; i < poolableObjects.Count; i++)
        {
            AddPool(poolableObjects[i]);
        }
    }

    public static void AddPool(Pooling.PoolableObject po)
    {
        AddPool(po.prefab, po.poolSize, po.overflowAction);
    }

    public static void AddPool(GameObject prefab, int poolSize, OverflowAction overflowAction)
    {
        List<PooledObject> cPools = new List<PooledObject>();
        // Copies are made up front and inactive; a size of 0 gives an empty list.
        for (int j = 0; j < poolSize; j++)
        {
            cPools.Add(InstantiatePooledObject(prefab));
        }
        // Dictionary.Add throws on a duplicate key, so each prefab may have only one pool.
        pools.Add(prefab, cPools);
        overflowActions.Add(prefab, overflowAction);
    }

    public static PooledObject InstantiatePooledObject(GameObject prefab)
    {
        instantiatedObject = Object.Instantiate(prefab);
        instantiatedObject.SetActive(false);
        pooledObject = new PooledObject();
        pooledObject.t = instantiatedObject.transform;
        pooledObject.lastInstantiatedTime = 0;
        instantiatedObject.transform.SetParent(t);
        return pooledObject;
    }

    public static Transform Instantiate(GameObject prefab, Vector3? position = null, Quaternion? rotation = null)
    {
        return Instantiate(prefab, null, position, rotation);
    }

    public static Transform Instantiate(GameObject prefab, Transform parent, Vector3? position = null, Quaternion? rotation = null, Vector3? scale = null)
    {
        // An unknown prefab gets an empty GrowPool pool, so the first request creates its first
        // copy.
        if (!pools.ContainsKey(prefab))
        {
            List<PooledObject> pobjs = new List<PooledObject>();
            overflowActions.Add(prefab, OverflowAction.GrowPool);
            pools.Add(prefab, pobjs);
        }
        int index = -1;
        // Takes the first copy whose own active flag is off.
        for (int i = 0; i < pools[prefab].Count; i++)
        {
            if (!pools[prefab][i].t.gameObject.activeSelf)
            {
                index = i;
                break;
            }
        }
        if (index == -1)
        {
            switch (overflowActions[prefab])
            {
                // Recycles the copy handed out longest ago, e.g. times 3.0, 1.5 and 4.2 pick the
                // second; Destroy runs first so its OnDestroy receivers fire and it is deactivated
                // before reuse.
                case OverflowAction.UseEarliestInstantiated:


                    float time = Mathf.Infinity;
                    for (int i = 0; i < pools[prefab].Count; i++)
                    {
                        if (pools[prefab][i].lastInstantiatedTime < time)
                        {
                            index = i;
                            time = pools[prefab][i].lastInstantiatedTime;
                        }
                    }
                    Destroy(pools[prefab][index].t.gameObject);
                    break;
                case OverflowAction.GrowPool:
                    pools[prefab].Add(InstantiatePooledObject(prefab));
                    index = pools[prefab].Count - 1;
                    break;
                case OverflowAction.DenyInstantiation:
                    Debug.LogWarning("Cannot instantiate \"" + prefab.name + "\" - no available instance!");
                    // Callers get null here and must handle it.
                    return null;
            }
        }
        // With a parent but no position the copy sits at the parent's position, and with neither
        // it goes to the origin; rotation and scale fall back to the prefab's.
        if (parent != null && position == null)
            position = parent.position;

        // A copy handed out for the first time gets its real Awake and Start from the engine.
        bool reused = pools[prefab][index].handedOut;
        pools[prefab][index].handedOut = true;
        pools[prefab][index].t.gameObject.SetActive(true);

        pools[prefab][index].t.SetParent(parent);
        pools[prefab][index].t.position = position.HasValue ? position.Value : Vector3.zero;
        pools[prefab][index].t.rotation = rotation.HasValue ? rotation.Value : prefab.transform.rotation;
        pools[prefab][index].t.localScale = scale.HasValue ? scale.Value : prefab.transform.localScale;
        // A reused copy gets Awake and Start broadcast after placement; Start is skipped if Awake
        // deactivated the object.
        if (reused)
        {
            pools[prefab][index].t.gameObject.BroadcastMessage("Awake", options: SendMessageOptions.DontRequireReceiver);
            if (pools[prefab][index].t.gameObject.activeSelf)
                pools[prefab][index].t.gameObject.BroadcastMessage("Start", options: SendMessageOptions.DontRequireReceiver);
        }

        // UseEarliestInstantiated uses this stamp to find the oldest hand-out.
        pools[prefab][index].lastInstantiatedTime = Time.time;

        return pools[prefab][index].t;
    }

    public static void Destroy(GameObject go)
    {
        // Broadcast before deactivating, since Unity does not deliver messages to inactive
        // objects.
        go.BroadcastMessage("OnDestroy", options: SendMessageOptions.DontRequireReceiver);
        go.SetActive(false);
        go.transform.SetParent(t);
    }

    public static Transform Swap(GameObject outgoing, GameObject incoming)
    {
        outgoingT = outgoing.transform;
        // The new copy takes the outgoing object's parent, position and rotation, read before
        // Destroy moves the old one under the pool; scale comes from the incoming prefab.
        incomingT = Instantiate(incoming, outgoingT.parent, outgoingT.position, outgoingT.rotation);
        Destroy(outgoing);
        return incomingT;
    }
}
