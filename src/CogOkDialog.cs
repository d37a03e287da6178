/*
 * Wraps a prefab message box that has a title, a message, one action button and a close button.
 * Setters let callers fill it in after it is created. Child components are looked up in Awake, so
 * the setters work as soon as the object exists, before Start. Text can be set either pre-parsed
 * or from a localization key. Callers attach their own behaviour to the action button through
 * AddButtonAction.
 */
using System;
using UnityEngine;
using CogServer;
using CogServerClient;
using CogNetwork;

public class CogOkDialog : CogDialog
{
	private CogButton _actionButton;
	private CogButton _closeButton;
	private CogTextMesh _title;
	private CogTextMesh _buttonLabel;
	private CogTextMesh _message;
	
	public CogOkDialog(){}
	
	protected override void Awake()
	{
		base.Awake();
		
		_actionButton = CogTransform.FindChild("DialogBox").FindChild("OKButton").GetComponent<CogButton>();
		_closeButton = CogTransform.FindChild("DialogBox").FindChild("CloseButton").GetComponent<CogButton>();
		_buttonLabel = CogTransform.FindChild("DialogBox").FindChild("OKButton").FindChild("Label").GetComponent<CogTextMesh>();
		_message = CogTransform.FindChild("DialogBox").FindChild("MessageLabel").GetComponent<CogTextMesh>();
		_title = CogTransform.FindChild("DialogBox").FindChild("Title").GetComponent<CogTextMesh>();
		
		_actionButton.ButtonPressedEvent += OnActionPressed;
	}
	
	public void SetMessage(string msg)
	{
		// Every call logs this warning. SetLocalizedMessage sets the same label from a
		// localization key without it.
		Debug.LogWarning("[WARN] Ensure OKDialog is localized");
		_message.SetPreParsedText(msg);
	}

	/// <summary>
	/// Uses the Game language file when no file is given, and hands the parameters to the text mesh
	/// together with the key.
	/// </summary>
	public void SetLocalizedMessage(string key, LocalizationSettings.LanguageFiles file = LocalizationSettings.LanguageFiles.Game, params System.Object[] parameters)
	{
		_message.SetText(key, file, parameters);
	}

	public string GetMessage()
	{
		return _message.text;
	}
	
	public void SetActionLabel(string msg)
	{
		_buttonLabel.SetPreParsedText(msg);
	}
	
	public void SetTitle(string msg)
	{
		_title.SetPreParsedText(msg);
	}

	public void SetLocalizedTitle(string key, LocalizationSettings.LanguageFiles file = LocalizationSettings.LanguageFiles.Game, params System.Object[] parameters)
	{
		_title.SetText(key, file, parameters);
	}
	
	public string GetTitle()
	{
		return _title.text;
	}
	
	/// <summary>
	/// Deactivates the whole button object, so it is hidden as well as not clickable.
	/// </summary>
	public void SetCloseButtonEnabled(bool enabled)
	{
		_closeButton.gameObject.SetActive(enabled);
	}
	
	public void SetActionButtonEnabled(bool enabled)
	{
		_actionButton.gameObject.SetActive(enabled);
	}
	
	/// <summary>
	/// Adds a handler instead of replacing any, so calling this twice runs both delegates on each
	/// press; nothing in this class removes them.
	/// </summary>
	public void AddButtonAction(CogButton.ButtonHandlerDelegate actionDelegate)
	{
		_actionButton.ButtonPressedEvent += actionDelegate;
	}
	
	private void OnActionPressed(CogButton source)
	{	
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
