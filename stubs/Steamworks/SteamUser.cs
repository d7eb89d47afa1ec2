// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamUtils and SteamApps (Steam can't be had here):
// the local user, persona names kept in the shared folder, a blank avatar, overlay calls that only log.
using System;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return Local.Me; }

        // The "ticket" is the user's id, little-endian: there is no key to encrypt it with.
        public static bool GetEncryptedAppTicket(byte[] ticket, int maxTicket, out uint ticketSize)
        {
            byte[] id = BitConverter.GetBytes(Local.Me.m_SteamID);
            ticketSize = 0;
            if (maxTicket < id.Length) return false;
            id.CopyTo(ticket, 0);
            ticketSize = (uint)id.Length;
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() { return Local.Name; }

        public static string GetFriendPersonaName(CSteamID id)
        {
            try { return File.ReadAllText(Path.Combine(Local.UserDir(id), "name")); }
            catch (IOException) { return "[unknown]"; }
        }

        // Every user has the same blank avatar; its handle is the side of the square image.
        public static int GetSmallFriendAvatar(CSteamID id) { return 32; }

        public static void ActivateGameOverlay(string dialog) { Debug.Log("[Steam overlay] would open " + dialog); }
        public static void ActivateGameOverlayToWebPage(string url) { Debug.Log("[Steam overlay] would open " + url); }
    }

    public static class SteamUtils
    {
        public static bool GetImageRGBA(int image, byte[] dest, int destSize)
        {
            int size = image * image * 4;
            if (image <= 0 || destSize < size) return false;
            for (int i = 0; i < size; i += 4)
            {
                dest[i] = dest[i + 1] = dest[i + 2] = 200;
                dest[i + 3] = 255;
            }
            return true;
        }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            string lang = Environment.GetEnvironmentVariable("STEAM_STANDIN_LANGUAGE");
            return string.IsNullOrEmpty(lang) ? "english" : lang;
        }
    }
}
