/*
 * Holds paint schemes, each a paint code with rim and decal tint numbers.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorSchemeCollection : MonoBehaviour {

    [System.Serializable]
    public class ColorScheme
    {
        public string paintCode;
        public int rimTint, decalTint;
    }

    public List<ColorScheme> schemes;
}
