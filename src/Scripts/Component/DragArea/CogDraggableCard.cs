/*
 * Card entry that rebuilds a sort key from its card's costs, type, level and ID whenever the card
 * is set, and compares by that key so a drag area's Sort orders cards by it. Awake finds the
 * blocker button that Start subscribes to the press handler.
 */
using UnityEngine;

public class CogDraggableCard : CogDraggableObject 
{
	public CogCollectionScreenController collectionController;

    public CogCardGUIController cardGui;

    private CogCardInstance _cardInstance;
	public CogCardInstance cardInstance
	{
        get
        {
            return _cardInstance;
        }
        // The key changes only when the card has data; otherwise the old key stays.
        set
        {
            _cardInstance = value;

            CogCardData dataInstance = cardInstance.CardData;

            if (dataInstance != null)
            {
                // ComparisonString = inverted total cost, type, inverted level, card id
                int totalCost = (dataInstance.DeployCostGold + dataInstance.DeployCostEmerald + dataInstance.DeployCostAmethyst + dataInstance.DeployCostNeutral);
                // Total cost 3 and level 2 give "97-" + type number + "-x-" + ID, as 'z' - 2 is
                // 'x'; keys compare as text.
                this.ComparisonString = string.Empty + (100 - totalCost) + "-" + GetSortedCardTypeNum(cardInstance.CardData.CardType) + "-" + (char)((int)('z') - (cardInstance.CardLevel)) + "-" + cardInstance.CardID;    
            }
        }
	}
	public string ComparisonString;

	protected override void Awake () 
	{
		base.Awake();
		myButton = CogTransform.FindChild("CardContent").FindChild("CardBlocker").GetComponent<CogButton>();	

        cardGui = gameObject.GetComponent<CogCardGUIController>();

        scaleBehavior.scaleWithDevice = false;
	}

	protected override void Start()
	{
		base.Start();

		myButton.ButtonPressedEvent += OnSinglePressed;
	}

    /// <summary>
    /// Empty, so opacity changes do nothing for cards.
    /// </summary>
    protected override void SetOpacity(float opacity)
    {
    }

    protected virtual void OnSinglePressed(CogButton source)
    {
    }


    public override int CompareTo(CogDraggableObject obj) 
    {       
        if (obj is CogDraggableCard)
        {
            CogDraggableCard card = obj as CogDraggableCard;
            // A card without an instance compares equal; non-card objects use the base comparison.
            if (card.cardInstance == null)
            {
                return 0;
            }

            return string.Compare(this.ComparisonString, card.ComparisonString);
        }

        return base.CompareTo(obj);
    }
}
