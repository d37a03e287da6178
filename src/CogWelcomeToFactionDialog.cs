/*
 * Greets the player with a localized title that names their starting faction. On Next, it opens
 * account creation and closes itself.
 */
using System;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;
using CogNetwork.Shared;

public class CogWelcomeToFactionDialog : CogDialog 
{
	private CogTextMesh _title;
	private CogButton _nextButton;
	
	public CogWelcomeToFactionDialog(){}
	
	protected override void Awake()
	{
		base.Awake();
		
		_title = CogTransform.FindChild("DialogBox").FindChild("Title").GetComponent<CogTextMesh>();		
		_nextButton = CogTransform.FindChild("DialogBox").FindChild("NextButton").GetComponent<CogButton>();
		
		// Reads StartingFaction in Awake, so the faction selection handlers must set it on the
		// session player before this window is created.
		_title.SetText("login.Welcome",  LocalizationSettings.LanguageFiles.Menus, CogUtil.GetDescription(CogSession.GetPlayer().StartingFaction).ToUpper());

		_nextButton.ButtonPressedEvent += OnNextPressed;
	}
	
	private void OnNextPressed(CogButton source)
	{	
		CogWindowController.Instance.OpenWindow("Menus/Dialogs/CreateUserDialog", true, true);
		Close();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
