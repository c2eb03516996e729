using Assets.game;
using assets.framework.models.actions;
using Assets.game.Components;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.stateManager.factories;
using Assets.game.views;
using Assets.game.views.Field;
using assets.framework.models.buildings;
using assets.framework.core.repositories;
using fastJSON;
using Assets.game.views.blueprints;
using UnityEngine;
using assets.framework.core.database;
using assets.framework.models.buildings.builds.jobs;
using Assets.game.views.windows.window_parts.min_max;

namespace Assets.NavCitizens.CityManager.Citizen
{
    /// <summary>
    /// Builder citizen; it differs only in the job it asks for.
    /// </summary>
    public class CitizenBuilderController : CitizenController
    {

        protected override void GetAJob()
        {
            // The job name must match a defined job entry.
            CreateJob("builder_walk");
        }
    }
}
