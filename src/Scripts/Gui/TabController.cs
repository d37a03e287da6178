/*
 * Keeps a row of tabs, set in the inspector, so that one tab at a time shows its selected sprite
 * and label colour. Awake caches each tab's Label text mesh in the same order as Tabs, and the
 * select and deselect helpers index both arrays with the same tab number. Each tab picks left,
 * middle or right sprite names by its position. Start applies the initial looks and SelectTab
 * moves the selection later.
 */
using UnityEngine;

public class CogTabController : CogMonoBehaviour
{
    public tk2dBaseSprite[] Tabs;
    public string LeftSelectedSpriteName = "filter_btn_left_selected";
    public string LeftDeselectedSpriteName = "filter_btn_left";
    public string MiddleSelectedSpriteName = "filter_btn_middle_selected";
    public string MiddleDeselectedSpriteName = "filter_btn_middle";
    public string RightSelectedSpriteName = "filter_btn_right_selected";
    public string RightDeselectedSpriteName = "filter_btn_right";
    public Color UnselectedTabLabelColor = new Color(1f, 1f, 1f, 1f);

    public Color SelectedTabLabelColor = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// -1 means no tab is selected; only SelectTab changes it.
    /// </summary>
    private int _selectedTab = -1;
    private CogTextMesh[] _tabLabels;
    
    protected override void Awake()
    {
        base.Awake();

        _tabLabels = new CogTextMesh[Tabs.Length];

        int iterator = 0;
        foreach (tk2dBaseSprite tab in Tabs)
        {
            // _tabLabels[i] pairs with Tabs[i]; each tab needs a child named Label.
            _tabLabels[iterator++] = tab.transform.FindChild("Label").GetComponent<CogTextMesh>();
        }
    }

    protected override void Start()
    {
        base.Start();

        for (int i = 0; i < Tabs.Length; ++i)
        {
            CogButton button = Tabs[i].GetComponent<CogButton>();

            if (button != null)
            {
                button.InitialLabelColor = UnselectedTabLabelColor;
            }

            // Matches only if SelectTab ran before Start, in which case its look is applied again
            // here.
            if (i == _selectedTab)
            {
                SetTabToSelected(i);
            }
            else
            {
                CogButton btn = Tabs[i].GetComponent<CogButton>();
                // Tabs whose button is missing or disabled keep their current sprite and colour.
                if (btn != null && btn.enabled)
                {
                    SetTabToDeselected(i);
                }
            }

        }
    }

    public void SelectTab(int tabNumber)
    {
        // Deselecting first keeps a single tab selected; choosing the already selected tab
        // deselects and reselects it, so it ends selected.
        if (_selectedTab != -1)
        {
            SetTabToDeselected(_selectedTab);
        }

        SetTabToSelected(tabNumber);

        _selectedTab = tabNumber;
    }

    private void SetTabToDeselected(int tabNumber)
    {
        // Position picks the sprite: with 4 tabs, tab 0 is left, 1 and 2 middle, 3 right; with a
        // single tab, tab 0 takes the left sprite because that check comes first.
        if (tabNumber == 0)
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(LeftDeselectedSpriteName);
        }
        else if (tabNumber == Tabs.Length - 1)
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(RightDeselectedSpriteName);
        }
        else
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(MiddleDeselectedSpriteName);
        }
        _tabLabels[tabNumber].ChangeColor(UnselectedTabLabelColor, true);
        Tabs[tabNumber].GetComponent<CogButton>().UseMouseOver = true;  //Let this decide if the tab is mouseovered and selected or not
    }

    private void SetTabToSelected(int tabNumber)
    {
        if (tabNumber == 0)
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(LeftSelectedSpriteName);
        }
        else if (tabNumber == Tabs.Length - 1)
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(RightSelectedSpriteName);
        }
        else
        {
            Tabs[tabNumber].spriteId = Tabs[tabNumber].GetSpriteIdByName(MiddleSelectedSpriteName);
        }
        _tabLabels[tabNumber].ChangeColor(SelectedTabLabelColor, false);
        Tabs[tabNumber].GetComponent<CogButton>().UseMouseOver = false; //Let this decide if the tab is mouseovered and selected or not
    }
}
