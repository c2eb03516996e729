using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.game.match3.model.elements;
using Assets.game.views.Field;
using Game.Tests.Match3;
using UnityEngine;
using Xunit;

namespace Game.Tests.Views
{
    public class ElementViewTests
    {
        /// <summary>
        /// A chain that attacks the shipped battle's tower sets off as a wave that starts at its far end: each
        /// piece waits 0.066 s for every piece of the chain that is farther from the target than it is.
        /// </summary>
        [Fact]
        public void ChainAttack_FarthestPieceSetsOffFirst()
        {
            var map = new Match3Battle(Match3Game.Boot()).Map;
            var tower = map.GetAllCells(c => map.IsCompareId(c, "tower")).Single().Element;
            var byDistance = map.GetAllCells(c => map.IsSimple(c))
                .OrderBy(c => (ElementView.TransformIndexToPosition(tower.Cell.Id) - ElementView.TransformIndexToPosition(c.Id)).magnitude)
                .ToList();
            var chain = new List<int> { byDistance.First().Id, byDistance[byDistance.Count / 2].Id, byDistance.Last().Id };

            var delays = chain.Select(cellId =>
            {
                ElementBase element = map[cellId].Element;
                element.Chain = chain;
                element.AnimationTarget = new ElementBase.AnimateTarget { TargetElement = tower, TargetCell = tower.Cell };
                var view = new GameObject("element").AddComponent<ElementView>();
                typeof(ElementView).GetField("_model", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, element);
                view.StartDamageAnimation();
                return view.GetComponent<TweenPosition>().delay;
            }).ToList();

            Assert.Equal(0.1f + 0.066f * 3, delays[0], 4);
            Assert.Equal(0.1f + 0.066f * 2, delays[1], 4);
            Assert.Equal(0.1f + 0.066f * 1, delays[2], 4);
        }
    }
}
