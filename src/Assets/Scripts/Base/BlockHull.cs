/*
 * Builds the preview meshes of one terrain chunk from the column heights in its ChunkData. Column
 * tops are greedily merged into rectangles for one mesh, and runs of exposed side walls are merged
 * into quads for a second mesh. Awake must run first: it finds the child Chunk, links it back to
 * this hull, and creates the two child objects whose filters and renderers GeneratePreview fills.
 * The two MeshData buffers are static, so all hulls share them and each preview clears them first.
 * When needTex is set, a texture with one pixel per column is painted and given to both materials,
 * and AddTexColor can later blend into it.
 */
using UnityEngine;

public class BlockHull : MonoBehaviour
{
	public bool needTex;
	public BlockSetting settings;
	public Transform trans{get;private set;}
	/// <summary>
	/// Index 0 holds the top faces and index 1 the side walls; Awake names both slots, so the array
	/// needs at least two entries.
	/// </summary>
	public RenderTeam[] renderTeams = new RenderTeam[2];
	Chunk chunk;

	Texture2D topTex;
	/// <summary>
	/// Static scratch buffers shared by every hull, cleared at the start of GeneratePreview and
	/// deployed to the filters at its end.
	/// </summary>
	private static MeshData topData = new MeshData();
	private static MeshData sideMidData = new MeshData();
	void Awake()
	{
		trans = transform;
		// The Chunk is looked up on this object and its children, and given a back reference to
		// the hull.
		chunk = gameObject.GetComponentInChildren<Chunk>();
		chunk.hull = this;
		for(int i=0;i<renderTeams.Length;i++)
		{
			GameObject go = new GameObject();
			go.transform.parent = trans;
			go.transform.localPosition = Vector3.zero;
			// Each child goes on the layer named in the settings, so both preview meshes render on
			// that layer.
			go.layer = LayerMask.NameToLayer(settings.layerName);
			renderTeams[i] = new RenderTeam(go);
		}
		renderTeams[0].name = "TopMesh";
		renderTeams[1].name = "SideMidMesh";
	}

	/// <summary>
	/// Destroys the mesh on each of the two filters and clears the reference, leaving the hull
	/// empty until GeneratePreview runs again.
	/// </summary>
	public void Clear ()
	{
		for(int i=0;i<renderTeams.Length;i++)
		{
			MeshFilter mf = renderTeams[i].filter;
			if(mf.mesh)
				Destroy(mf.mesh);
			mf.mesh = null;
		}
	}
	public void GeneratePreview()
	{
		topData.Clear();
		sideMidData.Clear();
		// Initial copies the default materials only once, so repeated previews reuse the same
		// pack.
		settings.Initial();
		renderTeams[0].renderer.material = settings.defaultMaterialPack.topMaterial;
		renderTeams[1].renderer.material = settings.defaultMaterialPack.sideMidMaterial;
		ChunkData cdata = chunk.GetDatas ();
		if(needTex)
		{
			// One RGBA pixel per column; point filtering keeps each column a flat color instead of
			// blending into its neighbours.
			topTex = new Texture2D (Chunk.chunkLength, Chunk.chunkLength, TextureFormat.RGBA32, false,false);
			topTex.filterMode = FilterMode.Point;
			// Apply uploads the pixels that SetTexColor wrote while the top mesh was being built.
			AddTopMeshData (topTex, cdata, topData);topTex.Apply();
			// Both materials sample the same texture through _ColorTex, so walls and tops share
			// the column colors.
			renderTeams[0].renderer.material.SetTexture ("_ColorTex", topTex);
			renderTeams[1].renderer.material.SetTexture ("_ColorTex", topTex);
		}else
		{
			AddTopMeshData (null, cdata, topData);
		}
		
		// Walls along z are added first, then walls along x, both into the same side buffer.
		AddSideMeshData (cdata, sideMidData, true);
		AddSideMeshData (cdata, sideMidData, false);
		
		topData.Deploy(renderTeams[0].filter);
		sideMidData.Deploy(renderTeams[1].filter);
	}

