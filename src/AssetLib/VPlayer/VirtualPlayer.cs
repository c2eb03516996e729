/*
 * Runs batches of automated match-3 games for a chosen PvE zone, battle, complexity and strategy
 * preset, then turns the results into a statistics row and a saved text report. Init fills the
 * popups. Picking a zone fills the battle list, and picking a battle calls SetParams, which
 * enables Start. Play starts the first game. From then on the map's endTurn event drives each bot
 * move through ProcessStep and GetBestChain. The gameover event leads to EndGame, which starts the
 * next game or calls Stop and ShowResults. The Start and Clear buttons act as Save and Back while
 * the preset editor is shown instead of MainContent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using Assets.AssetLib.VPlayer.VpContent;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.match3.model.enums;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager.display;
using Assets.game.views.Dialogs.uiTavern;
using UnityEngine;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.randoms;
using assets.framework.models.time;
using Match3Cell = Assets.game.match3.model.Match3Cell;

namespace Assets.AssetLib.VPlayer
{
	internal class VirtualPlayer: UiDialogController
	{
		public GameObject MainContent;
		public GameObject PresetEditorGo;
		public PresetEditor PresetEditor;

		public UIPopupList Zones;
		public UIPopupList Battles;
		public UIPopupList Strategy;
		public UIPopupList Complexity;
		public UIInput GamePlayCount;
		public UISlider Progress;
		public GameObject StartButton;
		public GameObject ClearButton;
		public UIGrid ResultGrid;

		public UIScrollView ScrollView;
		public GameObject StatisticsItemPrefab;

		/// <summary>
		/// FillComplexity replaces this starting value with the first complexity key during Init.
		/// </summary>
		private string _currentComplexity = "Random";
		/// <summary>
		/// A new record is made in PlayNewGame; OnGameower and EndGame fill it in before it is
		/// stored in _record.
		/// </summary>
		private PlayRecord _currentRecord;

		/// <summary>
		/// Result rows keyed by test number (_testsCounter); Clear destroys their objects and
		/// empties the map.
		/// </summary>
		private readonly Dictionary<int, VirtualPlayerStatisticsItem> _result = new Dictionary<int, VirtualPlayerStatisticsItem>();
		/// <summary>
		/// Records of the current batch keyed by the 1-based game number; SetParams and Play clear
		/// it.
		/// </summary>
		private readonly Dictionary<int, PlayRecord> _record = new Dictionary<int, PlayRecord>();
		/// <summary>
		/// Cell ids of the first swap of the current game, CellFrom then CellTo; EndGame copies
		/// them into the record and clears the list.
		/// </summary>
		private readonly List<int> _firstExchange = new List<int>();
		private UIPanel _scrollPanel;

		/// <summary>
		/// Key into _strategies; empty means no preset is selected, and edit and remove then return
		/// early.
		/// </summary>
		private string _currentStrategy = string.Empty;

		private Match3MapVirtualPlayer _match3Map;
		private assets.framework.models.randoms.Random _random;
		private PveBattle _model;
		/// <summary>
		/// Set by the first gameover so later turn and gameover events are ignored; PlayNewGame
		/// resets it.
		/// </summary>
		private bool _gameower;
		/// <summary>
		/// True once a battle is set (SetParams) or a batch ends (Stop); Play clears it so a batch
		/// cannot be restarted while running.
		/// </summary>
		private bool _prepared;
		/// <summary>
		/// Popup callbacks can fire while Init fills the lists; they do nothing until this is set
		/// at the end of Init.
		/// </summary>
		private bool _inited;
		/// <summary>
		/// True only during VictoryEmulation, so turn and gameover events raised by its boosters
		/// are not counted.
		/// </summary>
		private bool _victory;
		private int _playCount;
		private int _testsCounter;
		private int _currentGameCount;
		private string _currentZone;
		private string _currentBattle;
		private BattleView _viewModel;
		/// <summary>
		/// Building and fence HP at game start; EndGame subtracts the final HP from it to get the
		/// damage.
		/// </summary>
		private int _startBuildingsHp;
		/// <summary>
		/// Batch start timestamp; ShowResults logs the elapsed time from it.
		/// </summary>
		private double _dt;
		/// <summary>
		/// Start button state saved before the editor forces the button on; Back restores it.
		/// </summary>
		private bool _playButtonState;

		private VpStrategies _strategies;
		private VpPropertiesView _properties;
		private PropertiesSelector _propertiesSelector;
		private VpResult _vpResult;

		/// <summary>
		/// Start stays disabled until a battle is selected. _inited is set last so selection
		/// callbacks raised by filling the lists are ignored.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			Show();
			_strategies = new VpStrategies();
			_properties = new VpPropertiesView();
			_vpResult = new VpResult();
			_propertiesSelector = new PropertiesSelector();
			_scrollPanel = ScrollView.GetComponent<UIPanel>();
			HeadLabel.text = "Virtual Player";
			// Every game in a batch draws from the player's shared "match3" random stream.
			_random = StateManager.Player.Randoms["match3"];
			UIEventListener.Get(StartButton).onClickCustom += OnStartClick;
			UIEventListener.Get(ClearButton).onClickCustom += OnClearClick;
			StartButton.GetComponent<UIButton>().isEnabled = false;
			Zones.PopupScrollList = true;
			Battles.PopupScrollList = true;
			Complexity.PopupScrollList = true;
			Strategy.PopupScrollList = true;
			// Battles are filled only after a zone is picked.
			Battles.items.Clear();
			Zones.items.Clear();
			FillStrategy();
			FillComplexity();
			FillZones();
			MainContent.SetActive(true);
			PresetEditorGo.SetActive(false);
			_inited = true;
		}

		/// <summary>
		/// In the main view this runs a batch; in the editor view it saves the preset.
		/// </summary>
		private void OnStartClick(GameObject go)
		{
			if (MainContent.activeInHierarchy)
			{
				Play();
			}
			else
			{
				SavePreset();
			}
		}

		/// <summary>
		/// In the main view this removes every result row and resets _testsCounter, so numbering
		/// starts again at 1. In the editor view it acts as Back and refills the strategies, which
		/// selects the first key again.
		/// </summary>
		private void OnClearClick(GameObject go)
		{
			if (MainContent.activeInHierarchy)
			{
				_testsCounter = 0;
				foreach (KeyValuePair<int, VirtualPlayerStatisticsItem> keyValuePair in _result)
				{
					Destroy(keyValuePair.Value.gameObject);
				}

				_result.Clear();
				ScrollView.ResetPosition();
			}
			else
			{
				MainContent.SetActive(true);
				PresetEditorGo.SetActive(false);
				StartButton.GetComponentInChildren<UILabel>().text = "Старт";
				ClearButton.GetComponentInChildren<UILabel>().text = "Очистить";
				StartButton.GetComponent<UIButton>().isEnabled = _playButtonState;
				FillStrategy();
			}
		}

		/// <summary>
		/// An empty name only shows a warning. A name taken by a different preset is saved only
		/// after an overwrite confirmation. Otherwise, when isNameChanged is false and the key
		/// differs from the current one, the entry under the current key is removed before saving,
		/// so the preset moves to the new key.
		/// </summary>
		private void SavePreset()
		{
			string strategyKey;
			bool isNameChanged;
			var strategy = PresetEditor.GetStrategy(out strategyKey, out isNameChanged);
			if (string.IsNullOrEmpty(strategyKey))
			{
				StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
				{
					{"title", "ui-warning"},
					{"text", "Введите название пресета!"},
					{"onlyYesButton", true},
					{"yesButtonText", "ui-continue"}
				});
				return;
			}

			if (_strategies.Strategies.ContainsKey(strategyKey) && !string.Equals(_currentStrategy, strategyKey))
			{
				var dlg = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
				{
					{"title", "ui-warning"},
					{"text", "Презаписать пресет?"},
					{"yesButtonText", "ui-continue"}
				});
				// A null result fails the == true test and counts as no.
				dlg.OnConfirmed += confirmed =>
				{
					if (confirmed == true)
					{
						SaveStrategy(strategyKey, strategy);
					}
				};
			}
			else
			{
				if (!isNameChanged && !string.Equals(_currentStrategy, strategyKey))
				{
					_strategies.Strategies.Remove(_currentStrategy);
				}
				SaveStrategy(strategyKey, strategy);
			}
		}

		/// <summary>
		/// Stores the preset, persists the whole set, makes it the current one and tells the editor
		/// it was saved.
		/// </summary>
		private void SaveStrategy(string strategyKey, VpStrategy strategy)
		{
			_strategies[strategyKey] = strategy;
			_strategies.Save();
			_currentStrategy = strategyKey;
			PresetEditor.OnSaved();
		}

		/// <summary>
		/// Acts only after confirmation. Refilling afterwards selects the first remaining key, or
		/// leaves the selection empty.
		/// </summary>
		public void RemoveStrategy()
		{
			if (string.IsNullOrEmpty(_currentStrategy)) {return;}
			var dlg = StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
				{
					{"title", "ui-warning"},
					{"text", "Удалить пресет?"},
					{"yesButtonText", "ui-continue"}
				});
			dlg.OnConfirmed += confirmed =>
			{
				if (confirmed == true)
				{
					_strategies.Strategies.Remove(_currentStrategy);
					_strategies.Save();
					FillStrategy();
				}
			};
		}

		/// <summary>
		/// Resets the selection to the first key in dictionary order; with no presets the list
		/// stays empty and _currentStrategy stays empty.
		/// </summary>
		private void FillStrategy()
		{
			_currentStrategy = String.Empty;
			Strategy.items.Clear();
			if (_strategies.Strategies.Count == 0) {return;}
			_currentStrategy = _strategies.Strategies.Keys.First();
			Strategy.items.AddRange(_strategies.Strategies.Keys);
			Strategy.value = _currentStrategy;
		}

		public void OnSelectStrategy()
		{
			if (!_inited) { return; }
			_currentStrategy = Strategy.value;
		}

		/// <summary>
		/// Edit opens the selected preset (isNew false); add opens a blank one with an empty key,
		/// null strategy and true.
		/// </summary>
		public void OnEditStrategyClick()
		{
			if (string.IsNullOrEmpty(_currentStrategy)) {return;}
			if (!_inited) { return; }
			MainContent.SetActive(false);
			PresetEditorGo.SetActive(true);
			StartButton.GetComponentInChildren<UILabel>().text = "Сохранить";
			ClearButton.GetComponentInChildren<UILabel>().text = "Назад";
			_playButtonState = StartButton.GetComponent<BoxCollider>().enabled;
			StartButton.GetComponent<BoxCollider>().enabled = true;
			PresetEditor.Init(_viewModel, _properties, _currentStrategy, _strategies[_currentStrategy], false);
		}

		public void OnAddStrategyClick()
		{
			if (!_inited) { return; }
			MainContent.SetActive(false);
			PresetEditorGo.SetActive(true);
			StartButton.GetComponentInChildren<UILabel>().text = "Сохранить";
			ClearButton.GetComponentInChildren<UILabel>().text = "Назад";
			_playButtonState = StartButton.GetComponent<UIButton>().isEnabled;
			StartButton.GetComponent<UIButton>().isEnabled = true;
			PresetEditor.Init(_viewModel, _properties, string.Empty, null, true);
		}

		/// <summary>
		/// The first complexity key becomes the default selection.
		/// </summary>
		private void FillComplexity()
		{
			var keys = StateManager.Views.BattleComplexitiesView.GetKeys();
			_currentComplexity = keys.First();
			Complexity.items.Clear();
			Complexity.items.AddRange(keys);
			Complexity.value = _currentComplexity;
		}

		public void OnSelectComplexity()
		{
			if (!_inited) {return;}
			_currentComplexity = Complexity.value;
		}

		/// <summary>
		/// Zones come from map "0"; battles are listed only after a zone is selected.
		/// </summary>
		private void FillZones()
		{
			var zones = StateManager.Player.PveMaps["0"].Zones;
			Zones.items.Clear();
			Zones.items.AddRange(zones.GetKeys().ToList());
		}

		/// <summary>
		/// The value is parsed and printed back, so "07" becomes "7"; text that is not a number is
		/// ignored. _prepared stays false until a battle is chosen again.
		/// </summary>
		public void OnSelectZone()
		{
			if (!_inited) { return; }
			int zoneValue;
			if (int.TryParse(Zones.value, out zoneValue))
			{
				_currentZone = zoneValue.ToString();
				_prepared = false;
				FillBattles();
			}
		}

		/// <summary>
		/// One-character keys get a leading "0" so the string sort matches numeric order up to two
		/// digits: "2" becomes "02" and sorts before "10".
		/// </summary>
		private void FillBattles()
		{
			var battles = StateManager.Player.PveMaps["0"].Zones[_currentZone].Battles;
			Battles.items.Clear();
			foreach(var keyValuePair in battles)
			{
				if (keyValuePair.Key.Length == 1)
				{
					Battles.items.Add("0" + keyValuePair.Key);
				}
				else
				{
					Battles.items.Add(keyValuePair.Key);
				}
			}

			Battles.items.Sort();
		}

		/// <summary>
		/// Parsing removes the padding added in FillBattles ("02" → 2 → "2") so the value matches
		/// the battle key.
		/// </summary>
		public void OnSelectBattle()
		{
			if (!_inited) { return; }
			int battleValue;
			if (int.TryParse(Battles.value, out battleValue))
			{
				_currentBattle = battleValue.ToString();
				SetParams();
			}
		}

		/// <summary>
		/// Loads the battle model and view used by every game of the next batches and clears old
		/// records.
		/// </summary>
		private void SetParams()
		{
			_model = StateManager.Player.PveMaps["0"].Zones[_currentZone].Battles[_currentBattle];
			_viewModel = StateManager.Views.PveMapsView["0"].Match3Zones[_currentZone].BattlesView[_model.Id];
			_record.Clear();
			StartButton.GetComponent<UIButton>().isEnabled = true;
			_prepared = true;
		}

		/// <summary>
		/// A count of zero returns before anything starts.
		/// </summary>
		public void Play()
		{
			if (!_prepared) {return;}
			_prepared = false;
			_playCount = int.Parse(GamePlayCount.value);
			if (_playCount == 0) {return;}
			_currentGameCount = 0;
			StartButton.GetComponent<UIButton>().isEnabled = false;
			Progress.gameObject.SetActive(true);
			_record.Clear();
		    _dt = TimeValue.GetUnixTimeDouble(0);
			PlayNewGame();
		}

		/// <summary>
		/// The previous map is disposed and unsubscribed first. Building HP is read right after
		/// construction, and events are attached before Create so any events it raises reach the
		/// handlers.
		/// </summary>
		private void PlayNewGame()
		{
			if (_match3Map != null)
			{
				_match3Map.Dispose();
				DetachEvents();
				_match3Map = null;
			}

			_gameower = false;
			_currentGameCount++;
			_currentRecord = new PlayRecord();
			_match3Map = new Match3MapVirtualPlayer(GameTypes.PvEBattle, StateManager, _viewModel, _random, UIRoot.list[0],  _model.Stars, false,false);
			_startBuildingsHp = GetBuildingsHp();
			AttachEvents();
			_match3Map.SetComplexity(_currentComplexity);
			_match3Map.Create();
		}

		/// <summary>
		/// Sums Hp over building and fence cells, reading each element as BuildingElementBase:
		/// buildings at 10 and 5 plus a fence at 3 give 18.
		/// </summary>
		private int GetBuildingsHp()
		{
			var hp = 0;
			var cells = _match3Map.GetAllCells(cell => _match3Map.IsBuilding(cell) || _match3Map.IsCategoryOf(cell, "fence"));
			foreach (var cell in cells)
			{
				var buildingElementBase = cell.Element as BuildingElementBase;
				hp += buildingElementBase.Hp;
			}

			return hp;
		}

		/// <summary>
		/// With no available swap the game is logged and ended as a loss through OnGameower with
		/// GameOverParams(false).
		/// </summary>
		private void ProcessStep()
		{
			var chain = GetBestChain(_match3Map.CheckFieldAvailable());
			if (_firstExchange.Count == 0 && chain != null)
			{
				_firstExchange.Add(chain.CellFrom);
				_firstExchange.Add(chain.CellTo);
			}
			if (chain != null)
			{
				_match3Map.ProcessingActions(chain.CellFrom, chain.CellTo);
			}
			else
			{
				GameLogger.Log("Error!");
				OnGameower(null, new GameOverParams(false));
			}
		}

		/// <summary>
		/// A variant's cells minus CellFrom plus CellTo give the cells after the swap. Each link
		/// property of the strategy is checked against every cross link of those cells, and its
		/// weight is added when it matches, so matches of weight 3 and 5 give 8. Chain properties
		/// then adjust the weights over the whole list.
		/// </summary>
		private ChainAvailable GetBestChain(List<ChainAvailable> variants)
		{
			var strategy = _strategies.Strategies[_currentStrategy];
			foreach (var available in variants)
			{
				var ids = available.Cells.ToList();
				ids.Remove(available.CellFrom);
				ids.Add(available.CellTo);
				var w = 0;
				foreach (var id in ids)
				{
					foreach (var link in _match3Map[id].GetCrossLinks())
					{
						foreach (var property in strategy)
						{
							if (_propertiesSelector.LinckProperties.ContainsKey(property.Id))
							{
								// Copying keeps the preset's stored params unchanged and lets each
								// check add map, link and cellId without duplicate keys.
								var parameters = new Dictionary<string, object>(property.Params);
								parameters.Add("map", _match3Map);
								parameters.Add("link", link);
								parameters.Add("cellId", id);
								if (_propertiesSelector.LinckProperties[property.Id](parameters))
								{
									w += Convert.ToInt32(property.Weight);
								}
							}
						}
					}
				}

				available.Weight = w;
			}

			foreach (var property in strategy)
			{
				if (_propertiesSelector.ChainsProperties.ContainsKey(property.Id))
				{
					_propertiesSelector.ChainsProperties[property.Id](_match3Map, variants,  Convert.ToInt32(property.Weight));
				}
			}


			// Ascending order plus LastOrDefault picks the highest weight; because OrderBy is
			// stable, the last variant wins among ties. An empty list gives null.
			var ordered = variants.OrderBy(available => available.Weight);
			var result = ordered.LastOrDefault();
			return result;
		}

		/// <summary>
		/// Steps are counted only outside victory emulation and when SpentSteps is above zero.
		/// </summary>
		private void OnStartTurn(CoreParams cp, IModelParams modelParams)
		{
			if (_victory || _match3Map.SpentSteps <= 0) {return;}
			_currentRecord.Steps++;
		}

		/// <summary>
		/// Each finished turn starts the next bot move, so the game plays itself through this event
		/// loop.
		/// </summary>
		private void OnEndTurn(CoreParams cp, IModelParams modelParams)
		{
			if (_victory || _gameower) {return;}
			ProcessStep();
		}

		/// <summary>
		/// Only the first gameover is handled. Score here is the game score; after victory
		/// emulation the final score also includes the bonus.
		/// </summary>
		private void OnGameower(CoreParams cp, IModelParams modelParams)
		{
			if (_victory || _gameower) {return;}
			_gameower = true;
			_currentRecord.Score = _match3Map.Score;
			_currentRecord.Win = (modelParams as GameOverParams).IsVictory;
			if (_currentRecord.Win)
			{
				VictoryEmulation();
			}
			else
			{
				EndGame();
			}
		}

		/// <summary>
		/// Disposes the map now but builds the next game after the end of the frame; EndGame uses
		/// this on every third game.
		/// </summary>
		private IEnumerator  DelayedPlay()
		{
			if (_match3Map != null)
			{
				_match3Map.Dispose();
				DetachEvents();
				_match3Map = null;
			}

			yield return new WaitForEndOfFrame();
			PlayNewGame();
		}

		/// <summary>
		/// Ends a batch: the Start button is enabled again and _prepared is set so the same battle
		/// can run again.
		/// </summary>
		private void Stop()
		{
			Progress.gameObject.SetActive(false);
			ShowResults();
			StartButton.GetComponent<UIButton>().isEnabled = true;
			_prepared = true;
		}

		/// <summary>
		/// Steps, scores and damage are averaged over wins only, and FuuuFactor over losses only.
		/// For wins with damage 4 in 2 steps and 6 in 3 steps: min 4, max 6, average 5, per step
		/// (2+2)/2 = 2.
		/// </summary>
		private void ShowResults()
		{
			_testsCounter++;
			var steps = 0f;
			var score = 0f;
			var finalScore = 0f;
			var win = 0;
			var fail = 0;
			var damage = 0f;
			var damageMin = int.MaxValue;
			var damageMax = 0;
			var avgDamage = 0f;
			var eDamageOne = 0f;
			var fuuuFactor = 0f;
			var winSeeds = string.Empty;
			var failSeeds = string.Empty;
			foreach (var keyValuePair in _record)
			{
				if (keyValuePair.Value.Win)
				{
					win++;
					steps += keyValuePair.Value.Steps;
					score += keyValuePair.Value.Score;
					finalScore += keyValuePair.Value.FinalScore;
					if (damageMin > keyValuePair.Value.Damage) {damageMin = keyValuePair.Value.Damage;}
					if (damageMax < keyValuePair.Value.Damage) {damageMax = keyValuePair.Value.Damage;}
					damage += keyValuePair.Value.Damage;
					eDamageOne += (float) keyValuePair.Value.Damage / keyValuePair.Value.Steps;
					if (string.IsNullOrEmpty(winSeeds) == false) {winSeeds += ", ";}
					// Adds a line break before the 8th, 15th and so on win entry, giving seven
					// entries per line.
					if ((win - 1) % 7 == 0 && win - 1 != 0) {winSeeds += "\n";}
					string t;
					var first = string.Empty;
					// Adds the first swap as ", from-to", so an entry reads like "[00042, 15,
					// 03-04]".
					if (keyValuePair.Value.FirstExchange.Count > 0) {t = first; first = t + ", " + FormatToo(keyValuePair.Value.FirstExchange[0]) + "-" + FormatToo(keyValuePair.Value.FirstExchange[1]);}
					t = winSeeds;
					winSeeds = t + "[" + FormatFive(keyValuePair.Value.Seed) + ", " + FormatToo(keyValuePair.Value.Steps) + first + "]";
				}
				else
				{
					fail++;
					fuuuFactor += keyValuePair.Value.FuuuFactor;
					if (string.IsNullOrEmpty(failSeeds) == false) {failSeeds += ", ";}
					// Adds a line break before the 9th, 17th and so on loss entry, giving eight
					// per line.
					if ((fail - 1) % 8 == 0 && fail - 1 != 0) {failSeeds += "\n";}
					string t;
					t = failSeeds;
					failSeeds = t + "[" + FormatFive(keyValuePair.Value.Seed) + ", " + FormatToo(keyValuePair.Value.FuuuFactor) + "%]";
				}
			}

			if (win > 0)
			{
				steps = steps / win;
				score = score/win;
				finalScore = finalScore/win;
				avgDamage = damage / win;
				eDamageOne = eDamageOne / win;
			}
			else
			{
				// With no wins, damageMin would still be int.MaxValue, so 0 is shown instead.
				damageMin = 0;
			}

			if (fail > 0)
			{
				fuuuFactor = fuuuFactor / fail;
			}

			var gridItem = NGUITools.AddChild(ResultGrid.gameObject, StatisticsItemPrefab);
			var item = gridItem.GetComponent<VirtualPlayerStatisticsItem>();
			item.Num.text = _testsCounter.ToString();
			item.Steps.text = Math.Round(steps, 2).ToString();
			// Shows the final score and, in brackets, the part added after the game itself
			// (finalScore minus score).
			item.Score.text = Math.Round(finalScore).ToString() + "(" + Math.Round(finalScore - score) + ")";
			item.Win.text = win.ToString();
			item.Fail.text = fail.ToString();
			item.Damage.text = damageMin + " | " + Math.Round(avgDamage, 3) + " | " + damageMax + " | " + Math.Round(eDamageOne, 3);
			item.FuuuFactor.text = Math.Round(fuuuFactor)+"%";
			_result.Add(_testsCounter, item);
			StartCoroutine(RepositionGrid());
			var details = "-------------------------------------------------------------------------------------------------------------------------------------------------\n";
			details += "Зона: " + _currentZone + ", Битва: " + _currentBattle + ", Комплексити: " + _currentComplexity + ", Стратегия : " + _currentStrategy +  "\n";
			details += "Общий средний счёт: " + finalScore + ", Средний счёт игры: " + score + ", Средний счёт TotemRush: " + (finalScore - score) + "\n";
			details += "Прогонов: " + _currentGameCount + ", Побед: " + item.Win.text + ", Поражений: " + item.Fail.text + ", FuuuFactor: " + item.FuuuFactor.text + "\n";
			details += "Среднее кол-во ходов до победы: " + item.Steps.text + ", Min. урона: " + damageMin + ", Max. урона: " + damageMax + ", Средний урон: " + Math.Round(avgDamage, 3) + ", Средний урон за 1 ход: " +  Math.Round(eDamageOne, 3) + "\n";
			details += "Выигрышные сиды: " + "\n" + winSeeds + "\n";
			details += "Проигрышные сиды: " + "\n" + failSeeds + "\n";
			_vpResult.Save(details);
		    Debug.Log(UiTavernController.ParsTime(TimeValue.GetUnixTimeDouble(0) - _dt));

		}

		/// <summary>
		/// Pads to at least two digits: 7 → "07", 123 → "123".
		/// </summary>
		private string FormatToo(int n)
		{
			return string.Format("{0:D2}", n);
		}

		/// <summary>
		/// Pads to at least five digits: 42 → "00042".
		/// </summary>
		private string FormatFive(int n)
		{
			return string.Format("{0:D5}", n);
		}

		/// <summary>
		/// With _victory set, turn handlers ignore the boosters' events. If steps remain and the
		/// game is not timed, add_fatality_element is activated and steps are zeroed. Then
		/// activate_fatality_element repeats until no bonus cell without an effect remains, and the
		/// map finishes with GameMatch3NoStep before EndGame.
		/// </summary>
		private void VictoryEmulation()
		{
			_victory = true;
			_match3Map.GameVictory = true;

			if ((_match3Map.Steps > 0) && (_match3Map.GameType != GameTypes.Time))
			{
				var addFatalityElement = (BoosterMatch3) FactoryManager.Instance.Build<Match3MapVirtualPlayer, string, RawNode, Assets.game.Player>(typeof (BoosterMatch3),"add_fatality_element",_match3Map,"add_fatality_element",_match3Map.BoostersRepository.GetNode("add_fatality_element", '/'),_match3Map.User);
				addFatalityElement.Activate(new List<int> {-1});
				_match3Map.Steps = 0;
			}

			IEnumerable<Match3Cell> cells;
			var check = false;
			do
			{
				var activateFatalityElement = (BoosterMatch3) FactoryManager.Instance.Build<Match3MapVirtualPlayer, string, RawNode, Assets.game.Player>(typeof (BoosterMatch3),"activate_fatality_element",_match3Map,"activate_fatality_element",_match3Map.BoostersRepository.GetNode("activate_fatality_element", '/'),_match3Map.User);
				activateFatalityElement.Activate(new List<int> { -1 });
				cells = _match3Map.GetAllCells(cell => _match3Map.IsBonus(cell) && !_match3Map.IsHasEffect(cell));
				check = cells.Any();
			} while (check);

			_match3Map.ResetFieldStates();
			_match3Map.GameMatch3NoStep();
			_victory = false;
			EndGame();
		}

		/// <summary>
		/// Stores damage, final score, seed, FuuuFactor and the first swap, then stops at the
		/// requested count or starts the next game.
		/// </summary>
		private void EndGame()
		{
			var buildingsHp = GetBuildingsHp();
			_currentRecord.Damage = _startBuildingsHp - buildingsHp;
			_currentRecord.FinalScore = _match3Map.Score;
			_currentRecord.Seed = _match3Map.StartSeed;
			_currentRecord.FuuuFactor =  _match3Map.FuuuFactor();
			_currentRecord.FirstExchange.AddRange(_firstExchange);
			_firstExchange.Clear();
			// For example, game 3 of 10 sets the bar to 0.3.
			Progress.value = (float) _currentGameCount/_playCount;
			_record.Add(_currentGameCount, _currentRecord);
			if (_currentGameCount == _playCount)
			{
				Stop();
			}
			else
			{
				// Every third game the next one waits a frame through DelayedPlay; the others
				// start at once.
				if (_currentGameCount % 3 == 0)
				{
					StartCoroutine(DelayedPlay());
				}
				else
				{
					PlayNewGame();
				}
			}
		}

		/// <summary>
		/// When all rows fit (count × cellHeight ≤ panel height) nothing scrolls: with cellHeight
		/// 40 and height 200, the 6th row is the first to scroll. Otherwise it waits a frame for
		/// the layout, then springs the panel so the last row sits at the bottom.
		/// </summary>
		private IEnumerator RepositionGrid()
		{
			ResultGrid.Reposition();
			var items = _testsCounter * ResultGrid.cellHeight;
			if (items <= _scrollPanel.height) {yield break;}
			yield return new WaitForEndOfFrame();
			if (_result.Count <= 0) {yield break;}
			var lastItemTransform = _result.Last().Value.transform;
			var offset = -_scrollPanel.cachedTransform.InverseTransformPoint(lastItemTransform.position);
			offset.y -= (_scrollPanel.height - ResultGrid.cellHeight);
			offset.x = _scrollPanel.cachedTransform.localPosition.x;
			SpringPanel.Begin(_scrollPanel.cachedGameObject, offset, 8f);
		}

		/// <summary>
		/// Must mirror DetachEvents so a disposed map no longer calls these handlers.
		/// </summary>
		private void AttachEvents()
		{
			_match3Map.Event.Attach(_match3Map.Match3MapEvent.startTurn, OnStartTurn, "Bot -> OnStartTurn");
			_match3Map.Event.Attach(_match3Map.Match3MapEvent.endTurn, OnEndTurn, "Bot -> OnEndTurn");
			_match3Map.Event.Attach(_match3Map.Match3MapEvent.gameover, OnGameower, "Bot -> OnGameower");
		}

		private void DetachEvents()
		{
			_match3Map.Event.Detach(_match3Map.Match3MapEvent.startTurn, OnStartTurn);
			_match3Map.Event.Detach(_match3Map.Match3MapEvent.endTurn, OnEndTurn);
			_match3Map.Event.Detach(_match3Map.Match3MapEvent.gameover, OnGameower);
		}

		/// <summary>
		/// Closing the dialog disposes any running map and unsubscribes, which stops the batch.
		/// </summary>
		protected override void OnHide()
		{
			base.OnHide();
			if (_match3Map != null)
			{
				_match3Map.Dispose();
				DetachEvents();
				_match3Map = null;
			}
		}
	}
}
