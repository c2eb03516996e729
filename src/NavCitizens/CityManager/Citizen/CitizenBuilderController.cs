/*
 * A citizen that always asks the base class's CreateJob for the "builder_walk" job.
 */
using Assets.game;
using Assets.framework.models.actions;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Field;
using assets.framework.models.buildings;
using assets.framework.core.repositories;
using fastJSON;
using UnityEngine;

namespace Assets.NavCitizens.CityManager.Citizen
{
    public class CitizenBuilderController : CitizenController
    {

        protected override void GetAJob()
        {
            CreateJob("builder_walk");
        }
    }
}
