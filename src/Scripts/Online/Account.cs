/*
 * Keeps the local player's account as a scene singleton. It holds currency and capacity counters
 * stored in account.be under CommonPrefab.dataPath, a nickname that falls back to the Steam
 * persona name, and a player ID taken from the Steam account. Load relies on Awake having set the
 * file path. It reads the save or creates a default one, asks for a nickname through NamePanel
 * when none is available, and then connects Net. AddReward syncs totals to the server, while Save
 * only writes the file.
 */
using UnityEngine;
using System.IO;
using Steamworks;

public class Account : MonoBehaviour
{
    public static Account Instance { get; private set; }

    public System.Action<string> onChangeNickName;

    private int mPlayerID;

    public int kingID = 0;
    public int batteryNum = 0;
    public int goldNum = 0;
    public int diamondNum = 0;

    public int shipCapacity = 0;
    public int homeCapacity = 0;

    string filename;

    private string m_nickname = string.Empty;
    public string email = string.Empty;
    public bool boolLogin = false;

    /// <summary>
    /// Fetched from Steam on the first read and cached. A value of 0 counts as not yet fetched.
    /// </summary>
    public int playerID
    {
        get
        {
            if (mPlayerID == 0)
            {
                mPlayerID = (int)SteamUser.GetSteamID().GetAccountID().m_AccountID;
            }
            return mPlayerID;
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Reads fall back to the Steam persona name while no nickname is set. Setting a nickname
    /// notifies onChangeNickName.
    /// </summary>
    public string nickname
    {
        get
        {
            return string.IsNullOrEmpty(m_nickname) ? SteamFriends.GetPersonaName() : m_nickname;
        }
        set
        {
            m_nickname = value;
            onChangeNickName(value);
        }
    }

    public string pw
    {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
        filename = CommonPrefab.dataPath + "/account.be";
    }

    public void Load()
    {
        if (File.Exists(filename))
        {
            BE be = BE.Load(filename);
            be.ReadSon("batteryNum", ref batteryNum);
            be.ReadSon("goldNum", ref goldNum);
            be.ReadSon("diamondNum", ref diamondNum);
            be.ReadSon("shipCapacity", ref shipCapacity);
            be.ReadSon("homeCapacity", ref homeCapacity);
        }
        else
        {
            //创建默认存档
            CreateDefaultFile();
        }

        // Because of the persona fallback, this prompt appears only when both the stored nickname
        // and the Steam persona name are empty.
        if (string.IsNullOrEmpty(nickname))
        {
            NamePanel.Instance.Show(true).onEnter = (string name) =>
            {
                nickname = name;
                // The chosen name is sent to the server. Save then writes only the five counters,
                // not the name.
                Net.TrySend(BE.New("editNickname", nickname));
                Save();
            };
        }
        Net.Instance.Connect();
    }

    /// <summary>
    /// Handles the result of an encrypted app ticket request. On success, the ticket is copied out
    /// of a 1024-byte buffer into ticket, sized to the length Steam reports. Every other result is
    /// logged as an error.
    /// </summary>
    void OnRequestEncryptedAppTicket(EncryptedAppTicketResponse_t pEncryptedAppTicketResponse, bool bIOFailure)
    {
        Debug.Log("OnRequestEncryptedAppTicket");
        if (pEncryptedAppTicketResponse.m_eResult == EResult.k_EResultOK)
        {
            byte[] rgubTicket = new byte[1024];
            uint pcbTicket;
            SteamUser.GetEncryptedAppTicket(rgubTicket, rgubTicket.Length, out pcbTicket);
            ticket = new byte[pcbTicket];
            System.Array.Copy(rgubTicket, ticket, pcbTicket);
        }
        else if (pEncryptedAppTicketResponse.m_eResult == EResult.k_EResultLimitExceeded)
        {
            Debug.LogError("Calling RequestEncryptedAppTicket more than once per minute returns this error\n");
        }
        else if (pEncryptedAppTicketResponse.m_eResult == EResult.k_EResultDuplicateRequest)
        {
            Debug.LogError("Calling RequestEncryptedAppTicket while there is already a pending request results in this error\n");
        }
        else if (pEncryptedAppTicketResponse.m_eResult == EResult.k_EResultNoConnection)
        {
            Debug.LogError("Calling RequestEncryptedAppTicket while not connected to steam results in this error\n");
        }
        else
        {
            Debug.LogError("m_eResult " + pEncryptedAppTicketResponse.m_eResult);
        }
    }

    void CreateDefaultFile()
    {
        Debug.Log("CreateDefaultFile");

        // A new save starts with a ship capacity of 1200 and a home capacity of 20000 and is
        // written to disk at once.
        shipCapacity = 1200;
        homeCapacity = 20000;
        Save();
    }


    CallResult<EncryptedAppTicketResponse_t> m_SteamCallResultEncryptedAppTicket;

    public byte[] ticket { get; private set; }


    /// <summary>
    /// Writes the five counters under an account root. kingID, email and the nickname are not
    /// saved.
    /// </summary>
    public void Save()
    {
        var be = BE.New("account")
            .A("batteryNum", batteryNum)
            .A("goldNum", goldNum)
            .A("diamondNum", diamondNum)
            .A("shipCapacity", shipCapacity)
            .A("homeCapacity", homeCapacity);
        be.Save(filename);
    }

    public void AddReward(int battery, int gold)
    {
        goldNum += gold;
        batteryNum += battery;
        
        // The server receives the new totals, not the amounts added, and nothing is written to
        // disk here.
        Net.TrySend(BE.New("syncMoney").A<int>("battery", batteryNum).A<int>("gold", goldNum));
    }

    public bool CostGold(int gold)
    {
        // Spending fails without any change when gold is short. An exact balance is allowed: 100
        // gold covers a cost of 100 and leaves 0.
        if (goldNum < gold)
        {
            Debug.Log("金币不足，提示使用钻石购买");
            return false;
        }

        goldNum -= gold;
        return true;
    }
}
