/*
 * Polls the mouse and keyboard each frame and exposes the results as flags, a pitch value from the
 * scroll wheel or a ctrl-drag, and a drag delta. Update resets all of these first, so each flag is
 * true only for the frame in which its event happened. It also keeps two static stacks of escape
 * handlers. The popup stack takes Escape first, and the top handler of the focus stack decides
 * whether Escape pops it and notifies the handler beneath.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TouchManager : MonoBehaviour
{
    public static TouchManager Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// These stacks are static, so they outlive this component and are shared by every instance.
    /// </summary>
    private static Stack<EscapeHandler> uiStack = new Stack<EscapeHandler>();
    private static Stack<EscapeHandler> popStack = new Stack<EscapeHandler>();

    void Start()
    {
        Instance = this;
    }

    public float Pitch
    {
        get;
        private set;
    }

    public Vector2 Drag
    {
        get;
        private set;
    }

    public bool boolPress
    {
        get;
        private set;
    }

    public bool boolHold
    {
        get;
        private set;
    }

    public bool boolRelease
    {
        get;
        private set;
    }

    public bool boolClick
    {
        get;
        private set;
    }

    public bool boolRClick
    {
        get;
        private set;
    }

    public bool boolDraged
    {
        get;
        private set;
    }

    public Vector2 currentPos
    {
        get
        {
            return new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
    }

    public Vector2 pressPos;
    public Vector2 rPressPos;
    public Vector2 mousePos;
    float pitchDistance;
    Vector2 lastPos;

    void Update()
    {
        boolRClick = false;
        boolClick = false;
        boolPress = false;
        boolRelease = false;
        boolHold = false;
        boolDraged = false;
        Drag = Vector2.zero;

        Pitch = Input.GetAxis("Mouse ScrollWheel") * 1000;
        if (Input.GetKey(KeyCode.LeftControl))
        {
            // Holding left Control replaces the scroll value with vertical mouse motion scaled by
            // frame time.
            Pitch = Input.GetAxis("Mouse Y") * 1000 * Time.deltaTime;
        }

        mousePos = currentPos;
        if (Input.GetMouseButtonDown(0))
        {
            pressPos = mousePos;
            boolDraged = false;
            boolPress = true;
        }

        if (Input.GetMouseButtonDown(1))
        {
            rPressPos = mousePos;
        }

        if (Input.GetMouseButtonUp(0))
        {
            boolRelease = true;
        }

        // A click counts only if the cursor is on exactly the same pixel as at the press. Any
        // movement while the button is held counts as a drag instead.
        if (mousePos == pressPos)
        {
            if (Input.GetMouseButtonUp(0))
            {
                boolClick = true;
            }
        }
        else
        {
            if (Input.GetMouseButton(0))
            {
                boolDraged = true;
                // Drag is the movement since the previous frame, measured from lastPos, which is
                // set at the end of Update.
                Drag = mousePos - lastPos;
            }
        }

        if (mousePos == rPressPos)
        {
            if (Input.GetMouseButtonUp(1))
            {
                boolRClick = true;
            }
        }

        boolHold = Input.GetMouseButton(0);

        lastPos = mousePos;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // A popup handles Escape first. The focus stack is popped only when its top handler's
            // OnEscape returns true.
            if (popUI != null)
            {
                popUI.OnEscape();
            }
            else if (focusUI != null && focusUI.OnEscape())
            {
                Escape();
            }
        }
    }

    public static EscapeHandler focusUI
    {
        private get
        {
            if (uiStack.Count == 0)
            {
                return null;
            }
            return uiStack.Peek();
        }
        set
        {
            // Setting the handler that is already on top does nothing, so repeated sets do not
            // push duplicates.
            if (uiStack.Count == 0 || uiStack.Peek() != value)
            {
                uiStack.Push(value);
            }
        }
    }

    public static EscapeHandler popUI
    {
        get
        {
            if (popStack.Count == 0)
            {
                return null;
            }
            return popStack.Peek();
        }
        set
        {
            if (value == null)
            {
                // Setting null pops the top popup and does nothing when the stack is empty.
                if (popStack.Count > 0) popStack.Pop();
            }
            else if (popStack.Count == 0 || popStack.Peek() != value)
            {
                popStack.Push(value);
            }
        }
    }

    public static void Escape()
    {
        // Escape never pops the bottom handler, so at least one focus entry stays once one has
        // been set.
        if (uiStack.Count <= 1) return;
        uiStack.Pop();
        if (focusUI != null)
        {
            focusUI.OnEscapeTo();
        }
    }

    public static void PopEscapse()
    {
        uiStack.Pop();
    }

    public static void ClearEscapeStack()
    {
        uiStack.Clear();
    }
}
