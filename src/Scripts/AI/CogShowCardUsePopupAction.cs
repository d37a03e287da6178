/*
 * Shows a card-use popup for a card id and blocks the sequencer for a fixed 0.75 seconds of real
 * time, since the ActionLength setter ignores assigned values. Play starts the base timer first,
 * then instantiates the popup prefab and hands it the card data looked up by id.
 */
using UnityEngine;

/**
 * This action will create an appropriate Popup
 * and block until the given amount of time has passed.
 */
public class CogShowCardUsePopupAction : CogGenericBlockingAction {
  public enum CardUseType {
    Deploy,
    Use
  }

  private float _actionStartTime;
  private CardUseType _type;
  private long _id;

  //*****
  //***** PUBLIC INTERFACE
  //*****

  public CogShowCardUsePopupAction(CardUseType useType, long id) {
    _type = useType;
    _id = id;
  }

  public override float ActionLength {
    get {
      return 0.75f;
    }

    set {
    }
  }

  //*****
  //***** IMPLEMENTATIONS
  //*****
  public override void Play() {
    base.Play();
    GameObject obj = (GameObject)Object.Instantiate(CogAssetController.LoadResource("gui/CardUsePopup", string.Empty, true));
    CogCardUsePopupBehavior popupController = (CogCardUsePopupBehavior)obj.GetComponent<CogCardUsePopupBehavior>();
    switch (_type) {
      case CardUseType.Deploy:
        popupController.SetCardUsed(CogDataManager.GetCardData(_id));
        break;
      // In the Use case, an error is logged when the card data lookup returns null, but the value
      // is still passed to the popup.
      case CardUseType.Use:
        CogItemData cardData = CogDataManager.GetCardData(_id);
        if(cardData == null) {
          Debug.LogError("Failed to load card data for " + _id);
        }
        popupController.SetCardUsed(cardData);
        break;
    }
  }
}
