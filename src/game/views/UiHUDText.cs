/*
 * Pool of floating HUD text items under one parent. The constructor creates 15 inactive items.
 * ShowHUDText schedules a timer that calls ShowScore, which takes an item from the queue, or
 * creates a new one when the queue is empty, places it and starts its animation. When an item
 * finishes it comes back through OnFinished and rejoins the queue. After Destroy the queue is
 * null, so pending shows do nothing and items still animating are destroyed when they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views
{
    public class UiHUDText
    {
        /// <summary>
        /// Holds the ShowHUDText arguments until the timer fires. A null Color means the item shows
        /// white with a gradient.
        /// </summary>
        private struct Score
        {
            public string Type;
            public string Text;
            public int Size;
            public Color? Color;
            public Vector3 Pos;
            public FontType FontType;
        }

        /// <summary>
        /// Read when the text is shown, not when it is scheduled, so SetSpeed also affects texts
        /// still waiting on a timer.
        /// </summary>
        private float _speed = 0.8f;

        private readonly GameObject _parent;
        private Queue<GameObject> _uiHUDTextItemsViews;
        private Timer _timerWait;
        /// <summary>
        /// Like _speed, read when the text is shown; it makes the item darken its outline from the
        /// text color.
        /// </summary>
        private bool _changeEffectColor;

        private readonly StateManager _stateManager;

        public UiHUDText(StateManager stateManager, GameObject parent)
        {
            _parent = parent;
            _stateManager = stateManager;

            _uiHUDTextItemsViews = new Queue<GameObject>();
            for (int i = 0; i < 15; i++)
            {
                GameObject obj = _stateManager.Display.AddChild(_parent, "UIHUDTextItemView");
                obj.SetActive(false);
                _uiHUDTextItemsViews.Enqueue(obj);
            }
        }

        /// <summary>
        /// Even with timeWait 0 the text goes through a Timer and is not shown inside this call.
        /// </summary>
        public void ShowHUDText(string text, Color? color, Vector3 pos, string type = "", float timeWait = 0.0f, int size = 75, FontType fontType = FontType.Totemrush)
        {
            // Only the latest timer is kept, so Destroy disposes only the most recent pending
            // text. Earlier delayed texts are skipped once the pool is gone.
            _timerWait = Timer.Create(timeWait, () => ShowScore(new Score
            {
                Type = type,
                Text = text,
                Color = color,
                Pos = pos,
                Size = size,
                FontType = fontType
            }));
        }

        public void SetSpeed(float speed)
        {
            _speed = speed;
        }

        public void ChangeEffectColor(bool change)
        {
            _changeEffectColor = change;
        }

        private void ShowScore(Score score)
        {
            if (_uiHUDTextItemsViews == null)
            {
                return;
            }
            UiHUDTextItemView textItem;
            // When all items are in use a new one is created; it joins the queue when it finishes,
            // so the pool can grow past 15.
            if (_uiHUDTextItemsViews.Count == 0)
            {
                var go = _stateManager.Display.AddChild(_parent, "UIHUDTextItemView");
                textItem = go.GetComponent<UiHUDTextItemView>();
            }
            else
            {
                textItem = _uiHUDTextItemsViews.Dequeue().GetComponent<UiHUDTextItemView>();
            }
            textItem.transform.localPosition = score.Pos;
            // OnFinished removes this handler again, so a reused item never has two handlers.
            textItem.OnFinished += OnFinished;
            textItem.Show(score.Text, score.Color, score.Size, _speed, score.Type, score.FontType, _changeEffectColor);
        }

        private void OnFinished(GameObject uiHUDTextItemViewGo)
        {
            UiHUDTextItemView uiHudTextItem = uiHUDTextItemViewGo.GetComponent<UiHUDTextItemView>();
            uiHudTextItem.OnFinished -= OnFinished;
            // Items that finish after Destroy are destroyed here, not pooled.
            if (_uiHUDTextItemsViews == null)
            {
                MonoBehaviour.Destroy(uiHUDTextItemViewGo);
                return;
            }
            _uiHUDTextItemsViews.Enqueue(uiHUDTextItemViewGo);
        }

        public void Destroy()
        {
            if (_timerWait != null)
            {
                _timerWait.Dispose();
            }   
            // Only idle items are in the queue here; items still animating are destroyed later
            // through OnFinished.
            foreach (GameObject uiHUDTextItem in _uiHUDTextItemsViews)
            {
                MonoBehaviour.Destroy(uiHUDTextItem);
            }

            _uiHUDTextItemsViews.Clear();
            _uiHUDTextItemsViews = null;
        }
    }
}
