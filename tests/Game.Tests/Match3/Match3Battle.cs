using System;
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.events.modelParams;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using UnityEngine;
using Random = assets.framework.models.randoms.Random;

namespace Game.Tests.Match3
{
    /// <summary>Hosts the map's coroutines, as the field view does in the game.</summary>
    public class FieldHost : MonoBehaviour
    {
    }

    /// <summary>
    /// The shipped PvE battle (zone 0, battle 0) on a Match3Map, answered the way FieldView and
    /// UiBattleScreenView answer the map's events, without their animations.
    /// </summary>
    internal sealed class Match3Battle
    {
        public readonly StateManager StateManager;
        public readonly Match3Map Map;
        public readonly FieldHost Host;

        public int LastExchange = -1;
        public bool TurnEnded;
        public bool? Victory;
        public BattleGameOverParams Won;
        public BattleGameOverParams Failed;

        public Match3Battle(StateManager stateManager, Random random = null)
        {
            StateManager = stateManager;
            BattleView battleView = BattleView(stateManager);
            Host = new GameObject("field").AddComponent<FieldHost>();
            Map = new Match3Map(GameTypes.PvEBattle, stateManager, battleView,
                random ?? stateManager.Player.Randoms["match3"], Host, battleView.Stars, true);

            var e = Map.Match3MapEvent;
            Map.Event.Attach(e.exchangeStep, OnExchangeStep, "test");
            Map.Event.Attach(e.showIterationsRecord, (cp, p) => Map.CheckGameover(), "test");
            Map.Event.Attach(e.endTurn, (cp, p) => TurnEnded = true, "test");
            Map.Event.Attach(e.rebuild, (cp, p) => Map.CheckGameover(), "test");
            Map.Event.Attach(e.gameover, OnGameOver, "test");
            Map.Event.Attach(e.battleGameover, (cp, p) => Map.Fail(), "test");
            Map.Event.Attach(e.battleWon, (cp, p) => Won = (BattleGameOverParams)p, "test");
            Map.Event.Attach(e.battleFailed, (cp, p) => Failed = (BattleGameOverParams)p, "test");

            Map.SetComplexity("0");
            Map.Create();
            Settle();
        }

        public static BattleView BattleView(StateManager stateManager)
        {
            return stateManager.Views.PveMapsView["0"].Match3Zones["0"].BattlesView["0"];
        }

        /// <summary>The swap the player makes by dragging cell1 onto cell2.</summary>
        public int Swap(int cell1, int cell2)
        {
            LastExchange = -1;
            TurnEnded = false;
            Map.ProcessingActions(cell1, cell2);
            if (LastExchange == 2 || LastExchange == 3)
            {
                Settle();
            }
            return LastExchange;
        }

        public void UseBooster(string id, params int[] cells)
        {
            RawNode node = Map.BoostersRepository.GetNode(id, '/');
            var booster = (BoosterMatch3)assets.framework.core.factories.FactoryManager.Instance.Build(
                typeof(BoosterMatch3), node.GetString("type"), Map, id, node, StateManager.Player);
            TurnEnded = false;
            booster.Activate(cells.ToList());
            Settle();
        }

        /// <summary>The resolving pass the map runs without spending a move (after a booster, say).</summary>
        public void Resolve()
        {
            TurnEnded = false;
            Map.GameMatch3NoStep();
            Settle();
        }

        /// <summary>Runs frames until the turn has ended or the game is over.</summary>
        public void Settle()
        {
            Assert(EngineLoop.RunUntil(() => TurnEnded || Victory.HasValue, 3000), "the turn did not end");
        }

        /// <summary>The available move whose line comes nearest to the given cell.</summary>
        public ChainAvailable MoveTowards(int cellId)
        {
            var target = Map[cellId];
            return Map.CheckFieldAvailable()
                .OrderBy(c => ResultCells(c).Min(id => Math.Abs(Map[id].Row - target.Row) + Math.Abs(Map[id].Col - target.Col)))
                .FirstOrDefault();
        }

        public static List<int> ResultCells(ChainAvailable chain)
        {
            var ids = chain.Cells.ToList();
            ids.Remove(chain.CellFrom);
            ids.Add(chain.CellTo);
            return ids;
        }

        /// <summary>Element ids of the whole field, row by row, '-' for an empty cell.</summary>
        public string Field()
        {
            var rows = new List<string>();
            foreach (var row in Map.Rows)
            {
                rows.Add(string.Join(",", row.Select(id => Map[id].IsEmpty ? "-" : Map[id].Element.Id)));
            }
            return string.Join("|", rows);
        }

        /// <summary>
        /// Repaints the simple elements: row r, column c takes the colour rows[r][c] ('.' keeps the
        /// cell as it is).
        /// </summary>
        public void Paint(params string[] rows)
        {
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] == '.') continue;
                    Map.ChangeElementInCell(Map.KeysMassive[r, c], rows[r][c].ToString());
                }
            }
            Map.UncheckNew();
        }

        /// <summary>A field with no line on it: four colours in a pattern that never repeats three times.</summary>
        public void PaintQuiet()
        {
            var rows = new List<string>();
            for (var r = 0; r < Match3Map.Height; r++)
            {
                var row = "";
                for (var c = 0; c < Match3Map.Width; c++)
                {
                    row += !Map.IsAnyBuilding(Map[Map.KeysMassive[r, c]]) ? ((c + 2 * (r % 2)) % 4).ToString() : ".";
                }
                rows.Add(row);
            }
            Paint(rows.ToArray());
        }

        private void OnExchangeStep(CoreParams cp, IModelParams modelParams)
        {
            var exchange = (ExchangeParams)modelParams;
            LastExchange = exchange.Type;
            // FieldView animates the swap (or its flip-back for type 1) and then asks for the turn.
            if (exchange.Type == 2 || exchange.Type == 3)
            {
                Host.StartCoroutine(Map.GameMatch3());
            }
        }

        private void OnGameOver(CoreParams cp, IModelParams modelParams)
        {
            var gameOver = (GameOverParams)modelParams;
            if (Victory.HasValue) return;
            Victory = gameOver.IsVictory;
            if (gameOver.IsVictory)
            {
                Map.GameVictory = true;
                Map.Win();
            }
            else
            {
                Map.GameOver();
            }
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException(message);
        }
    }
}
