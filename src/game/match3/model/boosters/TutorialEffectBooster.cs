/*
 * Limits which cells a tutorial move may use. It looks up the cell ids unlocked for the current
 * number of spent steps in the battle view's TutorialUnlockCells table. Every simple or bonus cell
 * outside that list gets the "tutorial_selected" effect, and the unlocked cells have their effects
 * cleared. The booster activates on construction with one step and applies the highlight
 * immediately. ProcessAllStep reapplies it after each full step while the booster is active and
 * not used.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.match3.model.boosters {
public class TutorialEffectBooster : StateOnCooldownBooster {
    public TutorialEffectBooster(Match3Map map, string id, RawNode descrNode, IUser user)
        : base(map, id, descrNode, user) {
        MaxSteps = 1;
        Activate(new List<int>());
    }

    protected override void ActivateBooster(List<int> cells) {
        Steps = MaxSteps;
        IsUsed = false;
        IsActive = true;
        Map.AddBooster(this);
        SetState(true);
    }

    protected override void SetState(bool state) {
        if (!state)
            return;

        // The table is keyed by the spent step count written as a string; for example, after 3
        // moves the key is "3". Steps with no key leave the board as it is.
        string spentSteps = Map.SpentSteps.ToString();
        if (!Map.BattleView.TutorialUnlockCells.ContainsKey(spentSteps))
            return;

        List<object> tempTutorialUnlockCells = Map.BattleView.TutorialUnlockCells[spentSteps] as List<object>;
        List<int> tempTutorialUnlockCellsInt = new List<int>();
        // Entries are untyped objects, so each one is converted to an int before any cell id
        // comparisons.
        foreach (object var in tempTutorialUnlockCells) {
            tempTutorialUnlockCellsInt.Add(System.Convert.ToInt32(var));
        }
        // An empty list for this step returns early instead of marking every cell on the board.
        if (tempTutorialUnlockCellsInt.Count == 0)
            return;

        List<Match3Cell> targets = Map.GetAllCells(targetCell => Map.IsSimple(targetCell) || Map.IsBonus(targetCell)).ToList();
        foreach (Match3Cell targetCell in targets) {
            if (!tempTutorialUnlockCellsInt.Contains(targetCell.Id)) {
                targetCell.Element.SetEffect("tutorial_selected", Map.Match3Repository.GetNode("effects/tutorial_selected", '/'), null);
            }
        }

        // Unlocked cells lose whatever effect they carry, not only the tutorial one. Empty cells
        // are skipped because they have no element.
        foreach (int var in tempTutorialUnlockCellsInt) {
            if (!Map[var].IsEmpty) {
                Map[var].Element.ClearEffect();
            }
        }
    }

    private bool IsSimpleOrBonus(Match3Cell targetCell) {
        return Map.IsSimple(targetCell) || Map.IsBonus(targetCell);
    }

    public override void ProcessIteration() {
    }

    public override void ProcessStep() {
    }

    /// <summary>
    /// Base step processing always runs first. The highlight is refreshed only while the booster is
    /// active and unused, and the method always returns false.
    /// </summary>
    public override bool ProcessAllStep() {
        base.ProcessAllStep();
        if (!IsActive || IsUsed)
            return false;

        SetState(true);
        return false;
    }
}
}
