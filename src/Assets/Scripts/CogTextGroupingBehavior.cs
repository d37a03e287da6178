/*
 * Turns a message into a word-wrapped block of text objects in which words starting with '#'
 * become clickable buttons. InitWithString first splits the message into groups, with plain runs
 * and tag tokens kept apart. CreateTextLines then creates a prefab object per group, wraps on
 * width and files each object under a line index in _textLines while tracking the tallest text in
 * _maxTextHeight. PositionLines lays the lines out and sets TotalHeight. A button press parses its
 * tag to open a card view. _maxTextHeight is never reset, so it carries over between
 * InitWithString calls.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class CogTextGroupingBehavior : CogMonoBehaviour
{
    /// <summary>
    /// Extra vertical gap added to _maxTextHeight between consecutive lines.
    /// </summary>
    public int LineSpacingOffset;
    /// <summary>
    /// Wrap width in unscaled units; GetPixelWidth multiplies it by each object's scale before
    /// comparing with rendered bounds.
    /// </summary>
    public int PixelWidth = 200;
    public int WordSpacingX = 5;
    public string TextPath = "Gui/BattleLogText";
    public string ButtonPath = "Gui/BattleLogButton";

    /// <summary>
    /// Outer index is the line number; inner list holds that line's text or button objects in
    /// left-to-right order.
    /// </summary>
    private List<List<GameObject>> _textLines;
    private float _totalHeight;
    /// <summary>
    /// Tallest text seen, divided by the object's total y scale so it is in the same unscaled units
    /// PositionLines works in.
    /// </summary>
    private float _maxTextHeight;

    public enum TextAlignment
    {
        Left = -1,
        Center = 0,
        Right = 1
    }

    public float TotalHeight
    {
        get { return _totalHeight; }
    }
    
    protected override void Start()
    {
        base.Start();
    }
    public void InitWithString(string message)
    {
        // Create a new list and put all our strings into the readable mesh list
        _textLines = new List<List<GameObject>>();

        // Create our text objects from the requested string.
        List<KeyValuePair<string, string>> groups = CreateObjectGroupings(message);
        CreateTextLines(groups);
    
        // Arrange them so that they are readable.  
        PositionLines();
    }
    /// <summary>
    /// Returns pairs whose Key is empty for a plain-text run, or holds the tag text without '#' for
    /// a button, whose Value is then the display name. For example, "Hit #card_data:5 for 3 damage"
    /// gives ("", "Hit"), ("card_data:5", name of card 5) and ("", "for 3 damage").
    /// </summary>
    private List<KeyValuePair<string, string>> CreateObjectGroupings(string message)
    {
        List<KeyValuePair<string, string>> partsByButton = new List<KeyValuePair<string, string>>();

        // True means the last group is not an open plain run, so the next plain word must start a
        // new group. False means it is appended to the last group.
        bool inNormalText = true;

        // Split all the text into groupings of normal text, and button text (based on the # tag)
        var words = message.Split(' ');
        foreach (string word in words)
        {
            // Consecutive spaces produce empty entries, which are skipped.
            if (word.Length == 0)
            {
                continue;
            }
            // With an empty ButtonPath, '#' words fall through and are shown as plain text.
            if (word[0] == '#' && !string.IsNullOrEmpty(ButtonPath))
            {
                string[] split = word.Replace("#", string.Empty).Split(':');
                // Unknown tag kinds keep this label.
                string replaceText = "null";

                switch (split[0])
                {
                    // A unit tag carries three comma-separated values after the colon; the label
                    // comes from the card data of the second one.
                    case "unit":
                        string[] args = split[1].Split(',');
                        replaceText = CogDataManager.GetCardData(int.Parse(args[1])).DisplayName;
                        break;;
                    case "card_data":
                    {
                        CogItemData myData = CogDataManager.GetCardData(int.Parse(split[1]));
                        replaceText = myData != null ? myData.DisplayName : "null";
                    }
                        break;
                }

                // The full tag text is kept as the key, later assigned to the button's messageName
                // and parsed by OnButtonPressed.
                partsByButton.Add(new KeyValuePair<string, string>(word.Replace("#", string.Empty), replaceText));

                inNormalText = true;
            }
            else if (!inNormalText)
            {
                string currentValue = partsByButton[partsByButton.Count - 1].Value;
                partsByButton[partsByButton.Count - 1] =
                    new KeyValuePair<string, string>(string.Empty, currentValue + " " + word);
            }
            else
            {
                partsByButton.Add(new KeyValuePair<string, string>(string.Empty, word));
                inNormalText = false;
            }
        }
        return partsByButton;
    }

    /// <summary>
    /// Walks every group word by word, measuring after each append. currentLineWidth is the width
    /// of objects already finished on the current line, so a group can continue a line started by
    /// the previous group.
    /// </summary>
    private void CreateTextLines(List<KeyValuePair<string, string>> textGroups)
    {
        GameObject newLine = null;
        CogTextMesh currentTextComponent;
        float currentLineWidth = 0.0f;

        string objectToLoad = TextPath;
        int currentLine = 0;

        foreach (var kvp in textGroups)
        {
            //Figure out if we are loading a regular text object, or a functional button
            if (kvp.Key.Length == 0)
            {
                objectToLoad = TextPath;
            }
            else
            {
                objectToLoad = ButtonPath;
            }

            // Instantiate a new gameobject, make our new CogTextMesh component and clear the text so we can start fresh.
            object objRef = Instantiate(Resources.Load(objectToLoad));
            newLine = (GameObject) objRef;
            newLine.GetComponent<CogScaleTransformBehavior>().SetParent(this.gameObject.transform);
            currentTextComponent = newLine.GetComponent<CogTextMesh>();
            currentTextComponent.Clear();

            if (objectToLoad == ButtonPath)
            {
                CogButton button = newLine.GetComponent<CogButton>();
                button.ButtonPressedEvent += OnButtonPressed;
                button.messageName = kvp.Key;
            }

            var words = kvp.Value.Split(' ');
            foreach (string word in words)
            {
                // Each word is appended with a leading space and then measured; the space is
                // trimmed when the object is finished.
                currentTextComponent.SetPreParsedText(currentTextComponent.text + " " + word);

                // Overflow means the line's earlier objects plus this object no longer fit in the
                // scaled wrap width.
                if (currentLineWidth + currentTextComponent.renderer.bounds.size.x > GetPixelWidth(newLine))
                {
                    // The word is alone on its object and still too wide, so it is broken
                    // character by character across as many lines as needed.
                    if (word == currentTextComponent.text.Trim())
                    {
                        currentTextComponent.SetPreParsedText(string.Empty);

                        int charactersToCut = 0;
                        for (int charSelect = 0; charSelect < word.Length; charSelect++)
                        {
                            currentTextComponent.SetPreParsedText(currentTextComponent.text + word[charSelect]);
                            // This inner check compares only this object's width, ignoring
                            // currentLineWidth.
                            if (currentTextComponent.renderer.bounds.size.x > GetPixelWidth(newLine))
                            {
                                // charactersToCut counts the characters that fit. The object is
                                // cut back to them and filed on the current line, and the
                                // character that overflowed seeds the next line's object.
                                currentTextComponent.SetPreParsedText(currentTextComponent.text.Substring(0,charactersToCut));
                                CogScaleTransformBehavior scale = currentTextComponent.GetComponent<CogScaleTransformBehavior>();
                                if ((currentTextComponent.renderer.bounds.size.y / scale.GetTotalScale().y) > _maxTextHeight)
                                {
                                    _maxTextHeight = currentTextComponent.renderer.bounds.size.y / scale.GetTotalScale().y;
                                }
                                currentTextComponent.SetPreParsedText(currentTextComponent.text.TrimStart());
                                currentTextComponent.SetPreParsedText(currentTextComponent.text + " ");

                                if (_textLines.Count <= currentLine)
                                {
                                    _textLines.Add(new List<GameObject>());
                                }

                                _textLines[currentLine].Add(newLine);

                                currentLineWidth = 0.0f;
                                
                                // Instantiate a new gameobject, make our new CogTextMesh component and clear the text so we can start fresh.
                                object newRef = Instantiate(Resources.Load(objectToLoad));
                                newLine = (GameObject)newRef;
                                newLine.GetComponent<CogScaleTransformBehavior>().SetParent(this.gameObject.transform);
                                currentTextComponent = newLine.GetComponent<CogTextMesh>();
                                currentTextComponent.SetPreParsedText(string.Empty + word[charSelect]);
                                currentLine++;
                                charactersToCut = 0;
                            }
                            else
                            {
                                charactersToCut++;
                            }
                        }
                    }
                    else if (currentTextComponent.text.Trim().Length == word.Length)
                    {
                        currentLine++;
                        currentLineWidth = 0.0f;
                    }
                    else
                    {
                        // Removes the overflowing word, which was appended last, so the text keeps
                        // only what fit before it.
                        currentTextComponent.SetPreParsedText(
                            currentTextComponent.text.Substring(0, currentTextComponent.text.Length - word.Length));
                        CogScaleTransformBehavior scale = currentTextComponent.GetComponent<CogScaleTransformBehavior>();
                        if ((currentTextComponent.renderer.bounds.size.y / scale.GetTotalScale().y) > _maxTextHeight)
                        {
                            _maxTextHeight = currentTextComponent.renderer.bounds.size.y / scale.GetTotalScale().y;
                        }
                        currentTextComponent.SetPreParsedText(currentTextComponent.text.TrimStart());
                        currentTextComponent.SetPreParsedText(currentTextComponent.text + " ");

                        if (_textLines.Count <= currentLine)
                        {
                            _textLines.Add(new List<GameObject>());
                        }

                        // The finished object goes on the current line; the word then moves to a
                        // fresh object from the same prefab on the next line.
                        _textLines[currentLine].Add(newLine);

                        currentLineWidth = 0.0f;

                        // Instantiate a new gameobject, make our new CogTextMesh component and clear the text so we can start fresh.
                        object newRef = Instantiate(Resources.Load(objectToLoad));
                        newLine = (GameObject) newRef;
                        newLine.GetComponent<CogScaleTransformBehavior>().SetParent(this.gameObject.transform);
                        currentTextComponent = newLine.GetComponent<CogTextMesh>();
                        currentTextComponent.SetPreParsedText(word);
                        currentLine++;

                        // Every wrapped piece of a button is wired to the same key, so clicking
                        // any piece sends the same message.
                        if (objectToLoad == ButtonPath)
                        {
                            CogButton button = newLine.GetComponent<CogButton>();
                            button.ButtonPressedEvent += OnButtonPressed;
                            button.messageName = kvp.Key;
                        }
                    }


                }
            }
            CogScaleTransformBehavior scale1 = currentTextComponent.GetComponent<CogScaleTransformBehavior>();
            if ((currentTextComponent.renderer.bounds.size.y / scale1.GetTotalScale().y) > _maxTextHeight)
            {
                _maxTextHeight = currentTextComponent.renderer.bounds.size.y / scale1.GetTotalScale().y;
            }
            // Text is normalised to no leading space and one trailing space before its width is
            // added to currentLineWidth.
            currentTextComponent.SetPreParsedText(currentTextComponent.text.TrimStart());
            currentTextComponent.SetPreParsedText(currentTextComponent.text + " ");
            currentLineWidth += currentTextComponent.renderer.bounds.size.x;

            if (_textLines.Count <= currentLine)
            {
                _textLines.Add(new List<GameObject>());
            }

            _textLines[currentLine].Add(newLine);
        }
    }

    private void PositionLines()
    {
        _totalHeight = 0;

        for (int lineNumber = 0; lineNumber < _textLines.Count; lineNumber++)
        {
            float currentLineLength = 0.0f;
            foreach (GameObject word in _textLines[lineNumber])
            {
                CogScaleTransformBehavior scaleComponent = word.GetComponent<CogScaleTransformBehavior>();
                scaleComponent.Refresh();

                CogTextMesh textMesh = word.GetComponent<CogTextMesh>();
                // Width is divided by the x scale so positions are in the same unscaled units as
                // the local-position offsets.
                float wordWidth = textMesh.renderer.bounds.size.x / scaleComponent.GetTotalScale().x;
                float xPosition = currentLineLength + WordSpacingX;
                float yPosition = -1 * (_maxTextHeight + LineSpacingOffset) * lineNumber;

                scaleComponent.AddToLocalPosition(new Vector3(xPosition, yPosition, 0.0f));
                currentLineLength += (wordWidth + WordSpacingX);
            }
            // Every line adds the same height, since one _maxTextHeight is used for all lines.
            _totalHeight += _maxTextHeight + LineSpacingOffset;
        }
    }
    /// <summary>
    /// messageName is the tag text set in CreateTextLines.
    /// </summary>
    private void OnButtonPressed(CogButton source)
    {
        string[] split = source.messageName.Split(':');
        switch (split[0])
        {
            case "unit":
                string[] args = split[1].Split(',');
                int uInstanceId = int.Parse(args[0]);
                int unitId = int.Parse(args[1]);
                int unitLevel = int.Parse(args[2]);

                // The unit instance id is looked up first; if that unit is live, its own card view
                // is built.
                CogUnitController cogUnitController = CogCombatUtil.GetUnitByUnitInstanceID(uInstanceId);
                if (cogUnitController == null)
                {
                    CogUnitData myData = CogDataManager.GetUnitData(unitId);
                    // Otherwise a fresh card is built from the unit data, at the tagged level and
                    // with the experience needed for that level.
                    CogCardInstance card = new CogCardInstance(myData.id, -1, CogCardInstance.CardState.InDeck,
                        CogUtil.GetExpNeededForLevel(unitLevel), unitLevel);
                    CogCardGUIController.BuildCard(card, null, true);
                }
                else
                {
                    CogUnitCardGUIController.BuildCard(cogUnitController);
                }
                break;
            case "card_data":
                CogItemData myDataObj = CogDataManager.GetCardData(int.Parse(split[1]));
                // A missing data id is logged and the press is ignored.
                if (myDataObj == null)
                {
                    Debug.LogError("[WARN] No data found with ID: " + split[1]);
                    return;
                }
                CogCardInstance instanceObj = new CogCardInstance(myDataObj.id, -1, CogCardInstance.CardState.InDeck, 0, 1);
                CogCardGUIController.BuildCard(instanceObj, null, true);
                break;
        }
    }

    /// <summary>
    /// Example: PixelWidth 200 on an object with total x scale 0.5 gives a limit of 100, matching
    /// the scaled rendered bounds it is compared with.
    /// </summary>
    private float GetPixelWidth(GameObject currentObject)
    {
        return PixelWidth * currentObject.GetComponent<CogScaleTransformBehavior>().GetTotalScale().x;
    }

    /// <summary>
    /// Sums the rendered widths of one line's objects; an index past the last line gives 0.
    /// </summary>
    private float GetLineWidth(List<List<GameObject>> lines, int lineNumber)
    {
        if (lines.Count <= lineNumber)
        {
            return 0;
        }
        float result = 0.0f;
        foreach (GameObject text in lines[lineNumber])
        {
            CogTextMesh mesh = text.GetComponent<CogTextMesh>();
            result += mesh.renderer.bounds.size.x;
        }
        return result;
    }
}
