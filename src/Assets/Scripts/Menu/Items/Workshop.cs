/*
 * Drives a Steam Workshop upload dialog for one saved file. Publish renders a preview from the
 * main camera, writes it to Steam remote storage, opens the dialog and asks for the user's
 * published items filtered by that cloud file name. The reply decides between publishing a new
 * item and updating the one it found. Clicking publish shares the file, and the share callback
 * then publishes or commits an update; on success the final callbacks open the item page in the
 * overlay and restore the button.
 */
using UnityEngine;
using Steamworks;
using System.IO;
using System;

public class Workshop : Panel, EscapeHandler
{
	public dfTextbox descTextBox;
	public dfTextbox changenoteTextBox;
	public dfLabel titleLabel;
	public dfLabel panelLabel;
	public dfControl publishButton;
	public dfControl waitIcon;
	public dfPanel panel;
	/// <summary>
	/// The CallResult objects live in fields so they stay alive until Steam delivers each result.
	/// </summary>
	private CallResult<RemoteStorageFileShareResult_t> m_SteamCallResultRemoteStorageFileShareResult_t;
	private CallResult<RemoteStoragePublishFileResult_t> m_SteamCallResultRemoteStoragePublishFileResult_t;
	private CallResult<RemoteStorageUpdatePublishedFileResult_t> m_SteamCallResultRemoteStorageUpdatePublishedFileResult_t;
	private CallResult<SteamUGCQueryCompleted_t> m_SteamCallResultSteamUGCQueryCompleted_t;
	/// <summary>
	/// Stays zeroed when the query finds nothing; a nonzero published file id later selects the
	/// update path.
	/// </summary>
	private SteamUGCDetails_t ugcDetails;
	private string sharingFile;
	private string sharingPreviewFile;
	private string[] tags;
	private bool boolPublishing;
	private static Workshop _instance;
	public static Workshop Instance
	{
		get{ return _instance;}
		private set{_instance = value;}
	}
	void Start()
	{
		// Instance is set only when Start runs, so it stays null before then.
		Instance = this;
		publishButton.Click += (control, eventArgs) => ClickPublish();
	}
	public bool OnEscape ()
	{
		Close ();
		return false;
	}

	public void OnEscapeTo ()
	{
	}

	public override void Open()
	{
		base.Open ();
		// Registers as the active popup with TouchManager while open; Close clears it.
		TouchManager.popUI = this;
	}
	public override void Close()
	{
		base.Close ();
		TouchManager.popUI = null;
	}
	/// <summary>
	/// Called with the file name and the new published file id after a new item is published;
	/// updates do not call it.
	/// </summary>
	public System.Action<string,ulong> onPublished;
	public void Publish(string filename,string[] tags)
	{
		sharingFile = filename;
		this.tags = tags;
		titleLabel.Text = CommonUtility.GetShortName(filename);
		// The preview is a fresh 512x512 render of the main camera; the texture is destroyed once
		// encoded to JPG.
		var tex = RTImage(Camera.main);
		var texb = tex.EncodeToJPG();
		Destroy(tex);
		// The preview always goes under the same cloud name, so each publish overwrites the last
		// one.
		sharingPreviewFile = "temp.jpg";
		SteamRemoteStorage.FileWrite (sharingPreviewFile,texb,texb.Length);
		Open ();
		// The inner panel stays hidden until the query reply has set the labels.
		panel.IsVisible = false;
		GetComponent<dfPanel> ().BringToFront ();
		// Asks for page 1 of the current user's published items in creation order, limited to this
		// app.
		var handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(),EUserUGCList.k_EUserUGCList_Published,
			EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items,
			EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderAsc,
			CommonPrefab.appID, CommonPrefab.appID, 1);

