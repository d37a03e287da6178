/*
 * Shows localized text through a Unity TextMesh while keeping its own copies of the mesh settings.
 * The setters store each value and forward it to the TextMesh whenever one exists. Setting textKey
 * looks the key up in the chosen language file and fills in parameters. If wrapping is on, it then
 * breaks the result at charactersPerLine and writes it to the mesh. Start finds or adds the
 * TextMesh, and in the editor outside play mode it adopts the existing mesh settings and migrates
 * older color and wrap behaviors. Fades run as tweens, and while playing, color is applied through
 * the renderer material.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class CogTextMesh : CogMonoBehaviour
{
    /// <summary>
    /// Sentinel key marking text that was set directly: RefreshKey skips the localization lookup
    /// for it but still re-wraps and displays it.
    /// </summary>
    public static string PREPARSED_TEXT = "PREPARSED_TEXT";
    /// <summary>
    /// Key stored whenever textKey is set to null or empty; it is looked up like any other key, and
    /// Clear uses it.
    /// </summary>
    public static string BLANK = "empty";

    protected TextMesh _textMesh;
    
#region Unity Editor visible properties
    
    public float CogFontSize;
    
    [SerializeField, HideInInspector] private int _charactersPerLine = 100;
    [SerializeField, HideInInspector] private float _characterSize = 8;
    [HideInInspector, SerializeField] private bool _wordWrapEnabled;
    
    
#endregion

#region Unity TextMesh component's synchronized properties
    [HideInInspector, SerializeField] private int _fontSize;
    [SerializeField, HideInInspector] private float _offsetZ;
    [SerializeField, HideInInspector] private float _lineSpacing;
    [HideInInspector, SerializeField] private float _tabSize;
    [HideInInspector, SerializeField] private bool _richText;
    [SerializeField, HideInInspector] private Font _font;
    [HideInInspector] public TextAnchor _anchor;
    [HideInInspector] public TextAlignment _alignment;
    [HideInInspector] public FontStyle _fontStyle;
    public Color color = Color.black;
#endregion
    public bool In3DSpace;

    [HideInInspector] public LocalizationSettings.LanguageFiles fileName;


    /// <summary>
    /// Parameters passed to Localization.ParseParameters; every SetText call replaces them.
    /// </summary>
    private object[] _params = new object[0];


    private Tweener _tweenOut;
    private Tweener _tweenIn;

    [HideInInspector] public string _textKey;
    
#region Getters/Setters

    public TextMesh GetActualTextMesh()
    {
        return _textMesh;
    }

    public int charactersPerLine 
    {
        get
        {
            return _charactersPerLine;
        }
        set
        {
            // The old value is compared so the text is rebuilt only when the limit actually
            // changes.
            int oldValue = _charactersPerLine;
            _charactersPerLine = value;
            if (oldValue != _charactersPerLine)
            {
                RefreshText();
            }
        }
    }
    public bool wordWrapEnabled
    {
        get
        {
            return _wordWrapEnabled;
        }
        set
        {
            bool oldValue = _wordWrapEnabled;
            _wordWrapEnabled = value;
            if (oldValue != _wordWrapEnabled)
            {
                RefreshText();
            }
        }
    }
    /// <summary>
    /// characterSize and fontSize are not pushed by RefreshProperties; Start sets them through
    /// RefreshScale when a CogScaleTransformBehavior is present.
    /// </summary>
    public float characterSize 
    {
        get
        {
            return _characterSize;
        }
        set
        {
            _characterSize = value;
            if (_textMesh != null)
            {
                _textMesh.characterSize = value;
            }
        }
    }
    public int fontSize 
    {
        get
        {
            return _fontSize;
        }
        set
        {
            _fontSize = value;
            if (_textMesh != null)
            {
                _textMesh.fontSize = value;
            }
        }
    }
    public float offsetZ 
    {
        get
        {
            return _offsetZ;
        }
        set
        {
            _offsetZ = value;
            if (_textMesh != null)
            {
                _textMesh.offsetZ = value;
            }
        }
    }
    public float lineSpacing
    {
        get
        {
            return _lineSpacing;
        }
        set
        {
            _lineSpacing = value;
            if (_textMesh != null)
            {
                _textMesh.lineSpacing = value;
            }
        }
    }
    public float tabSize 
    {
        get
        {
            return _tabSize;
        }
        set
        {
            _tabSize = value;
            if (_textMesh != null)
            {
                _textMesh.tabSize = value;
            }
        }
    }
    public bool richText 
    {
        get
        {
            return _richText;
        }
        set
        {
            _richText = value;
            if (_textMesh != null)
            {
                _textMesh.richText = value;
            }
        }
    }
    public Font font
    {
        get
        {
            return _font;
        }
        set
        {
            _font = value;
            if (_textMesh != null)
            {
                _textMesh.font = value;
                // Outside play mode in the editor, the renderer also gets the font's material so
                // the preview draws with that font's texture.
                if (!Application.isPlaying && Application.isEditor && _font != null)
                {
                    _textMesh.renderer.material = _font.material;
                }
            }
        }
    }
    public TextAnchor anchor 
    {
        get
        {
            return _anchor;
        }
        set
        {
            _anchor = value;
            if (_textMesh != null)
            {
                _textMesh.anchor = value;
            }
        }
    }
    public TextAlignment alignment 
    {
        get
        {
            return _alignment;
        }
        set
        {
            _alignment = value;
            if (_textMesh != null)
            {
                _textMesh.alignment = value;
            }
        }
    }
    public FontStyle fontStyle 
    {
        get
        {
            return _fontStyle;
        }
        set
        {
            _fontStyle = value;
            if (_textMesh != null)
            {
                _textMesh.fontStyle = value;
            }
        }
    }

    public string textKey
    {
        get { return _textKey; }
        set
        {
            // Because null or empty becomes BLANK, this setter never stores null, and every
            // assignment triggers a refresh even when the key is unchanged.
            if (value == string.Empty || value == null)
            {
                value = CogTextMesh.BLANK;
            }
            _textKey = value;
            RefreshKey();
        }
    }

    /// <summary>
    /// Returns what is currently displayed, wrapping included, or an empty string when there is no
    /// TextMesh.
    /// </summary>
    public string text
    {
        get
        {
            if (_textMesh != null)
            {
                return _textMesh.text;
            }
            return string.Empty;
        }
    }
#endregion

    // Push our stored properties into the TextMesh component.
    protected void RefreshProperties()
    {
        // text reads back from _textMesh, so this leaves the displayed string unchanged;
        // RefreshKey in Start sets the real string.
        _textMesh.text = text;
        _textMesh.offsetZ = offsetZ;
        _textMesh.lineSpacing = lineSpacing;
        _textMesh.anchor = anchor;
        _textMesh.alignment = alignment;
        _textMesh.tabSize = tabSize;
        _textMesh.fontStyle = fontStyle;
        _textMesh.richText = richText;
        _textMesh.font = font;
    }

    /// <summary>
    /// Copies an existing TextMesh's settings into the stored fields through the setters, then
    /// reverse-looks-up the displayed string to recover its key. If no token matches, the previous
    /// key is kept and only a warning is logged.
    /// </summary>
    protected void UpdatePropertiesFromExisting()
    {
        offsetZ = _textMesh.offsetZ;
        lineSpacing = _textMesh.lineSpacing;
        anchor = _textMesh.anchor;
        alignment = _textMesh.alignment;
        tabSize = _textMesh.tabSize;
        fontStyle = _textMesh.fontStyle;
        richText = _textMesh.richText;
        font = _textMesh.font;
      	
        string foundToken = Localization.GetTokenForString(fileName, _textMesh.text);
        if (foundToken != null)
        {
            textKey = foundToken;
        }
        else
        {
            Debug.LogWarning("[WARN] could not find localized string for: " + _textMesh.text + " in file: " + fileName);
        }
    }

    // Setup our components and the editor execution if it is currently happening
    protected override void Awake()
    {
        // Fetched here so setters called before Start can already forward values to the mesh.
        _textMesh = gameObject.GetComponent<TextMesh>();
    }
    protected override void Start()
    {
        base.Start();
        _textMesh = gameObject.GetComponent<TextMesh>();

        if (!Application.isPlaying && Application.isEditor)
        {
            if (_textMesh == null)
            {
                _textMesh = gameObject.AddComponent<TextMesh>();
                RefreshProperties();
            }
            else
            {
                UpdatePropertiesFromExisting();
            }


            // Older separate color and wrap behaviors are folded into this component and then
            // removed; DestroyImmediate is used because this runs in edit mode.
            CogTextColorBehavior oldColor = gameObject.GetComponent<CogTextColorBehavior>();
            if (oldColor != null)
            {
                ChangeColor(oldColor.color);
                DestroyImmediate(oldColor);
            }

            CogTextWrapBehavior old = gameObject.GetComponent<CogTextWrapBehavior>();
            if (old != null)
            {
                charactersPerLine = old.charactersPerLine;
                wordWrapEnabled = true;
                DestroyImmediate(old);
            }
        }
        else
        {
            if (_textMesh == null)
            {
                _textMesh = gameObject.AddComponent<TextMesh>();
                RefreshProperties();
            }
        }

        // Font size and character size are recomputed from the scale behavior's total x scale.
        CogScaleTransformBehavior scale = gameObject.GetComponent<CogScaleTransformBehavior>();
        if (scale != null)
        {
            scale.RefreshTextComponent();
            RefreshScale(scale.GetTotalScale().x);
        }

        // Hides the TextMesh in the inspector, so its settings are edited through this component
        // instead.
        _textMesh.hideFlags = HideFlags.HideInInspector;
        RefreshKey();

        // Forced, because color may equal the stored value while the material has not yet been
        // tinted.
        if (Application.isPlaying)
        {
            ChangeColor(color, true);
        }
    }
    public void Clear()
    {   
        SetText(CogTextMesh.BLANK, LocalizationSettings.LanguageFiles.Game);
    }
    /// <summary>
    /// The replacement runs on the displayed string, which may already contain wrap newlines. That
    /// result then becomes pre-parsed text and is wrapped again.
    /// </summary>
    public void SetTextWithReplace(string key, LocalizationSettings.LanguageFiles file, string oldPart, string newPart)
    {
        SetText(key, file);
        var myText = text.Replace(oldPart, newPart);
        SetPreParsedText(myText);
    }
    /// <summary>
    /// Each parameter is turned into a string with ToString, so a null element throws before any
    /// text changes.
    /// </summary>
    public void SetText(string key, params object[] parameters)
    {
        string[] parseParms = new string[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            parseParms[i] = parameters[i].ToString();
        }
        SetText(key, LocalizationSettings.LanguageFiles.Game, parseParms);
    }
    public void SetText(string key, LocalizationSettings.LanguageFiles file = LocalizationSettings.LanguageFiles.Game, params object[] parameters)
    {
        // fileName and _params must be set before textKey, because its setter immediately calls
        // RefreshKey, which reads both.
        fileName = file;
        _params = parameters;
        textKey = key;
    }

    private string _unparsedText = string.Empty;
    private string _parsedText = string.Empty;
    private string _formattedText = string.Empty;
    private string _plannedText = string.Empty;

    public void SetPreParsedTextWithFade(string text, float duration = 0.2f)
    {
        // Example with duration 0.2: if text is showing, it fades out over 0.2, SetPlannedText
        // swaps the string at the end, and the fade-in starts after a 0.2 delay. With nothing
        // shown, the fade-out takes 0, and the fade-in starts at once.
        float fadeOutTime = _formattedText != string.Empty ? duration : 0.0f;
        _plannedText = text;
        FadeOut(fadeOutTime, 0.0f, SetPlannedText);
        FadeIn(duration, fadeOutTime);
    }

    public void FadeOut(float duration = 0.2f, float delay = 0.0f, TweenDelegate.TweenCallback callback = null)
    {
        // Only the previous fade-out is killed, so a pending fade-in can run alongside it, offset
        // by its own delay.
        if (_tweenOut != null)
        {
            _tweenOut.Kill();
        }

        if(Application.isPlaying)
        {
            // Reapplies the stored color to the material before the tween starts changing it.
            ChangeColor(color, true);
        }

        _tweenOut = CogUtil.Fade(gameObject, duration, 0.0f, delay, callback);
    }
    public void FadeIn(float duration = 0.2f, float delay = 0.0f, TweenDelegate.TweenCallback callback = null)
    {
        if (_tweenIn != null)
        {
            _tweenIn.Kill();
        }

        if(Application.isPlaying)
        {
            ChangeColor(color, true);
        }

        // The target alpha is color.a, so fading in restores the stored opacity rather than full
        // opacity.
        _tweenIn = CogUtil.Fade(gameObject, duration, color.a, delay, callback);
    }

    /// <summary>
    /// Fade-out callback; clearing the plan afterward keeps a later call from showing the same
    /// string again.
    /// </summary>
    public void SetPlannedText()
    {
        SetPreParsedText(_plannedText);
        _plannedText = string.Empty;
    }
    public void SetPreParsedText(string text)
    {
        // All three buffers get the same string, so wrapping still works from _parsedText.
        _formattedText = _parsedText = _unparsedText = text;
        textKey = CogTextMesh.PREPARSED_TEXT;     
    }
    private void RefreshKey()
    {
        if (_textKey != null)
        {
            if (_textKey != CogTextMesh.PREPARSED_TEXT)
            {
                _unparsedText = Localization.GetLocalizedString(fileName, _textKey);
                ParseParameters();
            }
        }
        else
        {
            // Reached only when the serialized field itself is null, because the textKey setter
            // never stores null.
            _formattedText = _parsedText = _unparsedText = string.Empty;
        }
        RefreshText();
    }
    private void ParseParameters()
    {
        _formattedText = _parsedText = Localization.ParseParameters(_unparsedText, _params);
    }
    /// <summary>
    /// Without a TextMesh nothing happens; the buffers are written out on a later refresh. With
    /// wrapping off, _formattedText is written as it stands.
    /// </summary>
    private void RefreshText()
    {
        if (_textMesh != null)
        {
            if (wordWrapEnabled)
            {
                FormatText();
            }
            _textMesh.text = _formattedText;
        }
    }
	
    /// <summary>
    /// Example: CogFontSize 6 at scale 1, not 3D, gives fSize 60 and charSize 1. The loop halves
    /// and doubles to 30/2 and then 15/4, where 8 &gt; 7.5 ends it, so characterSize is 4 and
    /// fontSize is 15. The loop always ends, because halving fSize eventually makes the first check
    /// true.
    /// </summary>
    public void RefreshScale(float targetScale)
    {
        float fSize = CogFontSize * 10 * Mathf.Abs(targetScale);
        float charSize = 1;

        while (!FontSizeAndCharacterSizeInGoodRatio(fSize, charSize))
        {
            fSize /= 2;
            charSize *= 2;
        }

        // Casts truncate, so an fSize of 7.5 becomes font size 7.
        characterSize = (int) Mathf.Abs(charSize);
        fontSize = (int) fSize;
    }
    private bool FontSizeAndCharacterSizeInGoodRatio(float fSize, float charSize)
    {
        // True once charSize * 4 exceeds fSize, which stops further halving; an fSize of 0 passes
        // immediately with charSize 1.
        if (charSize * 2 > fSize / 2)
        {
            // This means our text is small enough
            return true;
        }

        // Otherwise the pair is accepted only once charSize reaches 16 in 3D space or 8 otherwise.
        if (In3DSpace)
        {
            if (charSize != 16)
            {
                return false;
            }
        }
        else if (charSize != 8)
        {
            return false;
        }

        // We're not too small and in a good range
        return true;
    }

    public void ChangeOpacity(float newOpacity, bool forced = false)
    {
        ChangeColor(new Color(color.r, color.g, color.b, newOpacity), forced);
    }
    public void ChangeColor(Color newColor, bool forced = false)
    {
        // An unchanged color is skipped unless forced.
        if (!forced && newColor == color)
        {
            return;
        }

        color = newColor;

        if (Application.isPlaying)
        {
            if (_textMesh != null)
            {
                // While playing, the mesh color is set to white so the material tint alone decides
                // the visible color. In edit mode the color is only stored.
                _textMesh.color = Color.white;
            }
            MeshRenderer rend = gameObject.GetComponent<MeshRenderer>();
            rend.material.color = newColor;
        }
    }

    /// <summary>
    /// Wraps each newline-separated paragraph on its own, keeping explicit breaks. A word adds its
    /// trimmed length plus one for the space, and once the count exceeds charactersPerLine, the
    /// word starts a new line and the count restarts. Example with limit 10 and "aaa bbb ccc": the
    /// counts are 4, 8, and 12, giving "aaa bbb\nccc". A word longer than the limit is not split,
    /// and repeated spaces yield empty words that each count 1.
    /// </summary>
    private void FormatText()
    {
        if (string.IsNullOrEmpty(_parsedText))
        {
            _formattedText = string.Empty;
            return;
        }

        _formattedText = string.Empty;
        string[] lineByReturn = _parsedText.Split('\n');

        for (int i = 0; i < lineByReturn.Length; i++)
        {
            string[] lineBySpace = lineByReturn[i].Split(' ');
            string buildLine = string.Empty;
            int charactersInLine = 0;

            for (int j = 0; j < lineBySpace.Length; j++)
            {
                string localWord = lineBySpace[j].Trim();
                charactersInLine += localWord.Length + 1;

                if (j == 0)
                {
                    // The first word always opens the line untrimmed, whatever its length.
                    buildLine = lineBySpace[0];
                }
                else
                {
                    if (charactersInLine <= charactersPerLine)
                    {
                        buildLine = buildLine + " " + localWord;
                    }
                    else
                    {
                        charactersInLine = localWord.Length + 1;
                        buildLine = buildLine + "\n" + localWord;
                    }
                }
            }
            // Trim drops edge whitespace from each paragraph before paragraphs are rejoined with
            // newlines.
            _formattedText += buildLine.Trim();
            if (i < lineByReturn.Length - 1)
            {
                _formattedText += "\n";
            }
        }
    }
}
