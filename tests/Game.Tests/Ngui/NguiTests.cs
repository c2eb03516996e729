using System;
using System.Collections.Generic;
using System.Text;
using Assets.game.views;
using Assets.game.views.Inventory;
using UnityEngine;
using Xunit;

namespace Game.Tests.Ngui
{
    public class NguiTests
    {
        // A header of languages, a quoted value holding a comma, doubled quotes and a line break,
        // an empty line, and a row that lacks its second language.
        const string Csv = "KEY,EN,RU\r\n" +
                           "ui-ok,OK,Ладно\r\n" +
                           "ui-quote,\"Say \"\"hi\"\", friend\",\"Скажи\nпривет\"\r\n" +
                           "\r\n" +
                           "ui-short,Only\n";

        [Fact]
        public void LanguageSelection_switches_the_language_that_the_loaded_csv_is_read_in()
        {
            EngineLoop.Reset();
            Localization.LoadCSV(Encoding.UTF8.GetBytes(Csv));
            Localization.language = "en";
            GameObject go = new GameObject("Language");
            UIPopupList list = go.AddComponent<UIPopupList>();
            go.AddComponent<LanguageSelection>();
            UILabel label = new GameObject("Label").AddComponent<UILabel>();
            label.gameObject.AddComponent<UILocalize>().key = "ui-ok";
            // This frame runs the components' start-up: LanguageSelection fills the popup with the
            // language columns that follow KEY in the header, and UILocalize writes the text for
            // its key into the label.
            EngineLoop.Frame();

            Assert.Equal(new List<string> { "EN", "RU" }, list.items);
            Assert.Equal("OK", label.text);
            Assert.Equal("Say \"hi\", friend", Localization.Get("ui-quote"));

            // Setting the popup's value switches Localization.language, and the label shows the
            // new text without another frame.
            list.value = "RU";

            Assert.Equal("RU", Localization.language);
            Assert.Equal("Ладно", label.text);
            Assert.Equal("Скажи\nпривет", Localization.Get("ui-quote"));
            // ui-short has no RU cell, so in RU Get returns the key itself, while GetWithLocale
            // still finds the EN text.
            Assert.Equal("Only", Localization.GetWithLocale("ui-short", "EN"));
            Assert.Equal("ui-short", Localization.Get("ui-short"));
            Assert.False(Localization.Exists("ui-missing"));
            Assert.Equal("ui-missing", Localization.Get("ui-missing"));
            // When a fallback is given, a missing key yields the fallback in place of the key.
            Assert.Equal("Group VK", Localization.Get("ui-missing", "Group VK"));
        }

        [Fact]
        public void Inventory_background_lays_its_blank_items_out_in_grid_cells()
        {
            EngineLoop.Reset();
            UiInventoryBlankItem blank = new GameObject("Blank").AddComponent<UiInventoryBlankItem>();
            blank.Root = blank.gameObject.AddComponent<UIWidget>();
            UIGrid grid = new GameObject("Grid").AddComponent<UIGrid>();
            grid.cellWidth = 100f;
            grid.cellHeight = 50f;
            grid.maxPerLine = 3;
            UiInventoryBackgroundController background = new GameObject("Background").AddComponent<UiInventoryBackgroundController>();
            background.BlankItem = blank;
            background.GridItems = grid;
            background.BlankItemSize = new Vector2(90.7f, 40f);
            EngineLoop.Frame();

            List<Transform> items = grid.GetChildList();
            Assert.Equal(5, items.Count);
            // With three per line and 100 x 50 cells, index 2 sits in column 2 at x = 2 * 100, and
            // index 4 sits in row 1, column 1 at (100, -50); the blank width of 90.7 comes out as
            // 90.
            Assert.Equal(new Vector3(200f, 0f, 0f), items[2].localPosition);
            Assert.Equal(new Vector3(100f, -50f, 0f), items[4].localPosition);
            Assert.Equal(90, items[4].GetComponent<UIWidget>().width);

            // Hidden children give up their cell; a centred block has its middle on the origin.
            grid.hideInactive = true;
            items[0].gameObject.SetActive(false);
            grid.pivot = UIWidget.Pivot.Center;
            // repositionNow makes the next frame lay the grid out again with the new pivot and the
            // hidden child left out.
            grid.repositionNow = true;
            EngineLoop.Frame();

            // Items 1 to 3 fill row 0 and item 4 starts row 1, so the block is 3 by 2; centred,
            // the columns sit at -100, 0 and 100 and the rows at 25 and -25.
            Assert.Equal(new Vector3(-100f, 25f, 0f), items[1].localPosition);
            Assert.Equal(new Vector3(-100f, -25f, 0f), items[4].localPosition);
        }

        [Fact]
        public void Hud_text_rises_to_its_end_and_reports_finished_once_and_takes_the_colour_it_is_shown_in()
        {
            EngineLoop.Reset();
            GameObject go = new GameObject("HudText");
            go.AddComponent<UILabel>();
            var view = go.AddComponent<UiHUDTextItemView>();
            int finished = 0;
            view.OnFinished = g => finished++;
            go.transform.localPosition = new Vector3(10f, 20f, 0f);

            view.Show("+5", null, 40, 0.5f, "", FontType.Totemrush, false);
            TweenPosition rise = go.GetComponent<TweenPosition>();
            Assert.True(EngineLoop.RunUntil(() => !rise.enabled, 60));

            // The rise ends 70 units above the start height of 20, with x unchanged and the scale
            // back at one.
            Assert.Equal(new Vector3(10f, 90f, 0f), go.transform.localPosition);
            Assert.Equal(Vector3.one, go.transform.localScale);
            Assert.True(EngineLoop.RunUntil(() => finished > 0, 10));
            Assert.False(go.activeSelf);

            // Sixty more frames after the finish must not call OnFinished again, so the count
            // stays at one.
            EngineLoop.RunFrames(60);
            Assert.Equal(1, finished);

            // Shown again from the pool with a colour, the text takes that colour.
            view.Show("-5", Color.red, 40, 0.5f, "", FontType.Totemrush, false);
            Assert.Equal(Color.red, go.GetComponent<UILabel>().color);
        }
    }
}
