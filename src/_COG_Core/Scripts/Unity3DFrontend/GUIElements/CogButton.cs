/*
 * Turns Unity's mouse callbacks into button events. OnMouseDown raises ButtonDownEvent.
 * OnMouseUpAsButton goes through the overridable OnSelfPressed to ButtonPressedEvent and the
 * optional notification, and a second release within 0.3 seconds also raises DoublePressedEvent.
 * While SetEnabled(false) is in force, none of these fire. Awake keeps the CogTextMesh of a child
 * named Label, and UpdateButton recolours it from the mouse-over and enabled flags whenever either
 * changes. The button registers itself with CogGuiController.Instance in Awake and removes itself
 * in OnDestroy, each only when that instance exists.
 */
using UnityEngine;

/// <summary>
/// A button pressed by the mouse: fires its events and, when messageName is set, sends it as a notification.
/// </summary>
public class CogButton: CogMonoBehaviour
{
    public delegate void ButtonHandlerDelegate(CogButton source);

    public event ButtonHandlerDelegate ButtonPressedEvent;
    public event ButtonHandlerDelegate ButtonDownEvent;
    public event ButtonHandlerDelegate DoublePressedEvent;

    public string messageName;
    public bool UseMouseOver = true;
    public Color InitialLabelColor = Color.white;
    public Color MouseOverLabelColor = Color.white;

    private const float DOUBLE_PRESS_TIME = 0.3f;
    private static Color DISABLED_COLOR = new Color(0.5f, 0.5f, 0.5f);

    private bool _enabled = true;
    private bool _mouseIsOver;
    private float _lastPressTime = float.MinValue;
    private CogTextMesh _label;

    public bool MouseIsOver
    {
        get
        {
            return _mouseIsOver;
        }
        set
        {
            // Only a real change recolours the label, so a repeated enter or exit with the same
            // value does nothing.
            if (_mouseIsOver != value)
            {
                _mouseIsOver = value;
                UpdateButton();
            }
        }
    }

    #region Unity MonoBehavior Methods

    protected override void Awake()
    {
        base.Awake();

        // If there is no Label child, or it has no CogTextMesh, _label stays null and UpdateButton
        // never recolours anything.
        Transform label = CogTransform.FindChild("Label");
        if (label != null)
        {
            _label = label.GetComponent<CogTextMesh>();
        }
        if (_label != null)
        {
            // The label's colour at Awake replaces the Inspector value, so UpdateButton falls back
            // to it when the mouse leaves.
            InitialLabelColor = _label.color;
        }
        if (CogGuiController.Instance != null)
        {
            CogGuiController.Instance.AddButton(this);
        }
    }

    protected override void OnDestroy()
    {
        if (CogGuiController.Instance != null)
        {
            CogGuiController.Instance.RemoveButton(this);
        }
        base.OnDestroy();
    }

    protected virtual void OnMouseEnter()
    {
        MouseIsOver = true;
    }

    protected virtual void OnMouseExit()
    {
        MouseIsOver = false;
    }

    protected virtual void OnMouseDown()
    {
        // Presses on a disabled button are dropped here, before any subscriber sees them.
        if (_enabled && ButtonDownEvent != null)
        {
            ButtonDownEvent(this);
        }
    }

    protected virtual void OnMouseUpAsButton()
    {
        if (!_enabled)
        {
            return;
        }

        // Example: a release at time 5.0 stores 5.0, and one at 5.2 gives 0.2 < 0.3, a double
        // press. _lastPressTime then resets to float.MinValue, so a third release at 5.4 is a new
        // single press rather than another double. The starting value float.MinValue likewise
        // keeps the first press from counting as double.
        bool doublePressed = Time.time - _lastPressTime < DOUBLE_PRESS_TIME;
        _lastPressTime = doublePressed ? float.MinValue : Time.time;

        // A double press still calls OnSelfPressed first, so ButtonPressedEvent fires on both
        // releases and DoublePressedEvent follows on the second.
        OnSelfPressed(this);

        if (doublePressed && DoublePressedEvent != null)
        {
            DoublePressedEvent(this);
        }
    }

    #endregion

    /// <summary>
    /// Overrides such as CogFulfillmentButton's call this base first, which keeps the event and the
    /// notification.
    /// </summary>
    protected virtual void OnSelfPressed(CogButton source)
    {
        if (ButtonPressedEvent != null)
        {
            ButtonPressedEvent(source);
        }
        // A null or empty messageName sends no notification.
        if (!string.IsNullOrEmpty(messageName))
        {
            CogNotificationController.Instance.SendNotification(messageName);
        }
    }

    public void SetEnabled(bool enable, bool changeColor = true)
    {
        _enabled = enable;

        if (changeColor)
        {
            // White restores full colour, while a disabled button tints everything under its
            // object to grey 0.5.
            CogUtil.SetRecursiveColor(gameObject, enable ? Color.white : DISABLED_COLOR);
        }
        UpdateButton();
    }

    public void FadeAndSetEnabled(bool enable)
    {
        // The fade takes the place of the grey tint, so SetEnabled gets changeColor false and only
        // updates the flag and the label colour.
        CogUtil.FadeRecursive(gameObject, 0.2f, enable ? 1f : 0f);
        SetEnabled(enable, false);
    }

    /// <summary>
    /// Shows the mouse-over colour on the label while the mouse is over an enabled button.
    /// </summary>
    public void UpdateButton()
    {
        if (UseMouseOver && _label != null)
        {
            _label.ChangeColor(_mouseIsOver && _enabled ? MouseOverLabelColor : InitialLabelColor);
        }
    }
}
