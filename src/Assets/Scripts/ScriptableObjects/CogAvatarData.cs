/*
 * Avatar item data: the constructor sets the card type to Avatar, and its display name is always
 * the localized "store.Avatar" menu entry.
 */
using CogNetwork.DeckService;
using UnityEngine;

public class CogAvatarData : CogItemData
{
    public CogAvatarData()
        : base()
    {
        CardType = CogConstants.CardType.Avatar;
    }

    public override void UpdateDisplayName()
    {
        _displayName = Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Menus, "store.Avatar");
    }
}
