/*
 * Applies a player-wide condition, found by key among the game-logic prefabs, to the player who
 * owns the targeted unit. When allowMultiple is false, the code can first strip existing
 * conditions with the same key. It then refuses to stack. It can also treat the removal as the
 * whole effect and skip applying the new buff. Otherwise the condition component is set up with
 * buffDuration and notified that it has come into play. Only then is it added to the player's
 * condition list.
 */
using UnityEngine;
using System.Collections.Generic;

public class CogPlayerBuffAbilityFunction : CogAbilityFunction
{
    public string buffConditionKey = string.Empty;
    
    public int buffDuration;

    /// <summary>
    /// When true, the duplicate handling below is skipped entirely and any number of same-key buffs
    /// can stack.
    /// </summary>
    public bool allowMultiple = true;

    /// <summary>
    /// Only read when allowMultiple is false.
    /// </summary>
    public bool RemoveExistingDuplicates;
    /// <summary>
    /// Has effect only together with RemoveExistingDuplicates, and only when at least one condition
    /// was actually removed.
    /// </summary>
    public bool SkipApplyIfRemovedExisting;
	
    // Tempory buffs
    protected Dictionary<CogUnitController, List<CogUnitCondition>> _buffs;

    /// <summary>
    /// Overwritten on every DoEffect with the owner of the latest target.
    /// </summary>
    private CogCombatPlayerController targetPlayer;

    public override bool DoEffect(ICogTargetable target, Dictionary<string, object> notificationData)
    {
		if (!(target is CogUnitController))
            return false;
		
		targetPlayer = ((CogUnitController)target).OwningPlayer;

        bool skipApply = false;
        if (!allowMultiple)
        {
            if (RemoveExistingDuplicates)
            {
                // Matches are collected first and removed in a second loop, because removing items
                // from PlayerConditions while enumerating it would break the enumeration.
                List<CogPlayerCondition> removeList = new List<CogPlayerCondition>();
                foreach (CogPlayerCondition condition in targetPlayer.PlayerConditions)
                {
                    if (condition.ConditionKey == buffConditionKey)
                    {
                        removeList.Add(condition);
                    }
                }
                foreach (CogPlayerCondition condition in removeList)
                {
                    Debug.Log("[mg] Removing existing condition of same key... " + buffConditionKey);
                    targetPlayer.PlayerConditions.Remove(condition);
                    if (SkipApplyIfRemovedExisting) skipApply = true;
                }
            }
            if (!allowMultiple)
            {
                // After any removal above, this finds nothing. So it only rejects when duplicates
                // were kept, meaning RemoveExistingDuplicates is false.
                foreach (CogPlayerCondition condition in targetPlayer.PlayerConditions)
                {
                    if (condition.ConditionKey == buffConditionKey)
                    {
                        Debug.LogWarning("[WARN] Target already has buff");
                        return false;
                    }
                }
            }

            // Returns true so the removal counts as the ability having taken effect, even though
            // no new buff is added.
            if (skipApply)
            {
                Debug.Log("[mg] Removed existing buff and skipping apply on this one: " + buffConditionKey + " this: " + this);
                return true;
            }
        }

		// The condition key doubles as the prefab name. The search is limited to the
		// PlayerConditions logic type.
		GameObject conditionPrefab = CogAssetController.LoadGameLogicPrefab(buffConditionKey, new CogConstants.GameLogicType[] { CogConstants.GameLogicType.PlayerConditions });
		if (conditionPrefab == null)
		{
			Debug.LogError("[ERROR] Could not find buff with key: " + buffConditionKey);
			return false;
		}
		
        // The component is taken from the loaded prefab object. Setup and OnEffectComesIntoPlay
        // must run before it is added to the list, so it is already configured when listed.
        CogPlayerCondition buffClone = conditionPrefab.GetComponent<CogPlayerCondition>();
		buffClone.Setup(buffDuration, false, buffConditionKey, null);
		buffClone.OnEffectComesIntoPlay(targetPlayer);

		targetPlayer.PlayerConditions.Add(buffClone);
		
        return true;
    }

    public override string[] GetTextureAtlasPaths() { return null; }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}
