using UnityEngine;

public class BattlePrefab : MonoBehaviour {
	public static BattlePrefab Instance;

	public int addColor_shader { get; private set;}

	public Transform explodePrefab;
	public Transform smallExplodePrefab;
	public Transform superPrefab;
	public Transform healPrefab;

	public GameObject skillUIPrefab;
	public GameObject playerNamePrefab;
	public GameObject enemyAvatarPrefab;
	public GameObject fileActionPanelPrefab;
	public GameObject itemListPanelPrefab;
	public GameObject smallHit;
	public RemoteFileView remoteFileViewPrefab;

	[Datasource]
	public float cubeHitDamage;
	[Datasource]
	public float shakeRate;
	[Datasource]
	public float shakeSpring;
	[Datasource]
	public float shakeDamping;
	[Datasource]
	public float damageTimeLen;
	[Datasource]
	public float shakeTimeLen;
	[Datasource]
	public float aiMoveSpeed = 1;
	[Datasource]
	public float aiRotSpeed = 1;
	[Datasource]
	public float aiHealth = 1;
	[Datasource]
	public float defaultShipHeight = 4;
	[Datasource]
	public int homeCubeWeight = 1;
	[Datasource]
	public int shipCubeWeight = 10;
	[Datasource]
	public float combineAttackRate = 1.5f;
	[Datasource]
	public float combineDefenceRate = 1;

	void Awake(){
		Instance = this;
		addColor_shader = Shader.PropertyToID("_AddColor");
		PoolManager.ClearAll();
	}
}
