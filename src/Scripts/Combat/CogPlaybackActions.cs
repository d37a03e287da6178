using UnityEngine;
using System.Collections.Generic;

public class CogPlaybackActions : CogMonoBehaviour
{
	public List<CogSerializableAction> Actions;
	public bool LoadedData;
	public bool RegisteredAssets;

	private bool _loading;
	private bool _registeringAssets;

	protected override void Start()
	{
		base.Start();

		//Listen for ids to load
		CogNotificationController.Instance.AddListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
	}

	protected override void Update()
	{
		if(Actions != null && !_loading) {
			_loading = true;

			//Load the Required Data for the JSON data
			Dictionary<string, object> notificationData = new Dictionary<string, object>();
			notificationData["actions"] = this;
			CogCombatSerializationController.Instance.LoadRequiredData(null, null, Actions.ToArray(), notificationData);
		}

		//if we are registering assets and the asset controller says there are no more assets to be loaded
		//finish up registering actions and continue
		if(_registeringAssets && CogAssetController.Instance.AssetsBeingLoaded <= 0) {
			RegisteredAssets = true;
		}

		if(LoadedData && RegisteredAssets && Actions.Count == 0) {

			//Destroy ourself
			CogUtil.Destroy(gameObject);
		}

	}

	private void OnRequiredDataLoaded(Dictionary<string, object> notificationData)
	{
		if(notificationData != null && notificationData.ContainsKey("actions") && ((CogPlaybackActions) notificationData["actions"]) == this) {

			LoadedData = true;

			//Load Required Assets
			CogCombatSerializationController.RegisterAssetsForActions(Actions.ToArray());
			_registeringAssets = true;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		//Stop listening to notifications
		CogNotificationController.Instance.RemoveListenerForNotificationWithResponder(this, "cogRequiredDataLoaded", OnRequiredDataLoaded);
	}
}
