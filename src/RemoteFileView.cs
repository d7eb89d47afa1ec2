/*
 * Lists Steam Workshop items that carry all the given tags in an ItemListPanel, keeps a local file
 * for each item, and passes its bytes to the click and double-click callbacks. Show opens the list
 * and queries page 1. The query callback reuses a cached file whose write time equals the item's
 * update time, or else starts a download. The download callback stores the bytes and clears the
 * item's mark. Pending Steam call results are kept in lists so that OnDestroy can cancel them.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;
using System.IO;
using System;

public class RemoteFileView : MonoBehaviour, EscapeHandler
{
	/// <summary>
	/// Cache entry keyed by workshop file handle: the bytes, which stay null until a file is read,
	/// and the item's update time, used to check the cached copy.
	/// </summary>
	public class Task
	{
		public byte[] bytes;
		public System.DateTime updateTime;
	}

	public  System.Action<object, byte[]> onClick;
	public System.Action<object, byte[]> onDbClick;
	public System.Action onClose;
	public System.Action onEspaceTo;
	List<CallResult<SteamUGCQueryCompleted_t>> m_SteamCallResultSteamUGCQueryCompleted_ts = new List<CallResult<SteamUGCQueryCompleted_t>>();
	List<CallResult<RemoteStorageDownloadUGCResult_t>> m_SteamCallResultRemoteStorageDownloadUGCResult_ts = new List<CallResult<RemoteStorageDownloadUGCResult_t>>();
	Dictionary<ulong, Task> tasks = new Dictionary<ulong, Task>();
	string title;
	List<string> tags;
	ItemListPanel itemListPanel;

	public static RemoteFileView CreateInstance(dfControl parent = null)
	{
        return Instantiate(BattlePrefab.Instance.remoteFileViewPrefab) as RemoteFileView;
	} 

	public void Show(string title, List<string> tags)
	{
		this.title = title;
		this.tags = tags;
		if(itemListPanel)
			Debug.LogError("itemListPanel2");
		itemListPanel = ItemListPanel.CreateInstance();
		itemListPanel.SetTitle(title);
		itemListPanel.onClickItem = OnClickItem;
		itemListPanel.onDBClickItem = OnDBClickItem;
		itemListPanel.Open();
		OnChangPage(1);
		// Callbacks set before Show are cleared, so callers assign onClose and onEspaceTo after
		// calling it.
		onClose = null;
		onEspaceTo = null;
	}

	void OnDestroy()
	{
		// Cancels pending Steam calls so their handlers do not run on a destroyed view; onClose
		// runs last.
		itemListPanel.Close();
		foreach(var c in m_SteamCallResultSteamUGCQueryCompleted_ts)
		{
			c.Cancel();
		}
		m_SteamCallResultSteamUGCQueryCompleted_ts.Clear();
		foreach(var c in m_SteamCallResultRemoteStorageDownloadUGCResult_ts)
			c.Cancel();
		m_SteamCallResultRemoteStorageDownloadUGCResult_ts.Clear();
		if(onClose != null)
			onClose();
	}

    void OnChangPage(int page)
    {
		itemListPanel.Clear();
        // Ranks all items for this app by trend, one page per request; each tag is required, so an
        // item must carry every one of them.
        UGCQueryHandle_t handle = SteamUGC.CreateQueryAllUGCRequest(EUGCQuery.k_EUGCQuery_RankedByTrend, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, CommonPrefab.appID, CommonPrefab.appID, (uint)page);
		foreach(var tag in tags)
        	SteamUGC.AddRequiredTag(handle, tag);
        SteamAPICall_t call = SteamUGC.SendQueryUGCRequest(handle);
        m_SteamCallResultSteamUGCQueryCompleted_ts.Add(new CallResult<SteamUGCQueryCompleted_t>(OnSteamUGCQueryCompleted_t, call));
    }

	void LoadFakeRemoteFile()
	{
		string path = CommonPrefab.dataPath + "/";
		foreach(var tag in tags)
			path += tag;
        var info = new DirectoryInfo(path);
        var fileInfo = info.GetFiles();
		foreach(var fi in fileInfo)
		{
			itemListPanel.Add(fi.Name, fi, null);
		}
	}

	public bool OnEscape()
	{
		Destroy(gameObject);
		return true;
	}


	/// <summary>
	/// Runs when focus returns here; without an onEspaceTo callback, the view reopens with the same
	/// title and tags.
	/// </summary>
	public void OnEscapeTo()
	{
		TouchManager.focusUI = this;
		if(onEspaceTo != null)
			onEspaceTo.Invoke();
		else
			Show(title, tags);
	}

	void OnSteamUGCQueryCompleted_t(SteamUGCQueryCompleted_t response, bool bIOFailure)
	{
		SteamUGCDetails_t details = new SteamUGCDetails_t();
		// Assumes 50 results per page: 120 matches gives ceil(2.4) = 3 pages.
		itemListPanel.PageNum = Mathf.CeilToInt(response.m_unTotalMatchingResults / 50f);
		for(uint i = 0 ; i < response.m_unNumResultsReturned ; ++i)
		{
			SteamUGC.GetQueryUGCResult(response.m_handle, i, out details);
			if(string.IsNullOrEmpty(details.m_rgchTitle))
				continue;
			var item = itemListPanel.Add(details.m_rgchTitle, details, "sign_refresh_alone");
			var wfile = Translator.Instance.Translate("workshopfile");
			var voteup = Translator.Instance.Translate("voteup");
			var desc = Translator.Instance.Translate("description");
			item.Tooltip = wfile + "\n[color green]" + voteup + "[/color] " + details.m_unVotesUp.ToString() + "\n[color green]" + desc + "[/color] " + details.m_rgchDescription;
			var tmp = CommonUtility.GetTmpFileName(details.m_hFile);
			Task task = new Task();
			task.updateTime = CommonUtility.UnixTime2DataTime(details.m_rtimeUpdated);
			// The task is stored before the cache check so that the download callback and the
			// click handlers can find it by file handle.
			tasks[details.m_hFile] = task;
			if(File.Exists(tmp))
			{
				task.bytes = File.ReadAllBytes(tmp);
				var finfo = new FileInfo(tmp);
				// A cached file whose write time matches the update time is current, so no
				// download starts. Otherwise the old bytes stay usable, the item is marked, and a
				// fresh download follows.
				if(finfo.LastWriteTimeUtc == task.updateTime)
				{
					itemListPanel.ChangeState(obj => 
					                          ((SteamUGCDetails_t)obj).m_hFile == details.m_hFile,
					                          string.Empty);
					continue;
				}
				else
				{
					itemListPanel.ChangeState(obj => 
					                          ((SteamUGCDetails_t)obj).m_hFile == details.m_hFile,
					                          "sign_info");
				}
			}
			print("UGCDownload " + details.m_rgchTitle + ":" + details.m_hFile);
			SteamAPICall_t call = SteamRemoteStorage.UGCDownloadToLocation(details.m_hFile, tmp, 1);
			m_SteamCallResultRemoteStorageDownloadUGCResult_ts.Add(new CallResult<RemoteStorageDownloadUGCResult_t>(OnRemoteStorageDownloadUGCResult_t, call));
		}
		SteamUGC.ReleaseQueryUGCRequest(response.m_handle);
	}
	
	void OnRemoteStorageDownloadUGCResult_t(RemoteStorageDownloadUGCResult_t response, bool bIOFailure)
	{
		if(!enabled)
			return;
		var task = tasks[response.m_hFile];
		if(response.m_eResult == EResult.k_EResultOK)
		{
			var tmp = CommonUtility.GetTmpFileName(response.m_hFile);
			var finfo = new FileInfo(tmp);
			// Stamping the write time with the update time lets the next query treat this file as
			// current.
			finfo.LastWriteTimeUtc = task.updateTime;
			task.bytes = File.ReadAllBytes(tmp);
			itemListPanel.ChangeState(obj => ((SteamUGCDetails_t)obj).m_hFile == response.m_hFile, string.Empty);
		}
		else
		{
			Debug.LogError("OnRemoteStorageDownloadUGCResult_t " + response.m_eResult + ":" + response.m_pchFileName);
			// A failed download removes the item only when no cached bytes exist; otherwise the
			// older copy stays clickable.
			if(task.bytes == null)
				itemListPanel.Remove(obj => ((SteamUGCDetails_t)obj).m_hFile == response.m_hFile);
		}
	}

	void OnClickItem(object obj)
	{
		SteamUGCDetails_t details = (SteamUGCDetails_t)obj;
		// Clicking an item that has no bytes yet does nothing.
		if(tasks.ContainsKey(details.m_hFile) && tasks[details.m_hFile].bytes != null)
		{
			onClick(obj, tasks[details.m_hFile].bytes);
		}
	}

	void OnDBClickItem(object obj)
	{
		SteamUGCDetails_t details = (SteamUGCDetails_t)obj;
		if(tasks.ContainsKey(details.m_hFile) && tasks[details.m_hFile].bytes != null)
		{
			onDbClick(obj, tasks[details.m_hFile].bytes);
		}
	}
}