		// Filtering by cloud file name finds the item published earlier from the same file, if
		// there is one.
		SteamUGC.SetCloudFileNameFilter(handle, filename);
		SteamAPICall_t hSteamAPICall = SteamUGC.SendQueryUGCRequest(handle);
		m_SteamCallResultSteamUGCQueryCompleted_t = new CallResult<SteamUGCQueryCompleted_t>(OnSteamUGCQueryCompleted_t);
		m_SteamCallResultSteamUGCQueryCompleted_t.Set(hSteamAPICall);
	}
	void OnSteamUGCQueryCompleted_t(SteamUGCQueryCompleted_t response,bool bIOFailure)
	{
		Debug.Log("OnSteamUGCQueryCompleted_t "+response.m_eResult+" n="+response.m_unNumResultsReturned);
		// Reset first so a query with no results leaves id 0; with several results the last one
		// read is kept.
		ugcDetails = new SteamUGCDetails_t();
		for( uint UGCIndex = 0; UGCIndex < response.m_unNumResultsReturned; ++UGCIndex )
		{
			SteamUGC.GetQueryUGCResult(response.m_handle, UGCIndex, out ugcDetails);
			Debug.Log("detail:"+ugcDetails.m_pchFileName);
		}
		SteamUGC.ReleaseQueryUGCRequest(response.m_handle);
		// Update mode shows the change-note box and prefills the description; new-item mode hides
		// the change note.
		if((ulong)ugcDetails.m_nPublishedFileId != 0)
		{
			panelLabel.Text = Translator.Instance.Translate("updatefile");
			changenoteTextBox.Parent.IsVisible = true;
			descTextBox.Text = ugcDetails.m_rgchDescription;
		}else
		{
			panelLabel.Text = Translator.Instance.Translate("publishnewfile");
			changenoteTextBox.Parent.IsVisible = false;
		}
		panel.IsVisible = true;
	}
	/// <summary>
	/// Renders cam once into a temporary 512x512 target and copies it into a new Texture2D that the
	/// caller must destroy. Afterwards both the active render texture and the camera's target are
	/// set to the render texture that was active before.
	/// </summary>
	Texture2D RTImage(Camera cam) {
		// The Render Texture in RenderTexture.active is the one
		// that will be read by ReadPixels.
		var currentRT = RenderTexture.active;
		var tt = RenderTexture.GetTemporary (512,512,0);
		RenderTexture.active = tt;

		// Render the camera's view.
		cam.targetTexture = RenderTexture.active;
		cam.Render();

		// Make a new texture and read the active Render Texture into it.
		Texture2D image = new Texture2D (cam.targetTexture.width, cam.targetTexture.height);
		image.ReadPixels (new Rect (0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);

		cam.targetTexture = RenderTexture.active = currentRT;
		RenderTexture.ReleaseTemporary (tt);
		return image;
	}
	void ClickPublish()
	{
		// The button stays hidden and the wait icon shown until a callback restores them.
		publishButton.IsVisible = false;
		waitIcon.IsVisible = true;

		// The file is shared first; publishing or updating happens only in the share callback.
		SteamAPICall_t hSteamAPICall = SteamRemoteStorage.FileShare( sharingFile );
		m_SteamCallResultRemoteStorageFileShareResult_t = new CallResult<RemoteStorageFileShareResult_t>(OnRemoteStorageFileShareResult_t);
		m_SteamCallResultRemoteStorageFileShareResult_t.Set( hSteamAPICall );
	}

	void OnRemoteStorageFileShareResult_t(RemoteStorageFileShareResult_t response,bool bIOFailure)
	{
		if(response.m_eResult == EResult.k_EResultOK)
		{
			// Id 0 means no existing item was found, so a new public community item is created
			// from the shown title, typed description and tags.
			if((ulong)ugcDetails.m_nPublishedFileId == 0)
			{
				var hSteamAPICall = SteamRemoteStorage.PublishWorkshopFile(sharingFile,sharingPreviewFile,CommonPrefab.appID,titleLabel.Text,descTextBox.Text,ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic,tags,EWorkshopFileType.k_EWorkshopFileTypeCommunity);
				m_SteamCallResultRemoteStoragePublishFileResult_t = new CallResult<RemoteStoragePublishFileResult_t>(OnRemoteStoragePublishFileResult_t);
				m_SteamCallResultRemoteStoragePublishFileResult_t.Set( hSteamAPICall );
			}else
			{
				// File, preview, description and change note are replaced together in one
				// committed update request.
				var handle = SteamRemoteStorage.CreatePublishedFileUpdateRequest(ugcDetails.m_nPublishedFileId);
				SteamRemoteStorage.UpdatePublishedFileFile(handle, sharingFile);
				SteamRemoteStorage.UpdatePublishedFilePreviewFile(handle, sharingPreviewFile);
				SteamRemoteStorage.UpdatePublishedFileDescription(handle, descTextBox.Text);
				SteamRemoteStorage.UpdatePublishedFileSetChangeDescription (handle, changenoteTextBox.Text);
				SteamAPICall_t hSteamAPICall = SteamRemoteStorage.CommitPublishedFileUpdate(handle);
				m_SteamCallResultRemoteStorageUpdatePublishedFileResult_t = new CallResult<RemoteStorageUpdatePublishedFileResult_t>(OnRemoteStorageUpdatePublishedFileResult_t);
				m_SteamCallResultRemoteStorageUpdatePublishedFileResult_t.Set( hSteamAPICall );
			}
		}else
		{
			Debug.LogError("OnRemoteStorageFileShareResult_t:"+response.m_eResult);
			// A failed share restores the controls so the user can try again.
			publishButton.IsVisible = true;
			waitIcon.IsVisible = false;
		}
	}

	void OnRemoteStorageUpdatePublishedFileResult_t(RemoteStorageUpdatePublishedFileResult_t response,bool bIOFailure)
	{
		if(response.m_eResult == EResult.k_EResultOK)
		{
			Debug.Log("OnRemoteStorageUpdatePublishedFileResult_t:"+response.m_eResult);
			Close ();
			if( response.m_bUserNeedsToAcceptWorkshopLegalAgreement )
				SteamFriends.ActivateGameOverlayToWebPage( "http://steamcommunity.com/sharedfiles/workshoplegalagreement");
			else
				SteamFriends.ActivateGameOverlayToWebPage( "http://steamcommunity.com/sharedfiles/filedetails/?id=" + response.m_nPublishedFileId.ToString());
		}else
		{
			Debug.LogError("OnRemoteStorageUpdatePublishedFileResult_t:"+response.m_eResult);
		}
		// The controls come back whether or not the update succeeded.
		publishButton.IsVisible = true;
		waitIcon.IsVisible = false;
	}

	void OnRemoteStoragePublishFileResult_t(RemoteStoragePublishFileResult_t response,bool bIOFailure)
	{
		if(response.m_eResult == EResult.k_EResultOK)
		{
			Debug.Log("RemoteStoragePublishFile ok:"+response.m_nPublishedFileId.m_PublishedFileId+" needagree:"+response.m_bUserNeedsToAcceptWorkshopLegalAgreement);
			// sharingFile is cleared only after the listener is told, so the listener still gets
			// the file name.
			onPublished(sharingFile,response.m_nPublishedFileId.m_PublishedFileId);
			sharingFile = string.Empty;
			if( response.m_bUserNeedsToAcceptWorkshopLegalAgreement )
				SteamFriends.ActivateGameOverlayToWebPage( "http://steamcommunity.com/sharedfiles/workshoplegalagreement");
			else
				SteamFriends.ActivateGameOverlayToWebPage( "http://steamcommunity.com/sharedfiles/filedetails/?id=" + response.m_nPublishedFileId.ToString());
			Close ();
		}else
		{
			Debug.LogError("OnRemoteStoragePublishFileResult_t:"+response.m_eResult);
		}
		publishButton.IsVisible = true;
		waitIcon.IsVisible = false;
	}
}
