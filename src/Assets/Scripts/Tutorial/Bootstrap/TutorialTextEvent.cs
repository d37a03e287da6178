/*
 * Shows a tutorial dialog with a localized title and message, optionally fading it in, and removes
 * it when its OK button is pressed or the event ends. The dialog object is the shared state:
 * SetOpacity and EventEnd do nothing once it is null. OnDestroy destroys it and sets it to null,
 * either at once or after the fade-out delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CogScenario
{
	[System.Serializable]
	public class TutorialTextEvent : TutorialEvent {
		/// <summary>
		/// Offset scaled by the device scale; (0,0) means centre the dialog on screen instead.
		/// </summary>
		public Vector2 position;
		public string title;
		public string message;
		public bool FadeIn = true;
		public bool FadeOut = true;
		
		CogTextMesh _messageMesh;
		CogTextMesh _titleMesh;
		GameObject _dialog;
		
		public TutorialTextEvent() {
		}
		
		public override void EventBegin() {
			CreateDialog();
		}
		
		void CreateDialog() {
			_dialog = (GameObject.Instantiate(CogAssetController.LoadResource("Scenarios/GUI/TutorialDialog", string.Empty, true)) as GameObject);
			CogScaleTransformBehavior scaler = _dialog.GetComponent<CogScaleTransformBehavior>();
			if (position.x != 0 || position.y != 0) {
				// For example, position (100, 50) with deviceScale 2 puts the dialog at local
				// (200, 100) and keeps its current depth.
				scaler.SetLocalPosition(new Vector3(position.x * CogCommonController.deviceScale, position.y * CogCommonController.deviceScale, scaler.localPosition.z));
			} else {
				scaler.SetGuiPosition(new Vector2(.5f, .5f));
			}
			
			// get our labels
			_messageMesh = _dialog.transform.FindChild("MessageLabel").GetComponent<CogTextMesh>();
			_titleMesh = _dialog.transform.FindChild("Title").GetComponent<CogTextMesh>();
			
			_messageMesh.SetText(message, LocalizationSettings.LanguageFiles.Tutorial);
			_titleMesh.SetText(title, LocalizationSettings.LanguageFiles.Tutorial);

			if (FadeIn) {
				// The dialog starts fully transparent and tweens to 1 over FADE_TIME. The
				// coroutine runs on the dialog's own behaviour, so Unity stops it if the dialog is
				// destroyed.
				SetOpacity(0);
				CogUtil.SetFloatMethod method = SetOpacity;
				scaler.StartCoroutine(CogUtil.TweenFloat(method, 0f, 1f, CogTutorialAbilityFunction.FADE_TIME, 0f));
			}
			
			// get our button and add an event to it!
			_dialog.transform.FindChild("OKButton").GetComponent<CogButton>().ButtonPressedEvent += OnNextButton;
		}
		
		void OnNextButton(CogButton source) {
			// Pressing OK runs the same teardown as the tutorial ending the event.
			EventEnd();
		}
		
		void SetOpacity(float a) {
			if (_dialog != null) {
				CogUtil.SetRecursiveOpacity(_dialog, a);
			}
		}
		
		public override void EventEnd() {
			if(_dialog == null) {
				return;
			}
			
			if (FadeOut) {
				CogScaleTransformBehavior scaler = _dialog.GetComponent<CogScaleTransformBehavior>();
					CogUtil.SetFloatMethod method = SetOpacity;
					scaler.StartCoroutine(CogUtil.TweenFloat(method, 1f, 0f, CogTutorialAbilityFunction.FADE_TIME, 0f));
					// Destruction waits 0.05 seconds past the fade so the tween can finish first;
					// both coroutines live on the dialog.
					scaler.StartCoroutine(DestroyDialog(CogTutorialAbilityFunction.FADE_TIME + 0.05f));
			} else {
				OnDestroy();
			}
		}
		
		IEnumerator DestroyDialog(float waitTime) {
			yield return new WaitForSeconds(waitTime);
			OnDestroy();
		}
		
		/// <summary>
		/// This override keeps destruction from calling EventEnd again. Setting _dialog to null
		/// makes later EventEnd and SetOpacity calls do nothing.
		/// </summary>
		public override void OnDestroy() {
			if (_dialog != null) {
				GameObject.Destroy(_dialog);
				_dialog = null;
			}
		}
	}
}
