/*
 * Counts up a match-3 score and fills a star progress bar, placing friends' avatars along the bar
 * at their scores. InitPve or InitPvp must run first; each subscribes ScoreChanged to a field view
 * event, and that handler only piles up pending points. FixedUpdate drains those points into
 * _score in steps and maps the score to a bar fraction through GetFillPositionByScore. It then
 * runs CheckStars for the star animations and eases the bar toward that fraction, activating
 * avatars and star glows once the bar passes them. Earning the third star on a non-mobile
 * horizontal screen rescales the bar past that star through InitOverstar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.framework.models.ratings;
using Assets.game.match3.model;
using Assets.game.modelsView.characters;
using Assets.game.stateManager;
using Assets.game.views.Field;
using UnityEngine;

namespace Assets.game.views.Widgets.UIPointsView
{
    public class UiPointsView : MonoBehaviour
    {
        private int _score;
        private int _points;
        private float _time;

        public UILabel ScoreLabel;

        public UIWidget Background;

        public Transform BackgroundTopPosition;

        public UISpriteProgress ProgressBar;

        public GameObject PointsAvatarRoot;
        public GameObject PointsAvatarPrefab;

        private Match3Map _model;
        private Animator _animator;
        private FieldView _fieldView;
        private StateManager _stateManager;

        private float _deltaProgress;
        private float _currentProgress;
        private float _progressAmmount;
        /// <summary>
        /// Bar fractions where each star's score falls; the bar is split piecewise linearly between
        /// them.
        /// </summary>
        public float Star1Position = 0.33f;
        public float Star2Position = 0.66f;
        public float Star3Position = 1.0f;

        /// <summary>
        /// One flag per star, so each star's show animation plays only once.
        /// </summary>
        private bool[] _starsActivated;

        // Аватары друзей 
        private List<FriendRating> _battleRatings = new List<FriendRating>();
        private List<FriendRating> _sortingFriends = new List<FriendRating>();
        /// <summary>
        /// Avatars still waiting to activate, mapped to their bar fraction; FixedUpdate removes
        /// each one when it activates.
        /// </summary>
        private readonly Dictionary<UIPointsAvatarController, float> _friendsAvatars = new Dictionary<UIPointsAvatarController, float>();

        // Сияние возле звезд
        public List<GameObject> Spliter1Star = new List<GameObject>();
        public List<GameObject> Spliter2Stars = new List<GameObject>();
        public List<GameObject> Spliter3Stars = new List<GameObject>();
        /// <summary>
        /// Keys are bar fractions a little before each star (0.264, 0.561 and 0.9 with the default
        /// positions). FixedUpdate turns a group on when the bar passes its key, and CheckStars
        /// turns it off when that star is earned.
        /// </summary>
        readonly Dictionary<float, List<GameObject>> _starsGlow = new Dictionary<float, List<GameObject>>();

        private Assets.framework.models.pve_maps.zones.battles.PveBattle _pveBattlePve;

        public void InitPve(StateManager stateManager,string zoneId,string battleId, FieldView fieldView, List<FriendRating> battleRatings)
        {
            _fieldView = fieldView;
            _model = fieldView.Model;
            _stateManager = stateManager;
            // Copied so that adding the player's own rating later leaves the caller's list
            // unchanged.
            _battleRatings = battleRatings.ToList();
            _pveBattlePve = _stateManager.Player.PveMaps["0"].Zones[zoneId].Battles[battleId];
            ScoreLabel.text = "0";
            _animator = GetComponent<Animator>();
            _starsActivated = new bool[3];
            _fieldView.ScoreChanged += ScoreChanged;

            InitAvatars();
            InitGlow();
        }

        public void InitPvp(StateManager stateManager, FieldView fieldView)
        {
            _fieldView = fieldView;
            _model = fieldView.Model;
            _stateManager = stateManager;
            _animator = GetComponent<Animator>();
            _starsActivated = new bool[3];
            // PvP subscribes to a different event and never builds avatars, so _battleRatings
            // stays empty and _pveBattlePve stays unset.
            _fieldView.PvpScoreChanged += ScoreChanged;
            InitGlow();
        }

        public void OnChangeOrientation(GameObject newPlacer)
        {
            transform.SetParent(newPlacer.transform, false);
        }

        private void InitGlow()
        {
            _starsGlow[Star1Position * 0.8f] = Spliter1Star;
            _starsGlow[Star2Position * 0.85f] = Spliter2Stars;
            _starsGlow[Star3Position * 0.9f] = Spliter3Stars;
        }

        private void InitAvatars()
        {
            // Mobile screens get no avatars at all.
            if (ScreenInfo.IsMobile)
            {
                return;
            }
            // Moves the avatar root half a bar length down; each avatar's y offset along the bar
            // is then added from this point.
            PointsAvatarRoot.transform.localPosition = new Vector3(0,-ProgressBar.Length/2f);

            int firstStarScore = _model.Stars[0];
            int secondStarScore = _model.Stars[1];
            int thirdStarScore = _model.Stars[2];

            // Splits each of the two star intervals into halves using integer division. Example:
            // stars 1000, 2000 and 4000 give 1000-1500, 1500-2000, 2000-3000 and 3000-4000.
            List<int[]> rangesAvatars = new List<int[]>()
            {
                new[] {firstStarScore, firstStarScore + (secondStarScore - firstStarScore)/2},
                new[] {firstStarScore + (secondStarScore - firstStarScore)/2, secondStarScore},
                new[] {secondStarScore, secondStarScore + (thirdStarScore - secondStarScore)/2},
                new[] {secondStarScore + (thirdStarScore - secondStarScore)/2, thirdStarScore}
            };

            // The player's stored best score joins the ratings only when it is positive.
            if (_pveBattlePve.Score > 0)
            {
                _battleRatings.Add(new FriendRating(_stateManager.Player.Id,_pveBattlePve.Score,false));
            }

            _sortingFriends = _battleRatings.OrderByDescending(x => x.Rating).ToList();

            FillAvatars(rangesAvatars);

            if (_sortingFriends.Count > 0)
            {
                var first = _sortingFriends.First();
                
                // When the top rating beats the third star, that rater gets a raised crown avatar
                // at depth 40 (4 ranges times 10). When it activates, and it is not the player's
                // own, the player's raised avatar is added at depth 100.
                if (first.Rating > thirdStarScore)
                {
                    UIPointsAvatarController avatar = AddFriendAvatar(first, rangesAvatars.Count * 10,true);
                    avatar.OnActivate += () =>
                    {
                        if (_stateManager.Player.Id != avatar.UserRating.UserId)
                            AddPlayerAvatar(100);
                    };
                }
            }
            
        }

        private void AddPlayerAvatar(int depth)
        {
            // Uses the stored best battle score, not the score now being counted.
            var playerRating = new FriendRating(_stateManager.Player.Id, _pveBattlePve.Score,false);
            var avatar = AddFriendAvatar(playerRating, depth, true);
            avatar.Activate();
        }

        private void InitOverstar()
        {
            // When the top rating exceeds the third star, the span above that star is split into
            // five 20% ranges. Example: third star 4000 and top 6000 give delta 2000 and the
            // ranges 4000-4400, 4400-4800, 4800-5200, 5200-5600 and 5600-6000. In every other case
            // the player's raised avatar is added instead.
            if (_sortingFriends.Count > 0)
            {
                int thirdStarScore = _model.Stars[2];

                var first = _sortingFriends.First();

                if (first.Rating > thirdStarScore)
                {

                    int delta = first.Rating - thirdStarScore;

                    List<int[]> rangesAvatars = new List<int[]>()
                    {
                        new[] {thirdStarScore, thirdStarScore + (int) (delta*0.2f)},
                        new[] {thirdStarScore + (int) (delta*0.2f), thirdStarScore + (int) (delta*0.4f)},
                        new[] {thirdStarScore + (int) (delta*0.4f), thirdStarScore + (int) (delta*0.6f)},
                        new[] {thirdStarScore + (int) (delta*0.6f), thirdStarScore + (int) (delta*0.8f)},
                        new[] {thirdStarScore + (int) (delta*0.8f), thirdStarScore + delta}
                    };

                    // The last range ends exactly at the top rating, and GetFriendsOnRange
                    // excludes both ends, so the top rater is not placed a second time.
                    FillAvatars(rangesAvatars);
                }
                else
                {
                    AddPlayerAvatar(100);
                }
            }
            else
            {
                AddPlayerAvatar(100);
            }
        }

        /// <summary>
        /// Places one randomly picked rater per range. Depth falls from ranges.Count*10 for the
        /// first range to 10 for the last (40, 30, 20, 10 for four ranges).
        /// </summary>
        private void FillAvatars(List<int[]> ranges)
        {
            for (int i = 0; i < ranges.Count; i++)
            {
                int[] range = ranges[i];

                List<FriendRating> friendsOnRange = GetFriendsOnRange(range[0], range[1]);

                if (friendsOnRange.Count > 0)
                {
                    if (friendsOnRange.Count > 1)
                    {
                        // When a range holds several raters, the player's own entry is dropped
                        // first; if it is absent, Find returns null and Remove does nothing.
                        friendsOnRange.Remove(friendsOnRange.Find(x => x.UserId == _stateManager.Player.Id));
                    }

                    AddFriendAvatar(friendsOnRange[UnityEngine.Random.Range(0, friendsOnRange.Count)], (ranges.Count - i )*10);
                }
            }
        }

        private UIPointsAvatarController AddFriendAvatar(FriendRating rating, int depth,bool up = false)
        {
            var newPointAvatar = NGUITools.AddChild(PointsAvatarRoot, PointsAvatarPrefab).GetComponent<UIPointsAvatarController>();
            newPointAvatar.Init(_stateManager, rating, up);
            
            var fillScore = GetFillPositionByScore(rating.Rating);
            // A side avatar sits 110 units left of the bar, at the bar position of its score. A
            // raised avatar sits 70 units beyond the bar's full length.
            newPointAvatar.transform.localPosition += new Vector3(!up ? -110 : 0, !up ? ProgressBar.GetProgressPosition(fillScore) : ProgressBar.Length + 70);
            newPointAvatar.gameObject.name = rating.Rating.ToString();
            _stateManager.Display.SetDepthRecursively(newPointAvatar.transform, depth);
            // Registers the avatar with its bar fraction so that FixedUpdate can activate it once
            // the bar passes that point.
            _friendsAvatars.Add(newPointAvatar, fillScore);

            return newPointAvatar;
        }

        private List<FriendRating> GetFriendsOnRange(int firstScore, int lastScore)
        {
            List<FriendRating> result = new List<FriendRating>();
            foreach (FriendRating ava in _battleRatings)
            {
                // Both bounds are exclusive, so a rating exactly on a boundary, such as 1500 in
                // the example ranges, lands in no range.
                if (ava.Rating > firstScore && ava.Rating < lastScore)
                {
                    result.Add(ava);
                }
            }
            return result;
        }

        /// <summary>
        /// Example with stars 1000, 2000 and 4000 and the default positions: a score of 500 has
        /// index 0 and maps to 0.5*0.33 = 0.165. A score of 3000 has index 2, giving
        /// (3000-2000)/2000 = 0.5, and maps to 0.34*0.5+0.66 = 0.83.
        /// </summary>
        private float GetFillPositionByScore(int score)
        {
            float result;

            int starIndex = GetStarIndex(score);

            if (starIndex == 3)
            {
                score -= _model.Stars[2];
                int maxScore = GetMaxScore();
                maxScore -= _model.Stars[2];
                // Above the third star the fraction restarts from zero over the span up to the top
                // rating, because the bar has been rescaled. On mobile, on a vertical screen, or
                // when no rating exceeds the third star, the result stays at 1.0.
                bool isOvestar = !ScreenInfo.IsMobile && ScreenInfo.IsHorizontal && maxScore > 0;
                result = isOvestar ? (float) score/maxScore : 1.0f;
                return result;
            }

            result = starIndex == 0 ? (score/(float)_model.Stars[starIndex]) : 
                    (score - (float)_model.Stars[starIndex - 1])/(_model.Stars[starIndex] - (float)_model.Stars[starIndex-1]);
 
            if (starIndex == 0)
            {
                result = Star1Position*result;
            } 
            else if (starIndex == 1)
            {
                result = (Star2Position - Star1Position)*result + Star1Position;
            } 
            else if (starIndex == 2)
            {
                result = (Star3Position - Star2Position)*result + Star2Position;
            }

            return result;
        }

        private void CheckStars()
        {
            for (int i = 0; i < 3; i++)
            {
                // The star shows at >= while GetStarIndex counts only scores strictly above a
                // star. A score of exactly 1000 therefore shows star 1 and sits at the top of the
                // first segment, at 0.33.
                if ((float)_score >= (float)_model.Stars[i] && !_starsActivated[i])
                {
                    // Animator states are named by star number, from "1StarShow" to "3StarShow".
                    _animator.Play((i+1) + "StarShow");
                    _starsActivated[i] = true;
                    if (i == 2)
                    {
                        if (!ScreenInfo.IsMobile && ScreenInfo.IsHorizontal)
                        {
                            InitOverstar();
                        }
                    }
                    switch (i)
                    {
                        case 0:
                            foreach (var glow in Spliter1Star)
                            {
                                glow.SetActive(false);
                            }
                            // Moves on to the next star, so a single big score step can earn
                            // several stars in the same call.
                            continue;
                        case 1:
                            foreach (var glow in Spliter2Stars)
                            {
                                glow.SetActive(false);
                            }
                            continue;
                        case 2:
                            foreach (var glow in Spliter3Stars)
                            {
                                glow.SetActive(false);
                            }
                            continue;
                    }
                }
            }
        }

        private int GetMaxScore()
        {
            if (_sortingFriends.Count == 0)
            {
                // With no ratings this returns the third star score, which makes the overstar span
                // zero.
                return _model.Stars[2];
            }
            return _sortingFriends.First().Rating;
        }

        /// <summary>
        /// Counts the stars strictly exceeded, from 0 to 3; with stars 1000, 2000 and 4000 a score
        /// of 2000 gives 1.
        /// </summary>
        private int GetStarIndex(int score)
        {
            int result = 0;
            for (int i = 0; i < 3; i++)
            {
                if (score > _model.Stars[i])
                {
                    result++;
                }
            }
            return result;
        }

        private void ScoreChanged(ScoreRecord score)
        {
            // Only accumulates the points; FixedUpdate moves them into the displayed score.
            _points += score.Points;
        }

        private void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
            _time += Time.deltaTime;

            if (_points != 0 && _time >= 0.01f)
            {
                _time = 0;
                // Each step moves a tenth of the pending points, and once fewer than 10 remain it
                // moves all of them. Example: 250 pending moves 25, then 22 of the 225 left, and
                // so on until a final 9 moves 9.
                int delta = _points/10;

                delta = delta > 0 ? delta : _points%10;
                
                _points -= delta;
                _score += delta;
                ScoreLabel.text = _score  + "";
                _progressAmmount = GetFillPositionByScore(_score); 
                CheckStars();
            }

            // Eases the displayed bar toward the target fraction, covering about 3*deltaTime of
            // the remaining gap each step.
            _deltaProgress = Mathf.Lerp(_deltaProgress, _progressAmmount, 3*Time.deltaTime);

            // Fractions of 0.01 or less never reach the bar, the avatars or the glows.
            if (_deltaProgress > 0.01f)
            {
                _currentProgress = _deltaProgress;
                ProgressBar.Progress = _deltaProgress;

                // Iterates over a copy so that entries can be removed inside the loop.
                foreach (var avatar in _friendsAvatars.ToList())
                {
                    // An avatar activates only when the bar has passed its position and the score
                    // beats its rating.
                    if (_currentProgress > avatar.Value && _score > avatar.Key.UserRating.Rating)
                    {
                        avatar.Key.Activate();
                        _friendsAvatars.Remove(avatar.Key);
                    }
                }

                foreach (var glow in _starsGlow.ToList())
                {
                    if (_currentProgress > glow.Key)
                    {
                        foreach (GameObject star in glow.Value)
                        {
                            star.SetActive(true);
                        }
                        _starsGlow.Remove(glow.Key);
                    }
                }
            }
        }

        void OnDestroy()
        {
            _model = null;
            if (_fieldView != null && _fieldView.ScoreChanged != null)
            {
                // Detaches from the field view so that a destroyed widget no longer receives score
                // events.
                _fieldView.ScoreChanged -= ScoreChanged;
            }
        }

    }
}
