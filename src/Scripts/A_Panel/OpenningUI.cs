using UnityEngine;

public class OpenningUI : MonoBehaviour
{
    public OpenningUI()
    {
        
    }
    
    // Use this for initialization
    void Start ()
    {
    
    }

    // Update is called once per frame
    void Update ()
    {
        // Any key or mouse button held loads the "worldmap" scene. This is checked every frame.
        if (this.anyKey)
        {
            Application.LoadLevel("worldmap");
        }
        
    }
    public bool anyKey
    {
        get { return Input.anyKey; }
    }
}
