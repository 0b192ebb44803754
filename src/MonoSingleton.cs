/*
 * Static Inst finds a loaded object of type T and caches it, searching again once it is destroyed.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour {

    private static T _inst;
    public static T Inst
    {
        get
        {
            T inst;
            if (_inst)
                inst = _inst;
            else
                inst = _inst = FindObjectOfType<T>();
            return inst;
        }
    }
}
