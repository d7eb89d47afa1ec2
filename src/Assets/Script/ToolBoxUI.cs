/*
 * Floating tool box for the cube selected in the designer: assigning cube fills in its name,
 * buttons and any device-specific panel, and Update keeps the box pinned over the cube's world
 * position. The up, down, delete and rotate controls write a changed cell back to the cube's
 * vehicle and then tell BaseDesign to refresh. Right-click dismisses the box.
 */
using UnityEngine;

public class ToolBoxUI : MonoBehaviour {

    public dfControl upButton, downButton, xButton;
    public dfSlider rotSlider;

    dfControl thisPanel;
    public dfLabel nameLabel;

    Vector3 followPos ;

    dfControl customPanel;

    Cube mCube;
    public Cube cube
    {
        get { return mCube; }
        set
        {
            if (customPanel != null)
            {
                Destroy(customPanel.gameObject);
                customPanel = null;
            }

            mCube = value;
            if (mCube != null)
            {
                // A cube in a combined group is replaced by the group's first cube, so edits
                // target that cube.
                if (mCube.combine != null) mCube = mCube.combine.cubes[0];
                thisPanel.IsVisible = true;
                followPos = mCube.chunk.trans.TransformPoint(new Vector3(mCube.x ,0,mCube.z));
                xButton.IsVisible = mCube.topDevice != null;
                rotSlider.IsVisible = mCube.topDevice && mCube.topDevice.boolCanRot;
                // Raising is offered only below the chunk's height limit.
                upButton.IsVisible = mCube.height < mCube.chunk.heightLimit;

                if (value.topDevice)
                {
                    nameLabel.Text = Translator.Instance.Translate(value.topDevice.captain);
                    customPanel = value.topDevice.OnCustomToolBox();
                }
                else
                {
                    nameLabel.Text = Translator.Instance.Translate("Cube");
                }
            }
            else thisPanel.IsVisible = false;
        }
    }

    void Update()
    {
        if (!thisPanel.IsVisible) return;

        if (Input.GetMouseButtonDown(1))
        {
            cube = null;
            BaseDesign.Instance.partsCursor.HideByPosition();
        }

        if (Input.GetKeyDown(KeyCode.Delete))
        {
            Delete();
        }

        // Projects the cube's world point to screen and then GUI space each frame so the box
        // follows camera moves.
        var screenPos = Camera.main.WorldToScreenPoint(followPos);
        var guiPos = thisPanel.GetManager().ScreenToGui(new Vector2(screenPos.x, screenPos.y));

        thisPanel.RelativePosition = guiPos;
    }

    void Delete()
    {
        // Cell coordinates are the cube's x and z shifted by 8, e.g. a cube at x = -3 writes
        // column 5.
        int x = (cube.x + 8), z = (cube.z + 8);
        var data = cube.GetData();
        data.device = Device.noneDevice;

        if (customPanel) Destroy(customPanel.gameObject);
        customPanel = null;

        cube.vehicle.DynamicChangeDataAt(x, z, data);
        if (data.height != 0)
        {
            // Reassigning the same cube reruns the setter so the buttons and label reflect the new
            // data; a cube now at height 0 is not reselected.
            cube = mCube;
        }
        BaseDesign.Instance.RefreshDataOnChange();
    }

    // Use this for initialization
    void Start () {
        Instance = this;

        thisPanel = GetComponent<dfControl>();

        upButton.Click += delegate
        {
            int x = (cube.x + 8), z = (cube.z + 8);
            var data = cube.GetData();
            data.height ++;
            BaseDesign.Instance.EditDataAt(cube.vehicle, x, z, data);
            BaseDesign.Instance.RefreshDataOnChange();
            cube = mCube;
        };

        xButton.Click += delegate
        {
            Delete();
        };

        downButton.Click += delegate
        {
            int x = (cube.x + 8), z = (cube.z + 8);
            var data = cube.GetData();
            data.height--;
            // Lowering to height 0 hides the box and leaves the cube unselected.
            if (data.height == 0) thisPanel.IsVisible = false;

            cube.vehicle.DynamicChangeDataAt(x, z, data);

            if (data.height != 0)
            {
                cube = mCube;
            }
            BaseDesign.Instance.RefreshDataOnChange();
        };

        rotSlider.ValueChanged += (dfControl c , float v) =>
        {
            // The slider value is truncated to an int for the device and stored as a byte in the
            // cell data.
            cube.topDevice.rotation = (int)v;
            int x = (cube.x + 8), z = (cube.z + 8);
            var data = cube.GetData();
            data.rotation = (byte)cube.topDevice.rotation;
            cube.vehicle.DynamicChangeDataAt(x, z, data);
            BaseDesign.Instance.OnChange();
        };

    }

    public static ToolBoxUI Instance { get; private set; }
}
