/*
 * Holds a static Instance reference to the GM component, set in Awake.
 */
using UnityEngine;

public class GM : MonoBehaviour
{
    public static GM Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }
}
