/*
 * Loads dialog prefabs, puts them under the UI's dialog layer and shows them one at a time through
 * a queue. A skip option opens a dialog at once, on top of any that are already open.
 * CurrentDialogs tracks the open dialogs: the modal background is shown whenever one opens and
 * hidden when the last one leaves through OnCloseDialog, which also opens the next queued dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

namespace Assets.SlotMachineLogic{
	public class DialogManager {
		
		UILogic UI;
		
		public DialogManager(UILogic ui){
			DialogQueue = new Queue<DialogView>();
			CurrentDialogs = new List<DialogView>();
			UI = ui;
		}
		
		Queue<DialogView> DialogQueue {get;set;}
		List<DialogView> CurrentDialogs {get;set;}

		public T CreateAndQueueDialog<T>(string prefab, bool skipQueue = false) where T : DialogView {
			T dialog = CreateDialog<T>(prefab);
			Queue(dialog, skipQueue);
			return dialog;
		}
		
		public T CreateDialog<T>(string prefab) where T : DialogView {
			GameObject obj = Resources.Load("DialogPrefabs/"+prefab) as GameObject;
			obj = GameObject.Instantiate(obj, Vector3.zero, Quaternion.identity) as GameObject;
			Radical.SetParent(obj, UI.DialogLayer);
			T script = obj.GetComponent<T>(); 
			return script;
		}
		
		/// <summary>
		/// Both paths deactivate the dialog first. A queued dialog opens straight away only when
		/// nothing is open; otherwise it waits until OnCloseDialog pops it.
		/// </summary>
		public void Queue(DialogView dialog, bool skipQueue = false) {
			dialog.gameObject.SetActive(false);
			if(skipQueue){
				OpenDialog(dialog);
			}else{
				DialogQueue.Enqueue(dialog);
				if(CurrentDialogs.Count == 0){
					PopNext();
				}
			}
		}
		
		void PopNext(){
			if(DialogQueue.Count == 0) return;
			DialogView o = DialogQueue.Dequeue();
			OpenDialog(o);
		}
		
		void OpenDialog(DialogView dialog){
			dialog.Open();
			if(dialog.animateIn){
				AnimateIn(dialog);
			}
			CurrentDialogs.Add(dialog);
			UI.ShowModalBG();
		}
		
		public void OnCloseDialog(DialogView dialog){
			CurrentDialogs.Remove(dialog);
			if(CurrentDialogs.Count == 0){
				UI.HideModalBG();
			}
			PopNext();
		}
		
		public List<DialogView> GetCurrentDialogs(){
			return CurrentDialogs;
		}
			
		public Queue<DialogView> GetQueuedDialogs(){
			return DialogQueue;
		}
		
		public void CloseAllDialogs(){
			// Clearing the queue first means the PopNext in each close finds nothing left to open.
			// The count is read once and index 0 is closed on each pass, which fits closes that
			// remove the dialog from the list, as OnCloseDialog does.
			DialogQueue.Clear();
			int cnt = CurrentDialogs.Count;
			for(int i = 0; i < cnt; i++){
				CurrentDialogs[0].Close();
			}
		}
		
		/// <summary>
		/// Shrinks the dialog to 20% of its current scale and tweens it back over 0.3 seconds, so a
		/// scale of (1,1,1) starts at (0.2,0.2,0.2).
		/// </summary>
		public void AnimateIn(DialogView dialog){
			Vector3 endScale = dialog.gameObject.transform.localScale; 
			Vector3 startScale = dialog.gameObject.transform.localScale;
			startScale.Scale(new Vector3(.2f, .2f, .2f));
			dialog.gameObject.transform.localScale = startScale;
			HOTween.To(dialog.gameObject.transform, .3f, new TweenParms().Prop("localScale",endScale));
		}
		
	}
}
