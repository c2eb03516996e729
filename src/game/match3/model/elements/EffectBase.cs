/*
 * Base for effects attached to a board element. Each effect is built from a config node with
 * category, life, shifting flag and animation names, then bound to its element by Init. The
 * element drives it through Iteration, Step and EndStep. Life counts down at each EndStep, and the
 * effect destroys itself when Life reaches zero. Destruction happens once and raises the Destroy
 * event carrying _destroyAction, which the owning element handles. The rules map lets an effect
 * forbid actions that the element's own rules would allow.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.elements {
public abstract class EffectBase : ModelBase {
    #region fields

    /// <summary>
    /// Keeps the configured life, because Setlife and EndStep change Life afterwards.
    /// </summary>
    public int StartLife;
    protected int _currentCellId;
    protected bool _isChanged;
    public string AnimationEffect;
    public string FxEffect;
    
    //задержка перед анимацией создания
    public float CreateDelay;

    //время создания
    public float CreateDuration;

    //время уничтожения
    public float DestroyDuration;

    protected bool IsDestroyed;
    /// <summary>
    /// Per-action overrides read by CheckRules; an action with no entry is allowed.
    /// </summary>
    protected Dictionary<ActionType, bool> rules = new Dictionary<ActionType, bool>();
    public readonly EffectElementEvent EffectEvent = new EffectElementEvent();
    /// <summary>
    /// Sent with the Destroy event; ElementBase clears the cell when this equals
    /// ActionType.Destroy.
    /// </summary>
    protected ActionType _destroyAction = ActionType.None;
    
    #endregion

    #region interface

    protected EffectBase(string id, RawNode param) {
        Id = id;
        Category = param.GetString("category", string.Empty);
        Life = param.GetInt("life", 0);
        StartLife = Life;
        IgnoredByShifting = param.GetBool("ignored_by_shifting", false);
        var animationEffect = param.GetString("effect", string.Empty);
        if (!string.IsNullOrEmpty(animationEffect))
            AnimationEffect = animationEffect + " Default";
        FxEffect = param.GetString("fx_effect", string.Empty);
    }

    public int Life { get; protected set; }

    public ActionType DestroyAction { get { return _destroyAction; } }

    public ElementBase Creater { get; set; }

    public BoosterMatch3 CreaterBooster { get; set; }

    public ElementBase SelfElement { get; set; }

    public string Category { get; private set; }

    /// <summary>
    /// Если эффект рябит по полю (например стена) - он нигде не может находится дважды.
    /// Если он является таким, то нельзя создать более одного такого эффекта на одной ячейке рябью,
    /// даже с игнорером.
    /// </summary>
    public bool IgnoredByShifting { get; private set; }

    public void Init(ElementBase element) {
        SelfElement = element;
        // The starting cell is recorded so EndStep can tell whether the element has moved.
        _currentCellId = element.Cell.Id;
        OnInit();
    }

    public bool CheckRules(ActionType type) {
        bool result = true;
        if (rules.ContainsKey(type))
            result = rules[type];
        return result;
    }

    public void Setlife(int life) {
        Life = life;
    }

    public virtual void SetDamage(ref int damage, ref int crit) {
    }

    public virtual void ElementActivated() {
    }
    #endregion

    protected virtual void OnInit() {}

    protected virtual void OnIteration() {}

    protected virtual void OnStep() {}

    protected virtual void OnEndStep() {}

    public void Iteration() {
        if (IsDestroyed)
            return;

        OnIteration();
    }

    public void Step() {
        if (IsDestroyed)
            return;

        OnStep();
    }

    public void EndStep(int CellId) {
        if (IsDestroyed)
            return;

        // _isChanged is true when the element sits in a different cell than at the previous
        // EndStep or Init, so OnEndStep can react to movement.
        _isChanged = _currentCellId != CellId; 
        _currentCellId = CellId;

        OnEndStep();

        // Worked cases: a life of 2 becomes 1 at the first EndStep, then 0 and destroyed at the
        // second. A configured life of 0 is destroyed at the first EndStep. A negative life keeps
        // decreasing and never reaches zero.
        if (Life != 0) {
            --Life;
        }

        if (Life == 0) {
            DoDestroy(this);
        }
    }

    public virtual void DoDestroy(EffectBase activator = null) {
        // This guard means the Destroy event fires at most once per effect, even if both EndStep
        // and an outside caller ask for destruction.
        if (IsDestroyed)
            return;

        IsDestroyed = true;
        Event.Call(EffectEvent.Destroy, this, new DestroyEffectParams(_destroyAction));
    }
}
}
