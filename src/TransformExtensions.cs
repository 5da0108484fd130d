using UnityEngine;

public static class TransformExtensions {

    /// <summary>
    /// Destroys every child of the transform at once, so what is added next stands alone.
    /// </summary>
    public static void DestroyAllChildren(this Transform parent) {
        while (parent.childCount > 0) {
            Object.DestroyImmediate(parent.GetChild(0).gameObject);
        }
    }
}
