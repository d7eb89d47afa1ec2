/*
 * Runs the block and device editor for a ship or, in village mode, for terrain. Open picks the
 * raycast layers, registers tool and part buttons, spawns the grid collider and cursor and takes
 * the camera; Close tears these down and runs onQuitEdit once. Update drives a two-state machine:
 * Normal selects a cube on click, and Plant previews the chosen prefab and edits column data on
 * press, hold or release through EditDataAt, which enforces the designPoints weight budget. A
 * release after any edit calls RefreshDataOnChange to validate and notify the ship or map editor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BaseDesign : Panel,EscapeHandler{
	public enum State
	{
		Normal,
		Plant,
	}
	public dfControl devicePanel;
	public dfControl backButton;
	public dfControl weightPanel;
	public dfControl tipsButton;
	public DesignerUI designerUI;
	public dfLabel weightLabel;
	public BoxCollider gridPrefab;
	BoxCollider grid;
	public DesignCursor cursorPrefab;
	public DesignCursor partsCursor;
	public Vehicle vehicle;
	List<Transform> plantGridList=new List<Transform>();
	List<Vector2> boundPosList=new List<Vector2>();
	public Transform plantGridPrefab;
	public RemoveBlockTool removeToolPrefab;
	public AddBlockTool addToolPrefab;
	public CoreDevice corePrefab;
	public PlayerBirth[] playerBirths;
	public EnemyBirth[] enemyBirths;
	int layerMask;
	int gridLayerMask;
	Device selectPrefab;
	State _state;
	static public BaseDesign Instance{private set;get;}
	/// <summary>
	/// Plant hides the device panel, shows the back button, locks map movement and clears the
	/// toolbox cube; Normal reverses this and parks the cursor out of view.
	/// </summary>
	public State state
	{
		get{return _state;}
		private set
		{
			_state=value;
			if(_state==State.Normal)
			{
				devicePanel.IsVisible=true;
				backButton.IsVisible=false;
				partsCursor.HideByPosition();
				MapAnchor.Instance.boolLockMove=false;
			}
			else
			{
				devicePanel.IsVisible=false;
				backButton.IsVisible=true;
				MapAnchor.Instance.boolLockMove=true;
				ToolBoxUI.Instance.cube=null;
			}
		}
	}
	void Awake()
	{
		Instance=this;
	}
	void Start () {
		// Used instead of layerMask while onlyGridMode is set, so rays hit only the raised grid
		// plane.
		gridLayerMask=1<<LayerMask.NameToLayer("Grid");
		designerUI.partsButtonAdded+=delegate(PartsButton button) {
			button.Click+=OnPartsButtonClick;
			button.Drag+=OnPartsButtonDrag;
		};
		backButton.Click+=delegate {
			state=State.Normal;
		};
		// Stays disabled, with no Update, until Open is called.
		enabled=false;
	}
	/// <summary>
	/// Refreshed only when designPoints &gt; 0, which is also the only case in which EditDataAt
	/// reads it.
	/// </summary>
	int allWeight;
	/// <summary>
	/// 为0时表示没有限制
	/// </summary>
	public int designPoints;//关卡/城镇限制
	public void RefreshWeightLabel()
	{
		if(designPoints<=0)
			return;
		allWeight=GetWeight();
		weightLabel.Color=allWeight<=designPoints?Color.white:Color.red;
		weightLabel.Text=allWeight+"/"+designPoints;
	}
	public int GetWeight()
	{
		var weight=0;
		// Village mode sums every terrain chunk with homeCubeWeight and passes defaultShipHeight;
		// ship mode weighs one chunk with shipCubeWeight and passes 0.
		if(villageMode)
		{
			foreach(var i in MapData.Instance.terrainList)
			{
				weight+=i.chunk.GetWeight(BattlePrefab.Instance.homeCubeWeight,(int)BattlePrefab.Instance.defaultShipHeight);
			}				
		}
		else
		{
			weight=vehicle.chunk.GetWeight(BattlePrefab.Instance.shipCubeWeight,0);
		}
		return weight;
	}
	bool villageMode;
	public void Open(bool isVillageMode=false,Vehicle vehicle=null,IList<Device> deviceList=null)
	{
		enabled=true;
		villageMode=isVillageMode;
		// Village rays hit Grid and Terrain; ship rays hit Grid and Default.
		if(isVillageMode)
		{
			layerMask=(1<<LayerMask.NameToLayer("Grid"))|(1<<LayerMask.NameToLayer("Terrain"));
		}
		else
		{
			layerMask=(1<<LayerMask.NameToLayer("Grid"))|(1<<LayerMask.NameToLayer("Default"));
		}
		this.vehicle=vehicle;
		designerUI.Clear();
		addToolPrefab.Register(designerUI);
		removeToolPrefab.Register(designerUI);
		if(deviceList==null)
			deviceList=PartsManager.Instance.partsPrefabs;
		if(SkillUI.Instance)
		{
			SkillUI.Instance.Open();		
		}

		weightPanel.IsVisible=designPoints>0;
		if(designPoints>0)
		{
			RefreshWeightLabel();
		}
		// Each device is registered only if it is flagged for the current mode.
		foreach(Device i in deviceList)
		{
			if(i.boolRegisterForTerrain&&isVillageMode)
				i.Register(designerUI);
			if(i.boolRegisterForShip&&!isVillageMode)
				i.Register(designerUI);
		}
		grid=Instantiate(gridPrefab)as BoxCollider;
		partsCursor=Instantiate(cursorPrefab) as DesignCursor;
		// In ship mode the grid is sized to the chunk, parented to the vehicle and shown; in
		// village mode it is unparented, so the localPosition below is a world position.
		if(!isVillageMode)
		{
			grid.size=new Vector3(Chunk.chunkLength,1,Chunk.chunkLength);
			grid.transform.parent=vehicle.trans;
			grid.GetComponentInChildren<MeshRenderer>().enabled=true;
			MapAnchor.Instance.transform.position=vehicle.trans.position;
		}
		// y = -1 keeps the grid below the base level until a press raises it.
		grid.transform.localPosition=new Vector3(-0.5f,-1,-0.5f);
		grid.transform.localRotation=Quaternion.identity;
		state=State.Normal;
		RefreshWeightLabel();
		// Removes keyboard driving from the controlled ship while editing.
		if(BattleManager.Instance.controlShip)
		{
			var c=BattleManager.Instance.controlShip.GetComponent<ShipControl>();
			if(c)
			{
				Destroy(c);
			}
		}
		MapAnchor.Instance.ControlCamera();
		base.Open();
	}
	public Action onQuitEdit;
	#region EscapeHandler implementation
	public bool OnEscape ()
	{
		Close();
		return true;
	}
	public void OnEscapeTo ()
	{
	}
	#endregion
	public override void Close ()
	{
		base.Close ();
		RaycastManager.Instance.touchOffset=0;
		ToolBoxUI.Instance.cube=null;
		ShipCamera.Instance.boolControl=true;
		if(grid)
			Destroy(grid.gameObject);
		if(partsCursor)
			Destroy(partsCursor.gameObject);
		partsCursor.HideByPosition();
		if(onQuitEdit!=null )
			onQuitEdit();
		// Cleared after running, so each handler fires once per session.
		onQuitEdit=null;
		enabled=false;
	}
	/// <summary>
	/// A click keeps Plant active until back or right-click; a drag (below) builds the preview at
	/// once and returns to Normal on release.
	/// </summary>
	void OnPartsButtonClick(PartsButton partsButton)
	{
		selectPrefab=partsButton.prefab;
		state=State.Plant;
		backButton.transform.Find("Device").GetComponent<dfSprite>().SpriteName=partsButton.sprite.SpriteName;
		boolDragButton=false;
	}
	void OnPartsButtonDrag(PartsButton partsButton)
	{
		selectPrefab=partsButton.prefab;
		state=State.Plant;
		backButton.transform.Find("Device").GetComponent<dfSprite>().SpriteName=partsButton.sprite.SpriteName;
		boolDirty=false;
		UpdateCursorDevice(selectPrefab);
		if(!villageMode)
			ShowPlantGrid();
		boolDragButton=true;
	}
	bool boolDragButton=false;
	int pressHeight;
	bool onlyGridMode=false;
	bool boolDirty;
	void Update () {
		switch (state) { 
		case State.Plant:
			{
				if (TouchManager.Instance.boolRClick) {
					state = State.Normal;
					return;
				}
				Cube cube;
				Vector3 pos;
				Vector3Int localPos;
				bool boolSnapCube=SnapToShipPos(out cube,out pos,out localPos);
				// In village mode a terrain must have been hit; on a ship, the local x and z must
				// lie within FixedMin..FixedMax.
				bool boolWithinCenterBase=villageMode?vehicle!=null:(localPos.x>=Chunk.FixedMin &&
				                                        localPos.x<=Chunk.FixedMax
				                                        && localPos.z>=Chunk.FixedMin &&
				                                        localPos.z<=Chunk.FixedMax);
				if(!vehicle)
				{
					return;
				}
				
				var height=vehicle.chunk.heightLimit;
				
				var intrudeData=new ChunkData.Data();
				if(boolWithinCenterBase)
				{
					// Adding 8 turns ship-centred local coordinates into chunk indices, so local x
					// -3 reads index 5.
					intrudeData=vehicle.chunk.GetData(localPos.x+8,localPos.z+8);
				}
				if(boolSnapCube)
				{
					partsCursor.trans.position=pos;
					partsCursor.trans.rotation=vehicle.trans.rotation;
				}
				else
				{
					partsCursor.HideByPosition();
				}
				// On press the preview is rebuilt and pressHeight chosen: localPos.y on an empty
				// cell, at least 1 otherwise, and one lower for the remove tool on a cell without
				// a device. Block tools then lift the grid to pressHeight-1, clamped to
				// 0..heightLimit-1 (pressHeight 3 gives y 2), and onlyGridMode locks rays to that
				// plane so a drag edits one layer.
				if(boolSnapCube&&MouseOverScene&&TouchManager.Instance.boolPress&&boolWithinCenterBase)
				{
					boolDirty=false;
					UpdateCursorDevice(selectPrefab);
					if(!villageMode)
						ShowPlantGrid();
					if(cube==null)
						pressHeight=localPos.y;
					else
						pressHeight=Mathf.Max(1,localPos.y);
					if(selectPrefab is RemoveBlockTool&& intrudeData.device==Device.noneDevice)
						pressHeight=Mathf.Max(0,pressHeight-1);
					if(selectPrefab is AddBlockTool||selectPrefab is RemoveBlockTool)
					{
						grid.transform.localPosition=new Vector3(-0.5f,Mathf.Clamp(pressHeight-1,0,height-1),-0.5f);
						onlyGridMode=true;
					}
				}
				if(partsCursor.cursorDevice!=null)
				{
					if(!boolDragButton&&selectPrefab is AddBlockTool)
					{
						if(Input.GetMouseButton(0)&&boolWithinCenterBase)
						{
							// Edits on the first frame, then only while the pointer moves;
							// EditDataAt sets boolDirty after the first change.
							if(!boolDirty||TouchManager.Instance.Drag!=Vector2.zero)
							{							
								// The target is pressHeight+1, capped at heightLimit; pressHeight
								// 2 turns a height-1 cell into 3 and clears a device sitting at
								// height 3, while taller cells are left alone.
								var topIndex=(byte)Mathf.Min(height,pressHeight+1);
								var d=intrudeData;
								if(d.height<topIndex||(d.height==topIndex&&d.device!=Device.none))
								{
									d=new ChunkData.Data(topIndex,Device.none,0);
									EditDataAt(vehicle,localPos.x+8,localPos.z+8,d);
								}
							}
						}
					}
					else if(!boolDragButton&&selectPrefab is RemoveBlockTool)
					{
						if(TouchManager.Instance.boolHold&&boolWithinCenterBase)
						{
							if(!boolDirty||TouchManager.Instance.Drag!=Vector2.zero)
							{	
								var d=intrudeData;
								// Cells above pressHeight are cut down to it, and a cell exactly
								// at pressHeight only loses its device.
								if(d.height>pressHeight||d.height==pressHeight&&d.device!=Device.none)
								{
									d.device=Device.none;
									d.height=(byte)pressHeight;
									EditDataAt(vehicle,localPos.x+8,localPos.z+8,d);
								}
							}
						}
					}
						else if(MouseOverScene&&TouchManager.Instance.boolRelease&&boolSnapCube&&boolWithinCenterBase)
					{
						Plant(cube,localPos.x,localPos.z,intrudeData);
					}
					// Release ends the gesture: it unlocks the grid, destroys the preview and
					// outlines and parks the grid, and commits a refresh only if an edit happened.
					if(TouchManager.Instance.boolRelease)
					{
						onlyGridMode=false;
						partsCursor.DestroyDevice();
						HidePlantGrid();
						grid.transform.localPosition=new Vector3(-0.5f,-1,-0.5f);
						if(boolDirty)
						{
							RefreshDataOnChange();
						}
						if(boolDragButton)
						{
							state=State.Normal;
						}
					}
				}
			}
			break;
		case State.Normal:
			{
				if(ClickScene)
				{
					Cube cube;
					Vector3 pos;
					Vector3Int localPos;
					bool boolSnapCube=SnapToShipPos(out cube,out pos,out localPos);
					if(boolSnapCube)
					{
						ToolBoxUI.Instance.cube=cube;
						partsCursor.trans.position=pos;
						partsCursor.trans.rotation=vehicle.trans.rotation;
					}
				}
				else if(MouseOverScene&&TouchManager.Instance.boolClick)
				{
					ToolBoxUI.Instance.cube=null;
					partsCursor.HideByPosition();
				}
			}
			break;
		}
	}
	/// <summary>
	/// The cost change is the height change times the cube weight plus the device weight change.
	/// </summary>
	public void EditDataAt(Vehicle v,int ix,int iz,ChunkData.Data d)
	{
		var oriD=vehicle.chunk.GetData(ix,iz);
		var heightDelta=(d.height-oriD.height);
		var hw=0;
		if(oriD.device!=Device.noneDevice)
		{
			hw=PartsManager.Instance.Get(oriD.device).weight;
		}
		var dw=0;
		if(d.device!=Device.noneDevice)
		{
			dw=PartsManager.Instance.Get(d.device).weight;
		}
		var weightDelta=dw-hw;
		if(villageMode)
		{
			// A village raise counts only levels above both the old height and defaultShipHeight:
			// old 1, default 2 and new 4 cost 2 × homeCubeWeight.
			if(heightDelta>0)
			{
				heightDelta=d.height-Mathf.Max(oriD.height,(int)BattlePrefab.Instance.defaultShipHeight);
				heightDelta*=BattlePrefab.Instance.homeCubeWeight;
			}
		}
		else
		{
			heightDelta*=BattlePrefab.Instance.shipCubeWeight;
		}
		// An edit is rejected only if it adds weight past the budget (95 + 10 > 100 is refused);
		// reductions always pass.
		if(designPoints>0&&allWeight+heightDelta+weightDelta>designPoints&&heightDelta+weightDelta>0)
		{
			PopPanel.Show(Translator.Instance.Translate("outOfWeight"),delegate {
			});
			return;
		}
		v.DynamicChangeDataAt(ix,iz,d,true);
		RefreshWeightLabel();
		boolDirty=true;
	}
	/// <summary>
	/// note:只是以当前设计重新生产markdata
	/// </summary>
	public void RefreshDataOnChange()
	{
		if(vehicle is Ship)
		{
			// The centre cell (8,8) is reset to height 1 with device 1 whenever its height is 0 or
			// it holds another device, before the ship is validated.
			var centerData=vehicle.chunk.GetData(8,8);
			if(centerData.height==0||centerData.device!=1)
			{
				centerData=new ChunkData.Data(1,1,0);
				vehicle.DynamicChangeDataAt(8,8,centerData,true);
			}
			(vehicle as Ship).Validate(true);
		}
		RefreshWeightLabel();
		StyleManager.ValidateOnEdit();
		OnChange();
	}
	public void OnChange()
	{
		if(vehicle is Ship)
		{
			ShipEditor.Instance.OnChangeDataInEditor();
		}
		else
		{
			MapData.Instance.OnChangeDataInEditor();
		}
	}
	void ShowPlantGrid()
	{
		// Scans rows, then columns, for empty cells next to a cube. count starts at 2, so the
		// first cube of a line marks the empty cell before it, and the count>1 test keeps a
		// single-cell gap from being added twice: [cube, empty, empty, empty, cube] adds indices 1
		// and 3.
		boundPosList.Clear();
		int count;
		for(int i=0;i<vehicle.chunk.cubes.GetLength(0);i++)
		{
			count=2;
			for(int j=0;j<vehicle.chunk.cubes.GetLength(1);j++)
			{
				if(vehicle.chunk.cubes[i,j]==null)
				{
					if(count==0)
						boundPosList.Add(new Vector2(i,j));
					count++;
					
				}
				else
				{
					if(count>1&&j>0)
						boundPosList.Add(new Vector2(i,j-1));
					count=0;
				}
			}
		}
		for(int j=0;j<vehicle.chunk.cubes.GetLength(1);j++)
		{
			count=2;
			for(int i=0;i<vehicle.chunk.cubes.GetLength(0);i++)
			{
				if(vehicle.chunk.cubes[i,j]==null)
				{
					if(count==0)
						boundPosList.Add(new Vector2(i,j));
					count++;				
				}
				else
				{
					if(count>1&&i>0)
						boundPosList.Add(new Vector2(i-1,j));
					count=0;
				}
			}
		}
	    var rot=vehicle.trans.rotation;
		for(int i=0;i<boundPosList.Count;i++)
		{
			//Vector3(0,0,0)为船体的左下角
			var pos=vehicle.trans.localToWorldMatrix.MultiplyPoint3x4(new Vector3(boundPosList[i].x-8,-0.5f,boundPosList[i].y-8));
			var plantGrid=Instantiate (plantGridPrefab,pos,rot)as Transform;
			plantGridList.Add(plantGrid);
		}
	}
	void HidePlantGrid()
	{
		for(int i=0;i<plantGridList.Count;i++)
			Destroy(plantGridList[i].gameobj());
		plantGridList.Clear();
	}

	bool MouseOverScene{
		get{
			// True when no UI control, or only a non-interactive one, is under the pointer.
			return dfInputManager.ControlUnderMouse==null||!dfInputManager.ControlUnderMouse.IsInteractive;
		}
	}
	bool ClickScene
	{
		get
		{
			return TouchManager.Instance.boolClick&&MouseOverScene;
		}
	}
	bool SnapToShipPos (out Cube cube,out Vector3 pos,out Vector3Int localPos) {
		cube = null;
		pos=Vector3.zero;
		localPos=new Vector3Int(0,0,0);
		RaycastHit rayHit;
		// In village mode the edited vehicle is replaced by whatever was hit, or by the terrain
		// found from the hit x/z (hit x 31.7 with blockSize 16 gives index 2); if neither exists,
		// snapping fails.
		if (RaycastManager.Instance.GetFront(onlyGridMode?gridLayerMask:layerMask, out rayHit)) {
			var v=rayHit.collider.GetComponent<Vehicle>();
			if(villageMode)
			{
				vehicle=v;
				if(!vehicle)
				{
					var iv=new Vector2Int(CommonUtility.FloorToInt((rayHit.point.x+0.5f)/MapParams.Current.blockSize),
					                      CommonUtility.FloorToInt((rayHit.point.z+0.5f)/MapParams.Current.blockSize));
					vehicle=MapData.Instance.GetTerrainById(iv.x,iv.z);
					if(!vehicle)
					{
						return false;
					}
				}
			}
			if(v)
			{
				Vector3 point=new Vector3();
				// When a vehicle collider is hit, the x/z of its box or capsule centre pick the
				// cube.
				if(rayHit.collider is BoxCollider)
				{
					point=(rayHit.collider as BoxCollider).center;
				}
				else if(rayHit.collider is CapsuleCollider)
				{
					point=(rayHit.collider as CapsuleCollider).center;
				}
				cube=vehicle.chunk.GetLocalPos((int)point.x,(int)point.z);
			}
			// Lifting the hit by one unit snaps onto the next level up: a top face at local y 2
			// gives y 3.
			var lp=vehicle.trans.InverseTransformPoint (rayHit.point+Vector3.up);
			if(cube!=null)
			{
				localPos = new Vector3Int(cube.x,Mathf.CeilToInt(lp.y),cube.z);
			}
			else
			{
				// Adding 0.5 before flooring rounds to the nearest cell: 2.4 gives 2 and 2.6 gives
				// 3.
				localPos.x=CommonUtility.FloorToInt(lp.x+0.5f);
				localPos.z=CommonUtility.FloorToInt(lp.z+0.5f);
				localPos.y=0;
				cube=vehicle.chunk.GetLocalPos(localPos.x,localPos.z);
			}
			pos=vehicle.trans.localToWorldMatrix.MultiplyPoint3x4(new Vector3(localPos.x,localPos.y,localPos.z));
			return true;
		}
		
		return false;
	}
	void UpdateCursorDevice (Device devicePrefab) {
			// The previous preview is destroyed first, so only one preview instance exists.
			if (partsCursor.cursorDevice != null) {
				Destroy (partsCursor.cursorDevice.gameobj ());
			}
			partsCursor.cursorDevice = devicePrefab.Generate();
			if(vehicle)
			{
				partsCursor.trans.rotation=vehicle.trans.rotation;
			}
			else
			{
				partsCursor.trans.rotation=Quaternion.identity;
				
			}
	}
	void Plant(Cube cube,int posX,int posZ,ChunkData.Data d) {
		// The add tool raises the column by one and clears its device; the remove tool clears a
		// device, otherwise lowers the column by one but not below 0; any other part sets height
		// at least 1, device from the preview's typeIndex and rotation 0. EditDataAt then applies
		// the weight budget.
		if (selectPrefab is AddBlockTool ) {
				d.device=Device.none;
			d.height++;
		} else if (selectPrefab is RemoveBlockTool) {
			if(d.device!=Device.noneDevice)
			{
				d.device=Device.none;
			}
			else
			{
				//这样就少了个柱子（非修改行为)
				d.height=(byte)Mathf.Max(0,d.height-1);
			}
		} else {
			d.height=(byte)Mathf.Max(1,d.height);
			d.device=(byte)partsCursor.cursorDevice.typeIndex;
			d.rotation=0;
		}
		EditDataAt(vehicle,posX+8,posZ+8,d);
	}
}