	/// <summary>
	/// Blends color c into one column's pixel by rate (0 keeps the old color, 1 replaces it) and
	/// uploads at once; topTex exists only after a preview with needTex set.
	/// </summary>
	public void AddTexColor(int x,int z,Color c,float rate)
	{
		Color lastColor = topTex.GetPixel(x,z);
		topTex.SetPixel(x,z,Color.Lerp(lastColor,c,rate));
		topTex.Apply();
	}
	/// <summary>
	/// Picks a column color by lerping between two terrain colors with Perlin noise, using the pair
	/// at indices 0 and 1 below height 5 and the pair at 2 and 3 otherwise, then darkens it by a
	/// gray factor.
	/// </summary>
	void SetTexColor(Texture2D topTex,int x,int z,ChunkData cdata)
	{
		ChunkData.Data data = cdata.Get(x,z);
		int height = data.height;
		// Neighbour lookups are clamped to 0..15, so an edge column compares against itself
		// instead of reading outside the chunk; for x=15, x+1 reads column 15.
		System.Func<int,int,int> getHeight = (ix,iz)=>{
			int uix = Mathf.Clamp(ix,0,15);
			int uiz = Mathf.Clamp(iz,0,15);
			return cdata.Get(uix,uiz).height;
		};
		// Counts how many of the +x, +z and diagonal neighbours stand taller than this column.
		int outCount = 0;
		if(getHeight(x+1,z+1) > height)outCount++;
		if(getHeight(x+1,z) > height)outCount++;
		if(getHeight(x,z+1) > height)outCount++;

		float rate = 1;
		// A column holding a device uses grayRate2 whatever its neighbours; otherwise grayRate
		// applies only when some taller neighbour exists, and the color stays at full strength
		// with rate 1.
		if(data.device != Device.noneDevice)
		{
			rate = CommonPrefab.Instance.grayRate2;
		}else
		{
			if(outCount > 0)
				rate = CommonPrefab.Instance.grayRate;
		}
		
		// Coordinates are divided by 16 and multiplied by perlinScale, so perlinScale sets how
		// quickly the noise varies across the chunk.
		float p = Mathf.PerlinNoise(x/16f*CommonPrefab.Instance.perlinScale,z/16f*CommonPrefab.Instance.perlinScale);
		Color color;
		if(height < 5)
		{
			color = Color.Lerp(MapParams.Current.terrainColors[0],MapParams.Current.terrainColors[1],p);
		}else
		{
			color = Color.Lerp(MapParams.Current.terrainColors[2],MapParams.Current.terrainColors[3],p);
		}
		// The gray color has alpha 1, so the multiply scales only RGB.
		topTex.SetPixel(x,z,color * new Color(rate,rate,rate));
	}
	/// <summary>
	/// Marks every filled cell in a maxHeight by length by length grid (1 for a column's topmost
	/// cell, 2 for the cells below it, 0 for empty), then greedily merges top cells into
	/// rectangles, one layer at a time.
	/// </summary>
	void AddTopMeshData(Texture2D topTex,ChunkData cdata,MeshData topMesh)
	{
		int maxHeight = chunk.maxHeight;
		int[,,] colorData = new int[maxHeight,Chunk.chunkLength,Chunk.chunkLength];
		for(int x=0;x < Chunk.chunkLength;x ++)
			for(int z=0;z < Chunk.chunkLength;z ++)
			{
				ChunkData.Data data = cdata.Get(x,z);
				// Empty columns get no pixel and no cells.
				if(data.height == 0)
					continue;
				
				if(topTex != null)
				{
					SetTexColor(topTex,x,z,cdata);
				}
				for(int h = 0;h < data.height;h++)
				{
					if(data.height == h+1)
						colorData[h,x,z] = 1;
					else
						colorData[h,x,z] =  2;
				}
			}
		
		for(int h = 0;h < maxHeight;h++)
			for(int x=0;x<Chunk.chunkLength;x++)
				for(int z=0;z<Chunk.chunkLength;z++)
				{
					// Each rectangle starts at a top cell not yet covered; scanning x then z makes
					// that cell its lowest corner.
					if(colorData[h,x,z] == 1)
					{
						
						int i;
						// Grows width i along +x over any nonzero cell; cells marked 2 lie inside
						// taller columns, so covering them stays hidden but lets the rectangle
						// grow. A layer row of 1,1,2,0 gives i=3.
						for(i=1;(i+x < Chunk.chunkLength && colorData[h,x+i,z] > 0);i++);
						
						bool stop = false;
						int j;
						// Extends depth j along +z while every cell across the full width is
						// nonzero, stopping at the first row with a gap or at the chunk edge; if
						// row z+1 is full and row z+2 has a gap, j=2.
						for(j=1;j+z < Chunk.chunkLength ;j++)
						{
							for(int k=0;k < i;k++)
							{
								if(colorData[h,k+x,j+z] == 0)
								{
									stop = true;
									break;
								}
							}
							if(stop)break;
						}
						
						// Zeroes every covered cell so no later rectangle starts on it or extends
						// over it.
						for(int k=0;k < i;k++)
						{
							for(int l=0;l < j;l++)
							{
								colorData[h,k+x,l+z] = 0;
							}
						}
						
						// Shifting by half the chunk length centres the chunk on the hull origin;
						// each rectangle also gets a matching downward face at height -1.
						AddTopFace(topMesh,x-Chunk.chunkLength/2,z-Chunk.chunkLength/2,i,
						           j,h);
						AddBottomFace(topMesh,x-Chunk.chunkLength/2,z-Chunk.chunkLength/2,i,
						              j,-1);
					}
				}
	}
	/// <summary>
	/// Builds wall quads along one axis: heights are copied into a slice-by-length grid, a wall is
	/// kept wherever a column is taller than its neighbour in the previous or next slice, and runs
	/// of equal wall height along the length are merged into one quad.
	/// </summary>
	void AddSideMeshData(ChunkData cdata,MeshData sideMidData,bool boolZAxis)
	{	
		int startSlice;
		int endSlice;
		
		int startLength;
		int endLength;
		
		AxisDirection boardDirection;
		AxisDirection boardDirectionOpposite;
		// Both passes cover the same centred range, -length/2 to length/2-1; only the facing
		// directions differ.
		if(boolZAxis)
		{
			startSlice = Chunk.chunkLength/2-1;
			endSlice = -Chunk.chunkLength/2;
			startLength = Chunk.chunkLength/2-1;
			endLength = -Chunk.chunkLength/2;
			boardDirection = AxisDirection.back;
			boardDirectionOpposite = AxisDirection.front;
		}else
		{
			startSlice = Chunk.chunkLength/2-1;
			endSlice = -Chunk.chunkLength/2;
			startLength = Chunk.chunkLength/2-1;
			endLength = -Chunk.chunkLength/2;
			boardDirection = AxisDirection.left;
			boardDirectionOpposite = AxisDirection.right;
		}
		// For an even chunkLength both counts equal it; with 16, 7-(-8)+1 gives 16.
		int sliceL = startSlice-endSlice+1;
		int lengthL = startLength-endLength+1;
		int[,] heights = new int[sliceL,lengthL];
		
		
		int sizeX = Chunk.chunkLength;
		int sizeZ = Chunk.chunkLength;
		for(int x=0;x < sizeX;x ++)
			for(int z=0;z < sizeZ;z ++)
			{
				ChunkData.Data data = cdata.Get(x,z);
				if(data.height == 0)
					continue;
				
				int slice;
				int length;
				
				// In the z pass the slice is z, so neighbouring slices differ in z; the x pass
				// swaps the roles.
				if(boolZAxis)
				{
					slice = z;
					length = x;
				}else
				{
					length = z;
					slice = x;
				}
				heights[slice,length] = data.height;
			}
		for(int i=0;i<sliceL;i++)
		{
			int[] frontColors = new int[lengthL];
			int[] backColors = new int[lengthL];
			for(int j=0;j<lengthL;j++)
			{
				// A column gets a wall where it rises above the previous slice, and the wall spans
				// its whole height, not just the difference; the first slice always gets one.
				// Cells without a wall stay 0.
				if(i == 0 || heights[i,j] > heights[i-1,j])
				{
					frontColors[j] = heights[i,j];
				}
				if(i == sliceL-1 || heights[i,j] > heights[i+1,j])
				{
					backColors[j] = heights[i,j];
				}
			}
			int sideIndexFront = 0;
			int sideIndexBack = 0;
			for(int j=0;j < lengthL;j++)
			{
				// Run-length merge: when the wall height changes, the run from sideIndex to j-1 is
				// emitted and a new run starts at j. For heights 3,3,0,2 this emits cells 0..1 at
				// 3 and cell 2 at 0, which AddSideFace drops; cell 3 is emitted after the loop.
				if(j>0&&frontColors[j] != frontColors[j-1])
				{
					AddSideFace(sideMidData,i+endSlice,sideIndexFront+endLength,j-1+endLength,frontColors[j-1],boardDirection);
					sideIndexFront = j;
				}
				
				if(j>0&&backColors[j] != backColors[j-1])
				{
					AddSideFace(sideMidData,i+endSlice,sideIndexBack+endLength,j-1+endLength,backColors[j-1],boardDirectionOpposite);
					sideIndexBack = j;
				}
			}
			// Flushes the last open run on each side.
			AddSideFace(sideMidData,i+endSlice,sideIndexFront+endLength,lengthL-1+endLength,frontColors[lengthL-1],boardDirection);
			AddSideFace(sideMidData,i+endSlice,sideIndexBack+endLength,lengthL-1+endLength,backColors[lengthL-1],boardDirectionOpposite);
		}
	}
	/// <summary>
	/// Adds an upward quad covering sizeX by sizeZ cells at the given height; corners are shifted
	/// half a cell so cell centres sit on whole coordinates, and UVs count one unit per cell.
	/// </summary>
	void AddTopFace(MeshData topData,int startX,int startZ,int sizeX,int sizeZ,int height)
	{
		int vstart = topData.vertices.Count;
		topData.vertices.Add(new Vector3(startX,height,startZ) - new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX,height,startZ+sizeZ) - new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX+sizeX,height,startZ+sizeZ)- new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX+sizeX,height,startZ) - new Vector3(0.5f,0,0.5f));
		
		topData.uvs.Add(new Vector2(0,0));
		topData.uvs.Add(new Vector2(0,sizeZ));
		topData.uvs.Add(new Vector2(sizeX,sizeZ));
		topData.uvs.Add(new Vector2(sizeX,0));
		
		for(int i=0;i<4;i++)
			topData.normals.Add(new Vector3(0,1,0));
		
		topData.triangles.Add(vstart);
		topData.triangles.Add(vstart+1);
		topData.triangles.Add(vstart+2);
		
		topData.triangles.Add(vstart+2);
		topData.triangles.Add(vstart+3);
		topData.triangles.Add(vstart);
	}
	/// <summary>
	/// Same quad as AddTopFace with the triangle winding reversed so it faces downward; its normals
	/// are set to +y.
	/// </summary>
	void AddBottomFace(MeshData topData,int startX,int startZ,int sizeX,int sizeZ,int height)
	{
		int vstart = topData.vertices.Count;
		topData.vertices.Add(new Vector3(startX,height,startZ) - new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX,height,startZ+sizeZ) - new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX+sizeX,height,startZ+sizeZ)- new Vector3(0.5f,0,0.5f));
		topData.vertices.Add(new Vector3(startX+sizeX,height,startZ) - new Vector3(0.5f,0,0.5f));
		
		topData.uvs.Add(new Vector2(0,0));
		topData.uvs.Add(new Vector2(0,sizeZ));
		topData.uvs.Add(new Vector2(sizeX,sizeZ));
		topData.uvs.Add(new Vector2(sizeX,0));
		
		for(int i=0;i<4;i++)
			topData.normals.Add(new Vector3(0,1,0));
		
		topData.triangles.Add(vstart);
		topData.triangles.Add(vstart+2);
		topData.triangles.Add(vstart+1);
		
		topData.triangles.Add(vstart+2);
		topData.triangles.Add(vstart);
		topData.triangles.Add(vstart+3);
	}
	
	/// <summary>
	/// Emits one vertical quad from y=-1 to height-1 across cells lengthStart to lengthEnd, placed
	/// half a cell before depth for back and left and half a cell past it for front and right.
	/// Height 0 returns early, which drops runs that have no wall.
	/// </summary>
	void AddSideFace(MeshData sideMidData,int depth,int lengthStart,int lengthEnd,int height,AxisDirection direction)
	{
		if(height<1)return;
		float start = lengthStart - 0.5f;
		float end = lengthEnd + 0.5f;
		float td = depth + ((direction == AxisDirection.back || direction == AxisDirection.left)?-0.5f:0.5f);
		int vstart = sideMidData.vertices.Count;
		// Each direction lists its corners in its own order so the shared triangle indices below
		// wind the quad the matching way.
		switch(direction)
		{
		case AxisDirection.back:
		{
			if(height > 0)
			{
				sideMidData.vertices.Add(new Vector3(start,-1,td));
				sideMidData.vertices.Add(new Vector3(start,height-1,td));
				sideMidData.vertices.Add(new Vector3(end,height-1,td));
				sideMidData.vertices.Add(new Vector3(end,-1,td));
				
				for(int i=0;i<4;i++)
					sideMidData.normals.Add(new Vector3(0,0,1));
			}
		}
			break;
		case AxisDirection.front:
		{
			if(height > 0)
			{
				sideMidData.vertices.Add(new Vector3(end,-1,td));
				sideMidData.vertices.Add(new Vector3(end,height-1,td));
				sideMidData.vertices.Add(new Vector3(start,height-1,td));
				sideMidData.vertices.Add(new Vector3(start,-1,td));
				
				for(int i=0;i<4;i++)
					sideMidData.normals.Add(new Vector3(0,0,-1));
			}
		}
			break;
		case AxisDirection.left:
		{
			if(height > 0)
			{
				sideMidData.vertices.Add(new Vector3(td,-1,end));
				sideMidData.vertices.Add(new Vector3(td,height-1,end));
				sideMidData.vertices.Add(new Vector3(td,height-1,start));
				sideMidData.vertices.Add(new Vector3(td,-1,start));
				for(int i=0;i<4;i++)
					sideMidData.normals.Add(new Vector3(-1,0,0));
			}
		}
			break;
		case AxisDirection.right:
		{
			if(height > 0)
			{
				sideMidData.vertices.Add(new Vector3(td,-1,start));
				sideMidData.vertices.Add(new Vector3(td,height-1,start));
				sideMidData.vertices.Add(new Vector3(td,height-1,end));
				sideMidData.vertices.Add(new Vector3(td,-1,end));
				
				for(int i=0;i<4;i++)
					sideMidData.normals.Add(new Vector3(1,0,0));
			}
		}
			break;
		// Up and down are rejected before any UVs or triangles are added, so the buffers stay in
		// step.
		default:
				Debug.LogError("Add Side Face cannot add face for up or down side!");
			return;
		}
		if(height > 0)
		{
			sideMidData.uvs.Add(new Vector2(0,0));
			sideMidData.uvs.Add(new Vector2(0,height));
			// U spans the quad width in cells; lengthStart 2 and lengthEnd 4 give end-start=3.
			sideMidData.uvs.Add(new Vector2(end-start,height));
			sideMidData.uvs.Add(new Vector2(end-start,0));

			sideMidData.triangles.Add(vstart);
			sideMidData.triangles.Add(vstart+1);
			sideMidData.triangles.Add(vstart+2);
			
			sideMidData.triangles.Add(vstart+2);
			sideMidData.triangles.Add(vstart+3);
			sideMidData.triangles.Add(vstart);
		}
	}
}
