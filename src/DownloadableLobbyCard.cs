/*
 * A lobby card that shows download progress for its machine and launches it through a virtual
 * LaunchMachine, which does nothing here. It can poll the AssetBundleManager for progress, or
 * follow a remote loader while one is set.
 */
using UnityEngine;
using System.Collections;

public class DownloadableLobbyCard : MonoBehaviour {
	public string MachineName;
	public int MachineLevel;
	public tk2dUIProgressBar DownloadProgressBar;
	
	protected AssetBundleLoader loader;
	
	public void ClearDownloadBar(){
		DownloadProgressBar.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Updates the bar every 0.1 seconds. LaunchMachine still runs after a promoted download
	/// failure breaks the loop.
	/// </summary>
	public IEnumerator AwaitDownload(){
		DownloadProgressBar.gameObject.SetActive(true);
		while(!AssetBundleManager.Instance.IsMachineLoaded(MachineName)){
			DownloadProgressBar.Value = AssetBundleManager.Instance.GetProgress(MachineName);
			yield return new WaitForSeconds(.1f);
			if(AssetBundleManager.Instance.PromotedDownloadFailure){
				break;
			}
		}
		LaunchMachine();
	}
	
	public virtual void LaunchMachine(){
		
	}
	
	public void ShowDownloadProgress(AssetBundleLoader loader){
		DownloadProgressBar.gameObject.SetActive(true);
		this.loader = loader;
	}
	
	public void EndDownloadProgress(){
		DownloadProgressBar.gameObject.SetActive(false);
		this.loader = null;
	}
	
	public bool IsRemoteDownloading(){
		return loader != null;
	}
	
	/// <summary>
	/// Copies the loader's progress to the bar each frame, only while a loader and its request
	/// exist.
	/// </summary>
	void Update(){
		if(loader==null || loader.m_WWW==null) return;
		if(DownloadProgressBar==null) return;
		float progress = loader.m_WWW.progress;
		DownloadProgressBar.Value = progress;
	}
	
}
