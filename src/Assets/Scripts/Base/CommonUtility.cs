using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Steamworks;

public static class CommonUtility {

	public static byte[] Compress(byte[] bytes) {
		using(MemoryStream ms = new MemoryStream()) {
			using(GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
				gz.Write(bytes, 0, bytes.Length);
			return ms.ToArray();
		}
	}

	public static byte[] UnCompress(byte[] bytes) {
		using(GZipStream gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
		using(MemoryStream ms = new MemoryStream()) {
			gz.CopyTo(ms);
			return ms.ToArray();
		}
	}

	// cloud files, on Steam remote storage; null when there is no such file
	public static byte[] ReadCloudFile(string filename) {
		if(!SteamRemoteStorage.FileExists(filename))
			return null;
		byte[] bytes = new byte[SteamRemoteStorage.GetFileSize(filename)];
		SteamRemoteStorage.FileRead(filename, bytes, bytes.Length);
		return bytes;
	}

	public static bool RemoteFileWrite(string filename, byte[] bytes) {
		return SteamRemoteStorage.FileWrite(filename, bytes, bytes.Length);
	}

	public static bool RemoteFileExist(string filename) {
		return SteamRemoteStorage.FileExists(filename);
	}

	public static bool RemoteFileDelete(string filename) {
		return SteamRemoteStorage.FileDelete(filename);
	}

	// full names ("folder/name.bytes") of the cloud files in the folder
	public static List<string> RemoteFileList(string folder) {
		List<string> list = new List<string>();
		string prefix = folder + "/";
		int count = SteamRemoteStorage.GetFileCount();
		for(int i = 0; i < count; i++) {
			int size;
			string name = SteamRemoteStorage.GetFileNameAndSize(i, out size);
			if(name.StartsWith(prefix) && name.IndexOf('/', prefix.Length) < 0)
				list.Add(name);
		}
		return list;
	}

	// "folder/name.bytes" -> "name"
	public static string GetShortName(string filename) {
		return Path.GetFileNameWithoutExtension(filename);
	}

	// where a downloaded workshop file is kept
	public static string GetTmpFileName(UGCHandle_t handle) {
		string dir = CommonPrefab.dataPath + "/ugc";
		Directory.CreateDirectory(dir);
		return dir + "/" + handle.m_UGCHandle + ".bytes";
	}

	public static DateTime UnixTime2DataTime(uint time) {
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time);
	}

	public static int FloorToInt(float f) {
		return (int)Math.Floor(f);
	}

	// sets a control's place once its new parent has laid it out
	public static IEnumerator LaterSetPos(dfControl control, Vector2 pos) {
		yield return null;
		control.RelativePosition = new Vector3(pos.x, pos.y);
	}
}
