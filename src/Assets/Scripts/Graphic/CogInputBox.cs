/*
 * Draws an IMGUI text or password field at the position of this object's transform and writes each
 * edit back into the public text field. The rectangle is scaled by the device scale and placed so
 * that TextAlignment decides which point of it sits at the transform. The field tracks its own
 * focus through a unique control name. An optional child "Label" works as a placeholder: it is
 * shown only while the field is unfocused and empty. OnGUI also runs in edit mode, but the
 * placeholder is only changed while playing.
 */
using UnityEngine;

/// <summary>
/// Text Input Box -- Does not render like a standard cog.
/// </summary>
[ExecuteInEditMode]
public class CogInputBox : CogMonoBehaviour {
	public Rect boundingRect = new Rect(0,0,250,150);
	public int MaxLength = -1;			//If -1, no max
	
	public string text = string.Empty;
	
	public TextAnchor TextAlignment = TextAnchor.MiddleCenter;
	public Color TextColor = Color.white;
	
	public int fontSize = 32;
	public int depth = 0;
	
	public Font font = null;
	public bool isPassword = false;
	
	protected CogTextMesh _backgroundLabel;
	protected string _backgroundText;
	
	/// <summary>
	/// Recomputed on every OnGUI pass; read it through HasFocus.
	/// </summary>
	[HideInInspector]
	public bool _hasFocus = false;
	public bool HasFocus {
		get { return _hasFocus; }
	}
	
	protected override void Start () {
		Transform labelTransform = CogTransform.FindChild("Label");
		if (labelTransform != null) {
			_backgroundLabel = labelTransform.GetComponent<CogTextMesh>();
			_backgroundText = _backgroundLabel.text;
		}
	}
	
	void OnGUI() {
		// The hash code serves as the control name, so GetNameOfFocusedControl can later tell
		// whether this field holds focus.
		string myname = gameObject.GetHashCode().ToString();
		
        GUI.SetNextControlName(myname);
		GUI.backgroundColor = Color.clear;
		GUI.contentColor = Color.white;
		
		GUIStyle ourStyle = new GUIStyle();
		ourStyle.normal.textColor = TextColor;
		ourStyle.alignment = TextAlignment;
		ourStyle.clipping = TextClipping.Clip;
		// GUI.skin is shared by all OnGUI code, so the cursor colour is saved here and restored
		// once the field is drawn.
		Color oldCursorColor = GUI.skin.settings.cursorColor;
		GUI.skin.settings.cursorColor = TextColor;
		
		if (font != null) {
			ourStyle.font = font;
		}
		
		Rect scaledRectBounds = new Rect(boundingRect.x * CogCommonController.deviceScale, boundingRect.y * CogCommonController.deviceScale, boundingRect.width * CogCommonController.deviceScale, boundingRect.height * CogCommonController.deviceScale);
		
		ourStyle.fontSize = (int) System.Math.Round( fontSize * CogCommonController.deviceScale );
		
		// Shifts the rectangle so the alignment point lands on the transform. Example: width 250
		// at device scale 2 is 500 wide, so centred alignments move it 250 left, and Middle
		// alignments move it half the scaled height (150) up.
		float offx = 0.0f;
		if(TextAlignment == TextAnchor.MiddleCenter || TextAlignment == TextAnchor.LowerCenter || TextAlignment == TextAnchor.UpperCenter ) {
			offx = -(scaledRectBounds.width / 2);
		} else if(TextAlignment == TextAnchor.MiddleRight || TextAlignment == TextAnchor.LowerRight || TextAlignment == TextAnchor.UpperRight ) {
			offx = -scaledRectBounds.width;
		}
		
		float offy = 0.0f;
		if(TextAlignment == TextAnchor.MiddleCenter || TextAlignment == TextAnchor.MiddleLeft || TextAlignment == TextAnchor.MiddleRight ) {
			offy = -scaledRectBounds.height / 2;
		} else if(TextAlignment == TextAnchor.LowerCenter || TextAlignment == TextAnchor.LowerRight || TextAlignment == TextAnchor.LowerLeft  ) {
			offy = -scaledRectBounds.height;
		}
		
		// The transform position is used directly as screen pixels. Y is flipped through
		// Screen.height because GUI coordinates grow downward.
		Rect position = new Rect( CogTransform.position.x + scaledRectBounds.x + offx, offy + scaledRectBounds.y + Screen.height-(CogTransform.position.y), scaledRectBounds.width, scaledRectBounds.height);
		
		GUI.depth = depth;
		if (!isPassword) {
			
			// A MaxLength of zero or below leaves the length unlimited.
			if (MaxLength > 0) {
				text = GUI.TextField(position, text, MaxLength, ourStyle);
			} else {
				text = GUI.TextField(position, text, ourStyle);
			}
		} else {
			// The password field masks with '*' and does not apply MaxLength.
			text = GUI.PasswordField(position, text, '*', ourStyle);
		}
		
		GUI.backgroundColor = Color.white;
		
		GUI.skin.settings.cursorColor = oldCursorColor;
		
		_hasFocus = (myname==GUI.GetNameOfFocusedControl());
		
		// fire off changes to 'label'
		if (Application.isPlaying) {
			// The placeholder label is cleared while the field has focus or holds text, and its
			// original text comes back otherwise.
			if (_backgroundLabel != null) {
				if (_hasFocus || text.Length > 0) {
					_backgroundLabel.Clear();
				} else {
					_backgroundLabel.SetPreParsedText(_backgroundText);
				}
			}
		}
	}
}
