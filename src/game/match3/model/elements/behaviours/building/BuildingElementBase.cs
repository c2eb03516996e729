/*
 * Shared base for board buildings. It reads level, hit points, effect id and optional size from
 * configuration, blocks matching, switching, swapping, moving and cooldown, and handles damage,
 * healing and destruction. SetDamage scales incoming damage, lets an active effect adjust it,
 * lowers Hp and reports the hit through an event. Process removes the element once Hp reaches
 * zero. Subclasses fill TargetCells and override GetTargetCells and GetTargetsForView, whose
 * defaults return empty lists.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class BuildingElementBase : ElementBase
    {
        public int Level { get; protected set; }
        public int Hp { get; protected set; }
        public int MaxHp { get; protected set; }
        public string SettedEffectId { get; protected set; }
        /// <summary>
        /// Running total of hit points actually restored by Heal; nothing here resets it.
        /// </summary>
        public int HealCount { get; set; }

        /// <summary>
        /// Cells affected by the last activation; subclasses clear and refill it on cooldown.
        /// </summary>
        public List<int> TargetCells = new List<int>();

        protected BuildingElementBase(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map,
            Match3Cell cell)
            :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            Level = rawNode.GetInt("level", 0);
            var rawHp = rawNode.GetInt("hp", 3);
            // PvE battles start one hit point lower, but never below one: 3 becomes 2, while 1
            // stays 1.
            if (Map.BattleType == GameTypes.PvEBattle && rawHp > 1)
            {
                rawHp--;
            }
            SetHp(rawHp);
            SettedEffectId = rawNode.GetString("setted_effect_id", string.Empty);
            AddBaseRule(ActionType.Compare, false);
            CanCompare = false;
            AddBaseRule(ActionType.Switch, false);
            AddBaseRule(ActionType.Swap, false);
            AddBaseRule(ActionType.Move, false);
            // Cooldown is disabled here; CooldownBuildingBase turns it back on.
            AddBaseRule(ActionType.Cooldown, false);

            InitAnimationEffect = rawNode.GetString("init_effect", "Battle");
            // Size is optional; without it, Width and Height keep whatever the base element set.
            var size = rawNode.GetNode("size", '/');
            if (size != RawNode.emptyNode)
            {
                Width = size.GetInt("width", 1);
                Height = size.GetInt("height", 1);
            }

            DestroyDuration = 0.8f;
            DestroyDelay = 0f;
            Damage = 0;
            SetSpriteKey();
        }

        /// <summary>
        /// Sets both current and maximum, so Heal can never raise Hp above this value.
        /// </summary>
        public void SetHp(int hp)
        {
            Hp = hp;
            MaxHp = hp;
        }

        private void SetSpriteKey()
        {
            SpriteKey = string.Format("element_{0}", Id);
        }

        public override List<Match3Cell> GetPriorityCells()
        {
            var list = new List<Match3Cell>();
            // Priority cells are the cross-linked neighbours of the building's own cell.
            foreach (var link in Cell.GetCrossLinks())
            {
                list.Add(Map[link]);
            }
            return list;
        }

        public virtual void SetDamage(int damage, int critDamage = 0, int targetCellId = -1)
        {
            var mod = DamageModifier;
            var normalDamage = damage * mod;
            var normalCritDamage = critDamage * mod;
            if (CurrentEffect != null)
            {
                // The effect may change both amounts through ref before they are summed.
                CurrentEffect.SetDamage(ref normalDamage, ref normalCritDamage);
            }
            var realDamage = normalDamage + normalCritDamage;
            // A hit that sums to zero, or an element that may not take damage, leaves Hp, Damage
            // and events untouched.
            if (!CanAction(ActionType.GetDamage) || realDamage == 0)
            {
                return;
            }
            // Damage holds this hit only while the event runs and is zeroed right after. Example:
            // damage 2, crit 1 and modifier 1 on 2 hp give realDamage 3 and Hp max(0, -1) = 0.
            Damage += realDamage;
            Hp = Mathf.Max(0, Hp - realDamage);
            Scores[ActionType.GetDamage] = new ScoreRecord
            {
                CellId = Cell.Id,
                Shift = Center
            };
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.GetDamage, ActionType.None, null, targetCellId)
                {
                    Damage = normalDamage,
                    CritDamage = normalCritDamage
                });
            Damage = 0;
            SetSpriteKey();
        }

        public virtual void Heal(int amount)
        {
            var prev = Hp;
            Hp = Mathf.Min(MaxHp, Hp + amount);
            // Counts only the hp actually restored: with Hp 2 and MaxHp 3, Heal(5) sets Hp to 3
            // and adds 1.
            HealCount += Hp - prev;
            // Healing is reported with the GetDamage action type.
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.GetDamage));
        }

        protected override void Process()
        {
            if (Hp > 0)
            {
                return;
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Destroy));
            Cell.ClearElement();
        }

        public static bool DamageBuilding(Match3Map map, int cellId, int damage, float startTime)
        {
            // Returns false when the cell holds no building or its element is not a
            // BuildingElementBase. StartTime is set before SetDamage runs.
            if (map.IsAnyBuilding(map[cellId]))
            {
                var element = map[cellId].Element as BuildingElementBase;
                if (element != null)
                {
                    map[cellId].Element.StartTime = startTime;
                    element.SetDamage(damage);
                    return true;
                }
            }
            return false;
        }

        protected virtual List<int> GetTargetCells()
        {
            return new List<int>();
        }

        public virtual List<int> GetTargetsForView()
        {
            return new List<int>();
        }
    }
}
