using UnityEngine;
using System;
using System.Collections.Generic;

// 关卡：地图、红蓝双方的出生点（玩家、NPC）及关卡参数
// 文件为压缩的BE："map"下 width、height、各区块chunk（MapData），
// params（各参数），每个NPC出生点一个npc（值为敌舰数据）
public class LevelData : MonoBehaviour {
	// 关卡参数（整数）
	public class Param {
		public string name;
		public int defaultValue;
		public Func<int> getValue;
		public Action<int> setValue;

		public Param(string name, int defaultValue, Func<int> getValue, Action<int> setValue) {
			this.name = name;
			this.defaultValue = defaultValue;
			this.getValue = getValue;
			this.setValue = setValue;
		}
	}

	public static LevelData Instance { get; private set; }

	// NPC出生点工具栏中的设置面板
	public GameObject NPCInforPanelPrefab;

	// 每队的玩家出生点
	public List<PlayerBirth>[] teamPlayerList = { new List<PlayerBirth>(), new List<PlayerBirth>(), new List<PlayerBirth>() };
	// 每队的NPC出生点
	public List<EnemyBirth>[] teamNPCList = { new List<EnemyBirth>(), new List<EnemyBirth>(), new List<EnemyBirth>() };

	public List<Param> paramList = new List<Param>();

	bool boolLoading;

	void Awake() {
		Instance = this;
		paramList.Add(new Param("heightLimit", 8,
			() => MapData.Instance.heightLimit,
			v => {
				MapData.Instance.heightLimit = Mathf.Clamp(v, 1, 255);
				if (!boolLoading)
					MapData.Instance.OnChangeDataInEditor();
			}));
	}

	// 加载关卡（压缩的字节，null为空地图）；edit为否时是游戏：不再保存，出生点隐藏
	public void LoadBytes(byte[] bytes, bool edit) {
		for (int t = 0; t < teamPlayerList.Length; t++) {
			teamPlayerList[t].Clear();
			teamNPCList[t].Clear();
		}
		if (!edit)
			MapData.Instance.onSave = null;

		BE be = bytes == null ? BE.New("map") : new BE(CommonUtility.UnCompress(bytes));

		int width = 0, height = 0;
		be.ReadSon("width", ref width);
		be.ReadSon("height", ref height);
		List<byte[]> datas = new List<byte[]>();
		for (int i = 0; i < be.GetSonNum(); i++) {
			be.GetSon(i);
			if (be.NodeName == "chunk") {
				byte[] data;
				be.Read(out data);
				datas.Add(data);
			}
			be.ToParent();
		}
		MapData.Instance.SetRange(width, height, datas);

		boolLoading = true;
		bool hasParams = be.FindNode("params") != null;
		foreach (Param p in paramList) {
			int v = p.defaultValue;
			if (hasParams)
				be.ReadSon(p.name, ref v);
			p.setValue(v);
		}
		if (hasParams)
			be.ToParent();
		boolLoading = false;

		foreach (Device d in MapData.Instance.GetAllDevices()) {
			PlayerBirth pb = d as PlayerBirth;
			if (pb)
				teamPlayerList[(int)pb.team].Add(pb);
			EnemyBirth eb = d as EnemyBirth;
			if (eb)
				teamNPCList[(int)eb.team].Add(eb);
			if ((pb || eb) && !edit)
				d.gameObject.SetActive(false);
		}

		for (int i = 0; i < be.GetSonNum(); i++) {
			be.GetSon(i);
			if (be.NodeName == "npc")
				ReadNPC(be);
			be.ToParent();
		}

		if (MapData.Instance.saveTask != null)
			MapData.Instance.saveTask.boolDirty = false;
	}

	void ReadNPC(BE be) {
		int tx = 0, tz = 0, ix = 0, iz = 0;
		be.ReadSon("terrainX", ref tx);
		be.ReadSon("terrainZ", ref tz);
		be.ReadSon("x", ref ix);
		be.ReadSon("z", ref iz);
		Terrain t = MapData.Instance.GetTerrainById(tx, tz);
		if (!t)
			return;
		Cube c = t.chunk.GetAtIndex(ix, iz);
		EnemyBirth birth = c == null ? null : c.topDevice as EnemyBirth;
		if (!birth) {
			Debug.LogWarning("no npc birth at " + tx + "," + tz + ":" + ix + "," + iz);
			return;
		}
		be.Read(out birth.data);
		be.ReadSon("file", ref birth.filename);
		be.ReadSon("total", ref birth.total);
		be.ReadSon("max", ref birth.maxNum);
		be.ReadSon("wave", ref birth.wave);
		be.ReadSon("ai", ref birth.aiType);
	}

	// 把关卡参数和NPC出生点的设置（连同所选敌舰的数据）加入地图数据
	public void SaveInformation(BE be) {
		be.A("params");
		foreach (Param p in paramList)
			be.A(p.name, p.getValue());
		be.ToParent();

		foreach (Device d in MapData.Instance.GetAllDevices()) {
			EnemyBirth e = d as EnemyBirth;
			if (!e)
				continue;
			if (!string.IsNullOrEmpty(e.filename) && CommonUtility.RemoteFileExist(e.filename))
				e.data = CommonUtility.UnCompress(CommonUtility.ReadCloudFile(e.filename));
			Terrain t = e.vehicle as Terrain;
			be.A(BE.New("npc", e.data)
				.A("terrainX", t.idX).A("terrainZ", t.idZ)
				.A("x", e.posX + Chunk.size / 2).A("z", e.posZ + Chunk.size / 2)
				.A("file", e.filename ?? string.Empty)
				.A("total", e.total).A("max", e.maxNum).A("wave", e.wave)
				.A("ai", (int)e.aiType));
		}
	}
}
