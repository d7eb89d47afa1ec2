/*
 * Caches IslandPlayer records by player ID and batches lookups of unknown players. Request
 * collects IDs that are neither cached nor pending. RequestAll sends them in one getPlayersInfor
 * message and clears the pending set.
 */
using System.Collections.Generic;
using UnityEngine;

public class IslandPlayerManager : MonoBehaviour
{
    public static IslandPlayerManager Instance { get; private set; }

    Dictionary<int, IslandPlayer> players = new Dictionary<int, IslandPlayer>();
    Dictionary<int, int> requests = new Dictionary<int, int>();

    void Start()
    {
        Instance = this;
    }

    public Dictionary<int, IslandPlayer> GetPlayers()
    {
        return players;
    }

    /// <summary>
    /// An existing record is reused with its ship list cleared so the caller can refill it.
    /// Otherwise a new record is created and stored.
    /// </summary>
    public IslandPlayer Add(int playerID)
    {
        IslandPlayer islandPlayer = null;
        if (players.ContainsKey(playerID))
        {
            islandPlayer = players[playerID];
            islandPlayer.shipInfors.Clear();
        }
        else
        {
            islandPlayer = new IslandPlayer();
            islandPlayer.playerID = playerID;
            players[playerID] = islandPlayer;
        }

        return islandPlayer;
    }

    public IslandPlayer Get(int playerID)
    {
        if (players.ContainsKey(playerID))
        {
            return players[playerID];
        }
        return null;
    }

    public void Request(int playerID)
    {
        if (players.ContainsKey(playerID) || requests.ContainsKey(playerID))
            return;

        requests[playerID] = playerID;
    }

    public void RequestAll()
    {
        var be = BE.New("getPlayersInfor");
        foreach (var kv in requests)
        {
            // Each ID is appended as its own p entry. An empty set still sends a message with no
            // IDs.
            be.A<int>("p", kv.Value);
        }
        Net.TrySend(be);
        requests.Clear();
    }
}
