/*
 * Per-level model whose constructor takes an init node but reads nothing from it.
 */
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.framework.models.buildings.levels
{
    public class LevelModel
    {
        #region Constructors

        public LevelModel(RawNode initNode)
        {
        }

        #endregion
	}
}
