/*
 * Game events enter the log through the static Add*Message methods, which each build a localized
 * string from the Game language file and pass it to the combat GUI controller if one exists. Rows
 * are added through AddActionToCurrentTurn, which writes a turn header first whenever the game
 * phase's turn differs from the last one logged. AddLine then stacks each row below the earlier
 * ones, grows the panel's content height, refreshes the line masks and scrolls to the bottom.
 * Awake must run before any row is added, because it caches the scroll panel that rows are
 * parented to.
 */
using UnityEngine;

/// <summary>
/// The combat battle log ("BattleLog/BattleLogGui"): a scrolling list of lines grouped by turn.
/// The static Add*Message methods word the game's events; #unit and #card_data tags become buttons that show the card.
/// </summary>
public class CogBattleLogController : CogMonoBehaviour
{
  /// <summary>
  /// Gap added below each row, on top of the row's own text height.
  /// </summary>
  public float HeightOffset = 10.0f;

  private CogScrollPanel _scrollPanel;
  /// <summary>
  /// Running height of all rows and gaps so far. Its negative is the y offset of the next row.
  /// </summary>
  private float _totalHeight;
  /// <summary>
  /// The turn that the last header was written for. A value of -1 means no header has been written
  /// yet.
  /// </summary>
  private int _turn = -1;

  #region Unity MonoBehavior Methods

  protected override void Awake()
  {
    base.Awake();
    // Cached once. Every row is parented under this panel, and its content height is kept equal to
    // _totalHeight.
    _scrollPanel = CogTransform.FindChild("BattleLogList").GetComponent<CogScrollPanel>();
  }

  #endregion

  #region Lines

  public void AddActionToCurrentTurn(string message)
  {
    CogGamePhaseController phase = CogGamePhaseController.Instance;
    // Without an active player, no header is written and _turn keeps its old value. The header
    // then comes with the first message after a player is active.
    if (phase.Turn != _turn && phase.activePlayer != null)
    {
      _turn = phase.Turn;
      AddLine(GetString("combatTurnHeader", _turn.ToString(), phase.activePlayer.Username));
    }
    AddLine(message);
  }

  private void AddLine(string message)
  {
    GameObject line = new GameObject();
    line.name = "BattleLogLine";
    CogScaleTransformBehavior lineScale = line.AddComponent<CogScaleTransformBehavior>();
    // Rows grow downward. With HeightOffset 10 and rows 20 and 30 high, the rows sit at y 0 and
    // -30, and the third row at -70.
    lineScale.AddToLocalPosition(new Vector3(0, -1.0f * _totalHeight, 0));
    lineScale.SetParent(_scrollPanel.CogTransform);

    CogTextGroupingBehavior text = line.AddComponent<CogTextGroupingBehavior>();
    text.InitWithString(message);

    // Continuing the example, the total goes 0 → 30 → 70 as each row adds its height plus the gap.
    _totalHeight += HeightOffset + text.TotalHeight;
    _scrollPanel.ContentHeight = _totalHeight;
    // Each mask finds its scroll panel by walking up its parents, then hides its row if the row is
    // outside the viewable area.
    UpdateMasking();
    // Called after ContentHeight is updated, so the scroll accounts for the row just added.
    _scrollPanel.ScrollToBottom();
  }

  public void EnableScroll(bool enable)
  {
    _scrollPanel.EnableScroll = enable;
  }

  public void UpdateMasking()
  {
    foreach (CogBattleLogLineMask mask in GetComponentsInChildren<CogBattleLogLineMask>())
    {
      mask.InitializeLineMask();
    }
  }

  #endregion

  #region Messages

  public static void AddAttackMessage(CogAttackInfo attackInfo)
  {
    Add(GetString("combatAttacked", UnitTag(attackInfo.Attacker), UnitTag(attackInfo.Defender)));
  }

  public static void AddDamageMessage(CogAttackInfo attackInfo)
  {
    Add(GetString("combatTookDamage", UnitTag(attackInfo.Defender), attackInfo.AppliedDamage.ToString()));
  }

  public static void AddDeathMessage(CogUnitController unit)
  {
    Add(GetString("combatDied", UnitTag(unit)));
  }

  public static void AddHealMessage(CogUnitController unit, int amount)
  {
    Add(GetString("combatHealed", UnitTag(unit), amount.ToString()));
  }

  public static void AddTrapMessage(CogUnitController unit, CogTrapTile trap)
  {
    Add(GetString("combatTriggeredTrap", UnitTag(unit)));
  }

  public static void AddPassiveAbilityMessage(CogUnitController unit, CogAbilityData abilityData)
  {
    Add(GetString("combatAbilityTriggered", UnitTag(unit), abilityData.DisplayName));
  }

  public static void AddActivatedAbilityMessage(CogUnitController unit, CogAbilityData abilityData)
  {
    Add(GetString("combatUsedAbility", UnitTag(unit), abilityData.DisplayName));
  }

  public static void AddSpellMessage(CogCardInstance card)
  {
    Add(GetString("combatCastSpell", PlayerName(CogGamePhaseController.Instance.activePlayer), CardTag(card)));
  }

  public static void AddEnhancementMessage(CogCardInstance card, CogUnitController target)
  {
    Add(GetString("combatEquipped", PlayerName(CogGamePhaseController.Instance.activePlayer), CardTag(card), UnitTag(target)));
  }

  public static void AddBuildMineMessage(CogUnitController unit)
  {
    Add(GetString("combatStartedMine", UnitTag(unit)));
  }

  public static void AddMineDamagedMessage(CogUnitController unit, CogMineController mine)
  {
    Add(GetString("combatDamagedMine", UnitTag(unit), mine.UnitData.DisplayName));
  }

  public static void AddMineCompletedMessage(CogMineController mine)
  {
    Add(GetString("combatCompletedMine", mine.UnitData.DisplayName));
  }

  public static void AddMineDestroyedMessage(CogMineController mine)
  {
    Add(GetString("combatDestroyedMine", mine.UnitData.DisplayName));
  }

  public static void AddDeploymentMessage(CogUnitController unit)
  {
    Add(GetString("combatDeployed", PlayerName(unit.ControllingPlayer), UnitTag(unit)));
  }

  /// <summary>
  /// All static messages pass through here, so the log stays silent when no combat GUI exists.
  /// </summary>
  private static void Add(string message)
  {
    // the map editor runs combat without its GUI
    if (CogCombatGuiController.Instance != null)
    {
      CogCombatGuiController.Instance.AddBattleLogAction(message);
    }
  }

  /// <summary>
  /// For a missing key, Localization returns the key itself with its {n} placeholders still
  /// substituted.
  /// </summary>
  private static string GetString(string key, params object[] parameters)
  {
    return Localization.GetLocalizedString(LocalizationSettings.LanguageFiles.Game, key, parameters);
  }

  private static string UnitTag(CogUnitController unit)
  {
    // Produces, for instance id 12, unit data id 7 and level 2, the tag "#unit:12,7,2".
    return "#unit:" + unit.UnitInstanceId + "," + unit.UnitData.id + "," + unit.CardLevel;
  }

  private static string CardTag(CogCardInstance card)
  {
    return "#card_data:" + card.ItemData.id;
  }

  private static string PlayerName(CogCombatPlayerController player)
  {
    // The local player is shown by the localized "combatYou" string. Any other player is shown by
    // username.
    return player == CogCombatController.Instance.LocalPlayer ? GetString("combatYou") : player.Username;
  }

  #endregion
}
