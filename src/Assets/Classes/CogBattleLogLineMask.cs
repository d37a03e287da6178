using UnityEngine;

/// <summary>
/// On a battle log or chat text row: hides the row while it is scrolled outside its CogScrollPanel's viewable area.
/// </summary>
public class CogBattleLogLineMask : CogMonoBehaviour
{
  private CogScrollPanel _scrollPanel;

  public void InitializeLineMask()
  {
    for (Transform parent = CogTransform.parent; parent != null && _scrollPanel == null; parent = parent.parent)
    {
      _scrollPanel = parent.GetComponent<CogScrollPanel>();
    }
    UpdateVisibility();
  }

  protected override void Update()
  {
    base.Update();
    UpdateVisibility();
  }

  public void UpdateVisibility()
  {
    if (_scrollPanel == null)
    {
      return;
    }

    // how far below the top of the list this row sits
    float depth = 0.0f;
    for (Transform t = CogTransform; t != _scrollPanel.CogTransform; t = t.parent)
    {
      CogScaleTransformBehavior scale = t.GetComponent<CogScaleTransformBehavior>();
      if (scale != null)
      {
        depth -= scale.localPosition.y;
      }
    }

    float scrolled = _scrollPanel.CurrentPosition - _scrollPanel.MinPositionY;
    renderer.enabled = depth >= scrolled && depth <= scrolled + _scrollPanel.ViewableAreaDimensions.y;
  }
}
