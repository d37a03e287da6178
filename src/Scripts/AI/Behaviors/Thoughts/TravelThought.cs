/*
 * Moves a unit toward a target tile until it is within the threshold distance. Each GetNextDeed
 * builds the unit's movement area, picks candidate destinations with GetIdealTargets (heroes are
 * remapped onto big nodes), and returns a move deed to the nearest candidate it can reach this
 * turn, or else to a tile along the path. The thought ends when moves run out or the distance
 * condition holds.
 */
namespace CogAI {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  public class TravelThought : Thought {
    private Vector2 target;
    private int threshold;

    public TravelThought(UnitBrain brain, Vector2 target, int threshold = 0) : base(brain) {
      this.target = target;
      this.threshold = threshold;
    }

    public override Deed GetNextDeed() {
      if (Unit.MovesThisTurn <= 0) {
        return null;
      }
      // An unlimited range gives tile distances even for far tiles, which the path scan below
      // needs.
      var moveInfo = Unit.MoveBehavior.GetBotMovementArea(Unit.GetTile(), int.MaxValue);
      Vector2 newPosition = GetIncrementalTargetLocation(moveInfo);
      // Standing exactly on the target gives no move, even if a new position was chosen.
      if (Unit.GetTile() == target) {
        return null;
      }
      var targetDistance = moveInfo.tileDistance[newPosition];
      return new MoveUnitDeed(Unit, newPosition, targetDistance);
    }

    private Vector2 GetHeroTarget(Vector2 currentTarget) {
      CogMap.Node smallNode = CogMapController.Instance.GetSmallNode(currentTarget);
      List<CogMap.Node> nodes = CogMapController.Instance.GetBigNodes(smallNode);
      List<CogMap.Node> knownGood = new List<CogMap.Node>();
      foreach(var node in nodes) {
        if (CanExistOn(node)) {
          knownGood.Add(node);
        }
      }
      if (knownGood.Count == 0) {
        return Unit.GetTile();
      }
      var heroTarget = CogMapController.Instance.GetNearestBigNode(Unit.GetTile(), knownGood);
      return heroTarget.Position;
    }

    private List<Vector2> GetHeroTargets(Vector2 currentTarget, ref List<Vector2> targets) {
      CogMap.Node smallNode = CogMapController.Instance.GetSmallNode(currentTarget);
      List<CogMap.Node> nodes = CogMapController.Instance.GetBigNodes(smallNode);
      foreach (var node in nodes) {
        if (!targets.Contains(node.Position) && CanExistOn(node)) {
          targets.Add(node.Position);
        }
      }
      return targets;
    }

    private bool CanExistOn(CogMap.Node node) {
      return AIUtil.CanExistOn(Unit, node);
    }

    public List<Vector2> GetIdealTargets(Vector2 target, int range) {
      List<Vector2> targets = new List<Vector2>();
      // With range 0 the target itself is the only candidate; with a positive range, the seeded
      // target is dropped at the first unoccupied node in range, and the candidates become the
      // unoccupied nodes nearest the unit, with ties all kept.
      if (range <= 0) {
        targets.Add(target);
      } else {
        List<CogMap.Node> nodesInRange = AIUtil.GetNodesInRange(target, range);
        float closestDistance = float.MaxValue;
        targets.Add(target);
        foreach (var node in nodesInRange) {
          if(node.Unit != null) {
            continue;
          }
          var distance = AIUtil.GetDistanceTo(Unit, node.Position);
          if (distance < closestDistance) {
            closestDistance = distance;
            targets.Clear();
            targets.Add(node.Position);
          } else if(distance == closestDistance) {
            targets.Add(node.Position);
          }
        }
      }
      var retVal = new List<Vector2>();
      foreach(var selectedTarget in targets) {
        var node = CogBot.Instance.Grid.Get(selectedTarget);
        if(node.node.Unit == null) {
          retVal.Add(selectedTarget);
        }
      }
      // When every candidate is occupied, the search widens by one per call up to range 5; for
      // example, range 0 with the target occupied retries with 1, 2 and so on, and returns an
      // empty list if range 5 still finds none.
      if(retVal.Count == 0 && range < 5) {
        return GetIdealTargets(target, range + 1);
      }
      return retVal;
    }

    private Vector2 GetIncrementalTargetLocation(CogCombatUtil.tileRangeInfo moveInfo) {
      List<Vector2> incrementalTargets = new List<Vector2>();
      int moves = Unit.MovesThisTurn;

      List<Vector2> selectedTargets = GetIdealTargets(target, threshold);
      // Heroes go to the big nodes around each candidate that they can stand on, with duplicates
      // skipped.
      if (Unit is CogHeroController) {
        List<Vector2> heroTargets = new List<Vector2>();
        foreach(var selectedTarget in selectedTargets) {
          GetHeroTargets(selectedTarget, ref heroTargets);
        }
        selectedTargets = heroTargets;
      }

      if (selectedTargets.Count > 1) {
        // Nearest first by movement distance, so the first reachable candidate wins.
        selectedTargets.Sort((Vector2 a, Vector2 b) => { return moveInfo.GetTileDistance(a) - moveInfo.GetTileDistance(b); });
      }

      foreach(var selectedTarget in selectedTargets) {
        int targetDistance = moveInfo.GetTileDistance(selectedTarget);
        if (targetDistance <= moves) {
          return selectedTarget;
        }

        // Get the path to the target
        switch (Unit.CurrentMovementType) {
          case CogConstants.MovementType.Walk:
          case CogConstants.MovementType.Fly:
          case CogConstants.MovementType.Teleport:
          case CogConstants.MovementType.Jump:
          case CogConstants.MovementType.Any:
            incrementalTargets = Unit.MoveBehavior.ReconstructPathTo(selectedTarget);
            break;
        }
        // Find the location in the path where we can reach it
        for (int index = 0; index < incrementalTargets.Count; index++) {
          Vector2 pathPosition = incrementalTargets[index];
          if (!moveInfo.tileDistance.ContainsKey(pathPosition)) {
            continue;
          }
          targetDistance = moveInfo.tileDistance[pathPosition];
          if(moves == 1) {
            targetDistance -= 1;
          }
          if (targetDistance <= moves) {
            if (!CanExistOn(CogMapController.Instance.GetNode(pathPosition))) {
              break;
            }
            return pathPosition;
          }
        }
      }
      // With nothing reachable, the current tile is returned as the destination.
      return Unit.GetTile();
    }

    public override bool IsComplete() {
      if (Unit.GetCurrentMoves() <= 0) {
        return true;
      }
      // A threshold of 0 means only exact arrival completes.
      if (AIUtil.GetDistanceTo(Unit, target) <= threshold) {
        return true;
      }
      return false;
    }

    public override string GetDebugDescription() {
      return GetType().Name + "[" + target + "] within " + threshold;
    }
  }
}
