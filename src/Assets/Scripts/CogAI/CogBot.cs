/*
 * Drives the computer player's turn. Update feeds one decision at a time into a CogDeedSequencer,
 * which runs each deed and then waits out the delay that deed returns before the next one. Each
 * decision first tries to play a card from hand. Failing that, it asks the UnitBrain of the
 * current subject unit for a move. When neither yields a deed, it queues a NextPhaseDeed and stops
 * until NewTurn. Across calls the bot keeps the current subject, the units already used this turn
 * and a brain per unit that lasts between turns; subclasses choose the brain through GetNewBrain,
 * and an overlay toggled by F3 shows grid influence and each unit's brain.
 */
using CogMap;
using System.Collections.Generic;
using UnityEngine;

namespace CogAI
{
    public abstract class CogBot : CogMonoBehaviour
    {
        /// <summary>
        /// Height in pixels of one debug text line; DrawUnitGUI also uses it as the indent after a
        /// unit's name.
        /// </summary>
        private const float ROW_HEIGHT = 20f;
        private static CogBot _instance;
        /// <summary>
        /// Flipped by F3 in Update; OnGUI draws nothing while it is false.
        /// </summary>
        private bool _showDebug;
        /// <summary>
        /// The unit being driven right now. It is kept across GetNextDeed calls so one unit keeps
        /// acting until it can do nothing more, then it is reset to null.
        /// </summary>
        protected CogUnitController subject;
        protected CogCombatCardBehavior cardSubject;
        protected CogDeedSequencer ds;
        /// <summary>
        /// Units the bot has finished with this turn, which CanMakeMove rejects. The list is
        /// assigned in NewTurn, and a unit can appear in it more than once.
        /// </summary>
        protected List<CogUnitController> usedThisTurn;
        /// <summary>
        /// Set once a NextPhaseDeed is chosen; Update then asks for no more deeds until NewTurn
        /// clears it.
        /// </summary>
        protected bool doneThisTurn;
        /// <summary>
        /// Cleared the first time no card in hand qualifies, so later decisions this turn go
        /// straight to combat.
        /// </summary>
        protected bool canDeployThisTurn;
        protected BotGrid grid;
        /// <summary>
        /// One brain per unit, kept between turns; GetBrain replaces an entry once its brain
        /// reports Complete.
        /// </summary>
        protected Dictionary<CogUnitController, UnitBrain> brains;
        /// <summary>
        /// Called from GetBrain whenever a unit has no brain yet or its old brain is complete.
        /// </summary>
        protected abstract UnitBrain GetNewBrain(CogUnitController subject);
        /// <summary>
        /// On first access this adds a CogOpportunisticAI component to the serialization
        /// controller's GameObject, so that subclass is the one the shared instance becomes.
        /// </summary>
        public static CogBot Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = CogCombatSerializationController.Instance.gameObject.AddComponent<CogOpportunisticAI>();
                }
                return _instance;
            }
        }

        public BotGrid Grid { get { return this.grid; } }

        /// <summary>
        /// Creates the brain map, the sequencer and the grid; Update, OnGUI and Grid all rely on
        /// them existing.
        /// </summary>
        protected override void Awake()
        {
            brains = new Dictionary<CogUnitController, UnitBrain>();
            ds = new CogDeedSequencer();
            grid = new BotGrid();
        }

        /// <summary>
        /// Clears the per-turn state, resets the actions of the bot player's units and lets every
        /// stored brain advance to the next turn, so both deploying and combat are allowed again.
        /// </summary>
        public virtual void NewTurn()
        {
            canDeployThisTurn = true;
            doneThisTurn = false;
            subject = null;
            usedThisTurn = new List<CogUnitController>();
            foreach (CogUnitController unit in this.GetBotPlayer().FriendlyUnitList)
            {
                unit.ResetActions();
            }
            foreach (UnitBrain brain in brains.Values)
            {
                brain.NextTurn();
            }
        }

        /// <summary>
        /// Decision order: a deployment while deploying is still allowed, otherwise a combat move,
        /// otherwise a NextPhaseDeed that also sets doneThisTurn and halts Update.
        /// </summary>
        public virtual Deed GetNextDeed()
        {
            Deed nextDeed = null;
            if (canDeployThisTurn)
            {
                nextDeed = GetNextDeployment();
            }
            if (nextDeed == null)
            {
                nextDeed = GetNextCombat();
            }
            if (nextDeed == null)
            {
                doneThisTurn = true;
                nextDeed = new NextPhaseDeed();
            }
            return nextDeed;
        }

        /// <summary>
        /// When the subject yields no deed, it is marked used and the method recurses. The
        /// recursion ends because CanMakeMove then rejects that unit, so each level drops one
        /// candidate until GetNextSubject returns null.
        /// </summary>
        public virtual Deed GetNextCombat()
        {
            subject = GetNextSubject();
            if (subject == null) return null;
            Deed nextDeed = GetNextMove(subject);
            if (nextDeed == null)
            {
                usedThisTurn.Add(subject);
                return GetNextCombat();
            }
            return nextDeed;
        }

        /// <summary>
        /// Spell cards go through a DeploySpellThought and unit cards through GetDeployUnitDeed.
        /// Only the lack of any qualifying card turns deploying off for the turn; a unit card with
        /// no free spawn tile just returns null.
        /// </summary>
        public virtual Deed GetNextDeployment()
        {
            cardSubject = GetNextCardSubject(CogAbilityTargetFilter.AIOrderingHint.AfterAttack, false);
            if (cardSubject == null)
            {
                canDeployThisTurn = false;
                return null;
            }
            else if (cardSubject is CogCombatCardSpell)
            {
                return new DeploySpellThought(null, cardSubject as CogCombatCardSpell).GetNextDeed();
            }
            else if (cardSubject as CogCombatCardUnit)
            {
                return GetDeployUnitDeed(cardSubject as CogCombatCardUnit);
            }
            return null;
        }

        /// <summary>
        /// Deploys onto the first empty spawn tile of the active player. For example, with empty
        /// tiles A and B the unit goes on A; with none, null is returned and GetNextDeed falls
        /// through to combat.
        /// </summary>
        public virtual Deed GetDeployUnitDeed(CogCombatCardUnit cardUnit)
        {
            List<CogSpawnTile> spawnTiles = CogGamePhaseController.Instance.activePlayer.GetEmptySpawnTiles();
            if (spawnTiles.Count > 0)
            {
                return new DeployUnitDeed(CogGamePhaseController.Instance.activePlayer, cardUnit, spawnTiles[0].currentTile);
            }
            return null;
        }

        /// <summary>
        /// Keeps the current subject while it can still act and action points remain; otherwise
        /// that subject is marked used. With no action points left it returns null, which ends the
        /// combat part of the turn.
        /// </summary>
        public CogUnitController GetNextSubject()
        {
            if (subject != null)
            {
                if (CanMakeMove(subject) && CogGamePhaseController.Instance.HasAp)
                {
                    return this.subject;
                }
                else
                {
                    usedThisTurn.Add(this.subject);
                    this.subject = null;
                }
            }
            if (!CogGamePhaseController.Instance.HasAp)
            {
                return null;
            }

            List<CogUnitController> units = CogCombatController.Instance.GetPlayerTwoUnitList();

            // The comparison b minus a sorts by descending priority, so heroes come first.
            units.Sort((a, b) => GetUnitPriority(b) - GetUnitPriority(a));
            // The loop does not stop at a match, so subject ends as the last unit in sorted order
            // that can still act; if none can, it stays null.
            foreach (CogUnitController unit in units)
            {
                if (CanMakeMove(unit))
                {
                    subject = unit;
                }
            }
            return subject;
        }

        /// <summary>
        /// Works on a copy of the hand sorted by descending card priority and returns the first
        /// usable card still in hand. A spell counts only if its targeter reports it available for
        /// the given ordering hint; other cards are skipped when spellsOnly is set.
        /// </summary>
        public virtual CogCombatCardBehavior GetNextCardSubject(CogAbilityTargetFilter.AIOrderingHint order, bool spellsOnly = false)
        {
            List<CogCombatCardBehavior> cards = new List<CogCombatCardBehavior>(CogGamePhaseController.Instance.activePlayer.deckController.GetHand());
            cards.Sort((a, b) => GetCardPriority(b) - GetCardPriority(a));
            foreach (CogCombatCardBehavior card in cards)
            {
                if (CogGamePhaseController.Instance.CanUseCard(card) && card.CardInstance.State == CogCardInstance.CardState.InHand)
                {
                    if (card is CogCombatCardSpell)
                    {
                        CogCombatCardSpell spell = (CogCombatCardSpell)card;
                        // Select(true) is called first whenever the targeter is null, before
                        // AvailableForAI is read.
                        if (spell.targeter == null)
                        {
                            spell.Select(true);
                        }
                        if (!spell.targeter.AvailableForAI(order))
                        {
                            continue;
                        }
                    }
                    else if (spellsOnly)
                    {
                        continue;
                    }
                    return card;
                }
            }
            return null;
        }

        /// <summary>
        /// Mines rank 10, soldiers 5, and all other cards, along with any card that cannot be used
        /// now, rank 0.
        /// </summary>
        private int GetCardPriority(CogCombatCardBehavior card)
        {
            if (!CogGamePhaseController.Instance.CanUseCard(card))
            {
                return 0;
            }
            if (card.CardData.CardType == CogConstants.CardType.Mine)
            {
                return 10;
            }
            if (card.CardData.CardType == CogConstants.CardType.Soldier)
            {
                return 5;
            }
            return 0;
        }

        /// <summary>
        /// Heroes get 1000. Every other unit scores 50 per 165 base damage plus 50 per 575 base
        /// maximum hit points, rounded. For example, 82.5 damage and 575 HP give 25 + 50 = 75.
        /// </summary>
        private int GetUnitPriority(CogUnitController unit)
        {
            if (unit is CogHeroController)
            {
                return 1000;
            }
            float attack = unit.GetBaseAttribute(CogConstants.UnitAttribute.Damage) / 165f;
            float health = unit.GetBaseAttribute(CogConstants.UnitAttribute.MaximumHitPoints) / 575f;
            float value = attack * 50 + health * 50;
            return Mathf.RoundToInt(value);
        }

        /// <summary>
        /// True for a living unit not yet used this turn that can still move, use its ability,
        /// activate a mine or attack.
        /// </summary>
        private bool CanMakeMove(CogUnitController unit)
        {
            if (usedThisTurn.Contains(unit)) return false;

            if (unit.IsDead()) return false;

            if (unit.CanMoveThisTurn() || unit.CanActivateAbilityThisTurn || unit.CanActivateAMineThisTurn() || unit.CanAttackThisTurn())
            {
                return true;
            }
            return false;
        }

        public CogCombatPlayerController GetBotPlayer()
        {
            return CogCombatController.Instance.GetPlayer(2);
        }

        /// <summary>
        /// Returns the stored brain while it is incomplete. Otherwise it builds a new brain through
        /// GetNewBrain, carries over the old brain's attempt count and puts the new one in the old
        /// one's place.
        /// </summary>
        protected UnitBrain GetBrain(CogUnitController subject)
        {
            if (subject == null) return null;
            UnitBrain brain = null;
            int attempts = 0;
            if (brains.ContainsKey(subject))
            {
                brain = brains[subject];
            }
            if (brain != null)
            {
                attempts = brain.GetAttempts();
                if (!brain.Complete)
                {
                    return brain;
                }
            }
            brain = GetNewBrain(subject);
            // Attempts start at 0 for a unit's first brain; later brains inherit the count from
            // the one they replace.
            brain.SetAttempts(attempts);
            if (brains.ContainsKey(subject))
            {
                brains.Remove(subject);
            }
            brains.Add(subject, brain);
            return brain;
        }

        /// <summary>
        /// Yields nothing when the brain is done for the turn, complete, or refuses another
        /// attempt; GetNextCombat then treats the unit as used.
        /// </summary>
        public virtual Deed GetNextMove(CogUnitController subject)
        {
            if (subject == null) return null;
            UnitBrain brain = GetBrain(subject);
            if (brain == null || brain.DoneThisTurn) return null;

            if (!brain.Complete && brain.MakeAttempt())
            {
                return brain.GetNextDeed();
            }
            return null;
        }

        protected override void Update()
        {
            if (Input.GetKeyDown(KeyCode.F3))
            {
                _showDebug = !_showDebug;
            }

            // Nothing happens while the previous deed's delay is running or once the turn has been
            // handed over.
            if (ds.Ready() == false || doneThisTurn)
            {
                return;
            }

            // ExecuteNext returns false when the queue is empty. A new decision is then pushed and
            // run at once, so each Update starts at most one deed.
            if (ds.ExecuteNext() == false)
            {
                ds.Push(GetNextDeed());
                ds.ExecuteNext();
            }
        }

        /// <summary>
        /// Debug overlay: labels every grid node created so far, then lists the bot's units other
        /// than shrines, one block per unit.
        /// </summary>
        private void OnGUI()
        {
            if (!_showDebug) return;

            foreach (FieldNode fnode in this.grid.GetFieldNodes())
            {
                DrawFieldNode(fnode);
            }

            List<CogUnitController> units = CogCombatController.Instance.GetPlayerTwoUnitList();

            // The current subject is listed first, then untouched units, then used ones.
            units.Sort((a, b) => GetDebugUnitPriority(b) - GetDebugUnitPriority(a));

            Vector2 row = new Vector2(10, 100);
            foreach (CogUnitController unit in units)
            {
                if (unit is CogShrineController) continue;

                DrawUnitGUI(ref row, unit);
                row.y += ROW_HEIGHT;
            }
        }

        private int GetDebugUnitPriority(CogUnitController unit)
        {
            if (usedThisTurn.Contains(unit))
            {
                return -1;
            }
            if (unit == this.subject)
            {
                return 1;
            }
            return 0;
        }

        private void DrawFieldNode(FieldNode fnode)
        {
            // Nodes whose x influence is within 0.001 of zero are not drawn at all, so their y
            // influence is never shown either.
            if (Mathf.Abs(fnode.Influence.x) < 0.001)
            {
                return;
            }
            GUI.enabled = true;

            CogMap.Node node = fnode.node;
            Vector3 position = CogMapController.Instance.GridspaceToMapspace(new Vector2(node.col, node.row));
            position.x += 0.5f;
            position.y += 0.5f;
            Vector3 guip = Camera.main.WorldToScreenPoint(position);
            // GUI coordinates run down from the top of the screen while screen points run up from
            // the bottom, hence the flip.
            Rect rect = new Rect(guip.x, Screen.height - guip.y, 100, 100);
            GUI.enabled = true;
            GUI.color = Color.yellow;

            GUI.Label(rect, "{" + node.col + "," + node.row + "}");
            if (fnode.Influence.x != 0)
            {
                GUI.color = Color.green;
                guip.y += 16;
                rect = new Rect(guip.x, Screen.height - guip.y, 100, 100);
                GUI.Label(rect, "" + fnode.Influence.x);
            }
            if (fnode.Influence.y != 0)
            {
                GUI.color = Color.red;
                guip.y += 16;
                rect = new Rect(guip.x, Screen.height - guip.y, 100, 100);
                GUI.Label(rect, "" + fnode.Influence.y);
            }
            GUI.enabled = false;
        }

        /// <summary>
        /// Draws one unit's name and tile, then its brain text below it when it has a brain. It
        /// moves pos.y past the brain text through the ref parameter, so the caller's next row does
        /// not overlap.
        /// </summary>
        private void DrawUnitGUI(ref Vector2 pos, CogUnitController unit)
        {
            Rect guiline = new Rect(pos.x, pos.y, 550, ROW_HEIGHT);

            bool isUsed = usedThisTurn.Contains(unit);

            GUI.enabled = true;
            Vector2 tile = unit.GetTile();
            if (isUsed)
            {
                GUI.color = Color.gray;
            }
            // Checked after the used test, so the current subject is green even if it is also
            // marked used.
            if (unit == subject)
            {
                GUI.color = Color.green;
            }

            GUI.Label(guiline, unit.UnitData.DisplayName + ", " + "(" + tile.x + "," + tile.y + ")");
            guiline.x += ROW_HEIGHT;
            if (brains.ContainsKey(unit))
            {

                UnitBrain brain = brains[unit];
                string brainString = brain.ToString();

                guiline.y += ROW_HEIGHT;
                // Brain text with two newlines gets 3 lines, 60 pixels.
                guiline.height = ROW_HEIGHT * (CountNewlines(brainString) + 1);
                GUI.Label(guiline, brainString);
                guiline.y += guiline.height;
                pos.y = guiline.y;
            }
            GUI.color = Color.white;
        }

        /// <summary>
        /// Counts newlines after position 0. The first search starts at index 1, so "a\nb\nc" gives
        /// 2, while a newline at position 0 is not counted.
        /// </summary>
        private int CountNewlines(string line)
        {
            int count = 0;
            int index = 0;
            while (true)
            {
                index = line.IndexOf('\n', index + 1);
                if (index > 0)
                {
                    count++;
                    continue;
                }
                break;
            }
            return count;
        }
    }
}
