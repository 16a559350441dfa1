// Small working replacement of TrashMan (object pooling): no recycle bins are set up in a scene
// here, so spawn instantiates and activates, and despawn destroys.
using UnityEngine;

public static class TrashMan
{
    public static GameObject spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject go = Object.Instantiate(prefab, position, rotation);
        go.SetActive(true);
        return go;
    }

    public static void despawn(GameObject go)
    {
        if (go != null) Object.Destroy(go);
    }
}
