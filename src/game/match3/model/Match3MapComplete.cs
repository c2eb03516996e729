/*
 * Handles continuing and ending a battle: adding moves or time after a stop, star and completion
 * scores, the replay log, and the won, failed and game-over events, which carry the score, crushed
 * buildings, log and seed.
 */
using System;
using System.Collections.Generic;
using Assets.game.commands.crypt;
using Assets.game.logger;
using Assets.game.match3.model.events.modelParams;
using Assets.game.models.tasks;
using fastJSON;
using Ionic.Zlib;

namespace Assets.game.match3.model
{
    public partial class Match3Map
    {
        public void AddMoves(int p)
        {
            Steps = Steps + p;
            Event.Call(Match3MapEvent.changeSteps, this);
        }

        /// <summary>
        /// Clears game over and adds time or moves. Then it either delivers a reshuffle left
        /// pending by CheckGameplayAbility or refreshes counts and ends the turn.
        /// </summary>
        public void ContinueWithSteps(int p, bool isTime)
        {
            _gameOver = false;

            if (isTime)
            {
                AddGameTimer(p);
            }
            else
            {
                AddMoves(p);
            }

            if (Visually)
            {
                Event.Call(Match3MapEvent.continueGame, this);
            }

            if (RebuildResultParams != null)
            {
                var rebuildParams = RebuildResultParams;
                if (Visually)
                {
                    Event.Call(Match3MapEvent.rebuild, this, rebuildParams);
                }
                RebuildResultParams = null;
            }
            else
            {
                UpdateElementsCount();
                if (Visually)
                {
                    Event.Call(Match3MapEvent.endTurn, this);
                }
            }

            if (isTime)
            {
                StartGameOnTime();
            }
        }

        /// <summary>
        /// Score as a percentage of the third threshold, e.g. 1500 of 3000 gives 50.
        /// </summary>
        public int GetStarsPercent()
        {
            var maxStars = Stars[2];
            return (int)((float)Score / maxStars * 100f);
        }

        /// <summary>
        /// Number of the last threshold reached, e.g. thresholds 100, 200, 300 and score 250 give
        /// 2.
        /// </summary>
        public int GetStarsCount()
        {
            var count = 0;
            for (var i = 0; i < Stars.Count; i++)
            {
                var starScore = Stars[i];
                if (Score >= starScore)
                {
                    count = i + 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Builds a JSON log of the random id with its start seed, the moves, the battle map
        /// description and the complexity id. A copy is zlib-compressed, passed through Encoder,
        /// base64-encoded and logged inside a request; the plain JSON is returned.
        /// </summary>
        public string GetGamelog()
        {
            var log = new Dictionary<string, object>
            {
                {
                    "random", new Dictionary<string, object>
                    {
                        { FrameworkRandom.Id, new Dictionary<string, int> { { "value", StartSeed } } }
                    }
                },
                { "move", _gameLog },
                { "battle_map", _battleDescrNode.Dictionary },
                { "complexity_id", _complexityId }
            };

            var json = JSON.Instance.ToJSON(log);

            var encoder = new Encoder(new List<string> { "1", "1" }, "ENCODER_KEY_PLACEHOLDER");

            var replay = new Dictionary<string, object>
            {
                { "stars", 0 },
                { "percent", 0 },
                { "replay", Convert.ToBase64String(encoder.Encode(ZlibStream.CompressString(json))) }
            };

            var request = new Dictionary<string, object>
            {
                { "replay", JSON.Instance.ToJSON(replay) }
            };

            GameLogger.Log(JSON.Instance.ToJSON(request));

            return json;
        }

        public void GameOver()
        {
            _gameOver = true;
            Event.Call(Match3MapEvent.battleGameover, this, new Match3MapParams(), User);
        }

        public void Win()
        {
            _gameOver = true;
            Event.Call(Match3MapEvent.battleWon, this, new BattleGameOverParams(ScoreSig, CrushedBuildings, GetGamelog(), -1, _seed), User);
        }

        /// <summary>
        /// Reports failure once even when called again; timed games also pause the timer.
        /// </summary>
        public void Fail()
        {
            _gameOver = true;

            if (GameType == GameTypes.Time && _gameTimer != null)
            {
                _gameTimer.Pause();
            }

            if (!_isFail)
            {
                _isFail = true;
                Event.Call(Match3MapEvent.battleFailed, this, new BattleGameOverParams(ScoreSig, CrushedBuildings, GetGamelog(), FuuuFactor(), _seed), User);
            }
        }

        /// <summary>
        /// -1 for a move-limited game with moves left, otherwise the average task completion.
        /// </summary>
        public int FuuuFactor()
        {
            if (GameType != GameTypes.Time && Steps > 0)
            {
                return -1;
            }

            return GamePercentComplete();
        }

        /// <summary>
        /// Integer average of task completion, 0 with no tasks; e.g. 80 and 45 give 62.
        /// </summary>
        public int GamePercentComplete()
        {
            var total = 0;
            var count = 0;

            foreach (TaskModel task in Tasks)
            {
                total += task.PercentComplete(GetAllElements());
                count++;
            }

            if (count == 0)
            {
                return 0;
            }

            return total / count;
        }
    }
}
