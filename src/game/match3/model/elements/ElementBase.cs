/*
 * Base model for anything placed on a match-3 cell. The constructor reads config (category, type,
 * building names, color, activation order, damage), assigns an unused unique id and builds one
 * InteractionBase per configured interaction through FactoryManager. An element holds at most one
 * current effect and forwards Iteration, Step and EndStep to it. CanAction combines the effect's
 * rules with the element's own BaseRules. The element listens for the effect's Destroy event: it
 * then raises destroyEffectElement and, for a Destroy action, clears its cell. CheckInteraction
 * finds a matching interaction key, which Interact then runs.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements.effects;
using Assets.game.match3.model.elements.InteractionVariants;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.elements {
public class ElementBase : ModelBase {
    #region types

    /// <summary>
    /// Describes an animation target for the view: which elements and cells are hit, which element
    /// or cell the timing is measured against, and an optional effect to put on TargetElement.
    /// </summary>
    public class AnimateTarget {
        public bool isFail;
        public List<ElementBase> DamageElements = new List<ElementBase>();
        public List<int> DamageCells = new List<int>();
        public ElementBase TargetElement = null;  // Элемент. Используется для анимации и высчитывания длительности анимации.
        public Match3Cell TargetCell = null;      // Ячейка по которой будет относительно производиться анимация и высчитыватья время действия
        public string Effect;                     // Eсли эффект задан, то он будет одет на TargetElement
    }

    #endregion

    #region fields
    public int Damage { get; protected set; }

    public int CritDamage { get; set; }
    public int DamageModifier { get; set; }

    public int BaseDamageModifier { get; protected set; }

    public AnimateTarget CombineElement;
    public float StartSpeed;
    /// <summary>
    /// Ширина и высота элемента. 1 ячейка 1:1
    /// </summary>
    public int Width = 1;
    public int Height = 1;

    /// <summary>
    /// Offset of the element's centre from its anchor cell, in cells. A 1x1 element gives (0, 0),
    /// and a 3x2 element gives (1, 0.5).
    /// </summary>
    public float[] Center {
        get {
            return new float[2] {
                (Width - 1) / 2.0f,
                (Height - 1) / 2.0f
            };
        }
    }

    public string InitAnimationEffect;
    /// <summary>
    /// применяя эффект к элементу применяй и к его представлению
    /// </summary>
    public bool IsSyncActivate;
    /// <summary>
    /// задержка эффекта
    /// </summary>
    public float DelaySyncActivate = 0;
    /// <summary>
    /// очередность активации. Всегда идет от меньшего к большему.
    /// Элементы, у которых в конфиге не указан этот параметр, попадают в конец очереди.
    /// </summary>
    public int OrderActivate = 0;
    public float StartTime;
    public int UniqueId => _uniqueId;
    public string UniqueHash => Convert.ToString(_uniqueId);
    public string Id { get; private set; }
    public List<String> BlockedColor = new List<string>();
    public string Category { get; private set; }
    public bool IsVisible { get; protected set; }
    public bool CanCompare { get; protected set; }
    public string Type { get; private set; }
    public string BaseElement { get; private set; }

    /// <summary>
    /// Услуги Купол-Фортресс. Есть мнение, что этот параметр может пригодиться еще где-то.
    /// Не хочу городить огород из параметров.
    /// </summary>
    public string BaseBuildingForIllusion { get; private set; }
    public string FriendId { get; protected set; }
    public string SpriteKey { get; protected set; }

    public AnimateTarget AnimationTarget = null;
    public AnimateTarget AttackTarget = null;

    public List<ElementBase> CombineTargets = new List<ElementBase>();
    public ElementBase OldElement;
    public List<int> Chain = new List<int>();

    public EventCategory CurrentCategory;

    /// <summary>
    /// A static counter shared by every ElementBase instance and used as the source of unique ids.
    /// </summary>
    private static int _id;
    protected int _uniqueId;

    public float DestroyDelay;
    public float CreateDelay = 0.3f;
    public float ActivateDelay;
    private float _speed;
    public float Acelerate = 18.0f;
    protected bool _cooldowned;
    protected RawNode _rawNode;

    public Match3Map Map;
    public Match3Cell Cell;
    public List<int> LinkedCells = new List<int>();
    public float Speed { get { return _speed; } set { _speed = value; } }
    public float CreateDuration;
    public float DestroyDuration;
    public float ActivateDuration;
    public float PreparingDuration;

    public bool IsNew { get; set; }

    private EffectBase _currentEffect;

    public EffectBase CurrentEffect { get { return _currentEffect; } }

    /// <summary>
    /// список заданий
    /// ключом является id задания
    /// а значением количество которое дает этот элемент (например количество монет руды и тд)
    /// если значение равно -1 то необходимо выполнение действия (например выполнить унич.)
    /// </summary>
    public Dictionary<String, int> Tasks = new Dictionary<String, int>();
    public Dictionary<ActionType, bool> BaseRules { get; protected set; }
    public Dictionary<ActionType, ScoreRecord> Scores = new Dictionary<ActionType, ScoreRecord>();
    /// <summary>
    /// Элемент, который является причиной изменений на игровом поле.
    /// На представлении позволяет добавлять анимацию к результату действия, 
    /// несмотря на того, что этот элемент уже уничтожен.
    /// </summary>
    public ElementBase Activator;

    protected readonly ElementEvent _elementEvent;

    public string ColorName;

    public ElementState State = ElementState.Stands;

    public bool Marked;

    public bool IsPvpBuildingTask { get; set; }

    public string AnimationEffect { get; set; }
    #region interactions

    public string[] InteractionTypes { get; private set; }

    private readonly Dictionary<string, InteractionBase> _interactions = new Dictionary<string, InteractionBase>();
    #endregion

    #endregion

    protected ElementBase(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) {
        // The counter keeps advancing while its string form is already among GetKeys(). For
        // example, if "5" is taken, 5 is skipped and 6 is tried next.
        List<string> usedKeys = new List<string>(GetKeys());
        do {
            _uniqueId = _id++;
        } while (usedKeys.Contains(_uniqueId.ToString()));
        Id = id;
        FriendId = Id;
        _rawNode = rawNode;
        _elementEvent = elementEvent;
        Map = map;
        Category = rawNode.GetString("category", string.Empty);
        Type = rawNode.GetString("type", string.Empty);
        // BaseElement falls back to Id, and BaseBuildingForIllusion falls back to BaseElement, so
        // an element with neither key uses its own id for both.
        BaseElement = rawNode.GetString("base_building", Id);
        BaseBuildingForIllusion = rawNode.GetString("base_building_for_illusion", BaseElement);
        ColorName = rawNode.GetString("color", string.Empty);
        InteractionTypes = rawNode.GetStringArray("interactions");
        IsSyncActivate = rawNode.GetBool("sync_activate", false);
        OrderActivate = rawNode.GetInt("sort_order_activate", 0);
        DelaySyncActivate = rawNode.GetFloat("delay_sync_activate", 0f);
        // Damage and BaseDamageModifier both default to 1, so an unconfigured element deals 1 × 1
        // × the map's global modifier.
        Damage = rawNode.GetInt("damage", 1);
        BaseDamageModifier = rawNode.GetInt("base_damage_modifier", 1);
        // Each interaction's config is read from "interactions/<name>". A name repeated in the
        // array makes Dictionary.Add throw.
        foreach (string interactionType in InteractionTypes) {
            RawNode interactionNode = Map.Match3Repository.GetNode("interactions/" + interactionType, '/');
            var interaction = (InteractionBase)FactoryManager.Instance.Build(typeof(InteractionBase), interactionType,
                interactionNode.GetString("type", string.Empty), interactionNode, Map);
            _interactions.Add(interactionType, interaction);
        }
        // Must come after BaseDamageModifier is read, since DamageModifier is copied from it.
        ResetDamageModifier();
        BaseRules = new Dictionary<ActionType, bool>();
        // The cell may be null, as in CreateElementBase; Cell and LinkedCells then stay unset and
        // empty.
        if (cell != null) {
            Cell = cell;
            LinkedCells.Add(cell.Id);
        }
        CreateDuration = 0.9f;
        DestroyDuration = 0.2f;
        ActivateDuration = 0.8f;
        CanCompare = true;
        IsVisible = true;
    }

    public static ElementBase CreateElementBase(string id, RawNode rawNode, RawNode param, Match3Map map) {
        // The factory receives a null cell, so the new element starts with no cell.
        Match3Cell cell = null;
        return (ElementBase)FactoryManager.Instance.Build(typeof(ElementBase), rawNode.GetString("type", string.Empty),
                id, rawNode, map.Match3MapEvent.Match3Cell.Element, param, map, cell);
    }

    public void SetEffect(string id, RawNode rawNode, ElementBase creater = null, bool isVisual = true) {
        // On an effect-immune cell the call does nothing, and no effect or view event is created.
        if (Cell.IsEffectImmunity) {
            return;
        }
        // Unlike SetEffect(EffectBase), this overload does not destroy the previous effect. The
        // interactions call ClearEffect before it.
        _currentEffect = (EffectBase)FactoryManager.Instance.Build(typeof(EffectBase),
            rawNode.GetString("type", string.Empty), id, rawNode);
        _currentEffect.Init(this);
        _currentEffect.Creater = creater;
        _currentEffect.Event.Attach(_currentEffect.EffectEvent.Destroy, OnEffectDestroy, "*ElementBase -> CurrentEffect"); 
        if (isVisual)
            Event.Call(_elementEvent.createEffectElement, this, new ElementEffectParams(this, _currentEffect, Cell.Id));
    }

    /// <summary>
    /// For example, Damage 2, DamageModifier 1 and GlobalDamageModifer 3 give 6.
    /// </summary>
    public int GetDamageValue() { return Damage * DamageModifier * Map.GlobalDamageModifer; }

    public void SetEffect(EffectBase effect) 
    {
        // Destroying the old effect raises its Destroy event, which runs OnEffectDestroy while the
        // handler is still attached. That handler may clear the cell before the new effect is
        // stored.
        if (_currentEffect != null)
            _currentEffect.DoDestroy();
        _currentEffect = effect;
        // Passing null just removes the current effect, after destroying it.
        if (_currentEffect == null) {
            return;
        }
        _currentEffect.Init(this);
        _currentEffect.Event.Attach(_currentEffect.EffectEvent.Destroy, OnEffectDestroy, "*ElementBase -> CurrentEffect");
    }

    public void ClearEffect() {
        if (_currentEffect == null) {
            return;
        }
            
        // Detaching first means the dropped effect can no longer reach OnEffectDestroy. No destroy
        // event is raised for it here.
        _currentEffect.Event.Detach(_currentEffect.EffectEvent.Destroy, OnEffectDestroy);

        _currentEffect = null;
    }

    public void AddTask(String id, int count) {
        // Counts accumulate per task id; adding 2 and then 3 for the same id stores 5.
        Tasks[id] = Tasks.ContainsKey(id) ? Tasks[id] + count : count;
    }

    public virtual List<Match3Cell> GetPriorityCells() {
        List<Match3Cell> resultList = new List<Match3Cell>();
            resultList.Add(Cell);
        return resultList;
    }

    public void AddScore(ActionType actionType, ScoreRecord scoreRecord) {
        // The first record for an action is stored as given. Later records add their points to it
        // and overwrite its color.
        if (!Scores.ContainsKey(actionType))
            Scores.Add(actionType, scoreRecord);
        else {
            Scores[actionType].Points += scoreRecord.Points;
            Scores[actionType].Color = scoreRecord.Color;
        }
    }

    public void SetUniqueId(int id) {
        _uniqueId = id;
    }

    /// <summary>
    /// BaseRules are checked first, and the effect is consulted only if they allow the action, so
    /// either one can forbid it. Actions missing from both are allowed.
    /// </summary>
    public bool CanAction(ActionType type) {
        bool result = true;
        if (BaseRules.ContainsKey(type))
            result = BaseRules[type];
        if (result && CurrentEffect != null) {
            result = CurrentEffect.CheckRules(type);
        }

        return result;
    }

    public void AddBaseRule(ActionType actionType, bool isActive) {
        BaseRules[actionType] = isActive;
    }

    public void ResetDamageModifier() {
        DamageModifier = BaseDamageModifier;
    }

    public void SetDamage (int damage) {
        Damage = damage;
    }

    /// <summary>
    /// Order matters here. The subclass hook runs first, then the handler is detached. The view
    /// event is raised while _currentEffect is still set so it can carry the effect. Only after
    /// that is the reference dropped.
    /// </summary>
    private void OnEffectDestroy(CoreParams cp, IModelParams param) {
        DestroyEffectParams par = param as DestroyEffectParams;
        int cellId = Cell.Id;
        ActionType effect = par.Effect;
        OnEffectDestroyed(param);
        // удаляю обработчик события, так как CurrentEffect для разных эффектов разный и наследуется от EffectBase.
        _currentEffect.Event.Detach(_currentEffect.EffectEvent.Destroy, OnEffectDestroy);
        Event.Call(_elementEvent.destroyEffectElement, this, new ElementEffectParams(this, _currentEffect, cellId, effect));
        if (par.Effect == ActionType.Destroy) {
            // CurrentEffect is still set at this point, so its AnimationEffect is passed to the
            // cell clear.
            Cell.ClearElement(null, false, CurrentEffect.AnimationEffect, true);
        }
        _currentEffect = null;
    }

    public void ClearCooldownFlag() 
    {
        _cooldowned = false;
    }

    public virtual Boolean Compare(ElementBase otherElement) {
        // Two elements match only with the same FriendId, Compare allowed on both, and both cells
        // under the same dome id.
        return otherElement.FriendId == FriendId && CanAction(ActionType.Compare) &&
                otherElement.CanAction(ActionType.Compare) &&
                otherElement.Cell.UnderTheDomeId == Cell.UnderTheDomeId;
    }

    /// <summary>
    /// Activator is stored before Process so subclasses can read who activated them. The effect is
    /// told after the element's own processing.
    /// </summary>
    public virtual void Activate(ElementBase activator) {
        Activator = activator;
        Process();
        if (CurrentEffect != null) {
            CurrentEffect.ElementActivated();
        }
    }

    public void Iteration() {
        if (CurrentEffect != null)
            CurrentEffect.Iteration();
    }

    public void Step() {
        if (CurrentEffect != null)
            CurrentEffect.Step();
    }

    public void EndStep() {
        // The current cell id is passed so the effect can detect that the element moved since the
        // last step.
        if (CurrentEffect != null)
            CurrentEffect.EndStep(Cell.Id);
    }

    #region interactions interface

    /// <returns>
    /// Есть ли взаимодейтсвие с выбранной ячейкой (для элементов со множественным взаимодействием)
    /// </returns>
    public bool CheckInteraction(Match3Cell otherCell) {
        var tmp = string.Empty;
        return CheckInteraction(otherCell, ref tmp);
    }

    /// <summary>
    /// Есть ли взаимодейтсвие с выбранной ячейкой (для элементов со множественным взаимодействием)
    /// В случае истины resultInteractionId содержит ключ взаимодействия,
    /// при котором произошло подтверждение истинности
    /// </summary>
    public virtual bool CheckInteraction(Match3Cell otherCell, ref string interactionId) {
        // The first interaction whose Check passes wins, and its key is returned for use with
        // Interact.
        foreach (var interactionData in _interactions) {
            if (interactionData.Value.Check(Cell, otherCell)) {
                interactionId = interactionData.Key;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Взаимодействие с выбранной ячейкой (для элементов со множественным взаимодействием)
    /// </summary>
    public virtual void Interact(Match3Cell otherCell, string key) {
        // The key must be one returned by CheckInteraction; an unknown key throws
        // KeyNotFoundException.
        _interactions[key].Process(Cell, otherCell);
    }
        
    /// <summary>
    /// Задаёт поведение элемента на ходу громовержца
    /// </summary>
    /// <returns></returns>
    public virtual bool ProcessCooldown() {
        return false;
    }

    /// <summary>
    /// Просчитывает свой шаг активации. Для перестройки на моменте перезагрузки, когда элементы становятся активатор, а не ставятся на поле.
    /// </summary>
    public virtual void ProcessPrepare() {

    }

    /// <summary>
    /// Задаёт поведение элемента на ходу громовержца
    /// </summary>
    /// <returns></returns>
    public virtual void IterationProcessCooldown() {
    }

    public virtual void OnEffectDestroyed(IModelParams parametrs) { }

    protected virtual void Process() {
    }
    #endregion
}
}
