/*
 * Shows a frame rate averaged over each updateInterval of unscaled real time, counting frames in
 * Update and drawing the last result in OnGUI.
 */
using UnityEngine;

public class FPSHUD : MonoBehaviour
{

    public float updateInterval = 0.5F;

    private float lastInterval = 0; // Last interval end time
    private int frames = 0; // Frames over current interval
    private float fps; // Current FPS

    public Rect rect;
    public GUISkin skin;

    void Start()
    {
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;
    }

    void OnGUI()
    {
        GUI.skin = skin;
        GUI.Label(rect , " " + fps.ToString("f2"));
    }

    void Update()
    {
        ++frames;

        float timeNow = Time.realtimeSinceStartup;
        if (timeNow > lastInterval + updateInterval)
        {
            // E.g. 30 frames over 0.5 s gives 60.
            fps = frames / (timeNow - lastInterval);
            frames = 0;
            lastInterval = timeNow;
        }
    }
}
