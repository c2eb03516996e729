/*
 * Drives scripted tutorials. It picks one of the player's tutorial quests, walks the chain of
 * triggers inside it, and for each trigger queues that trigger's steps by numeric id. Each step
 * carries an Action string, and the constructor maps it to one handler method. Handlers open
 * screens, comics, conversations, shop marks and arrows, and send an analytics design event. A
 * step starts on its own when its condition is empty, or when SkipCondition is called with its
 * condition; SkipAndPassCondition drops a step without running it. ActiveStep is the shared gate:
 * a queued step waits while it is set, sets it before its handler runs, and relies on the handler
 * to clear it, sometimes only in a later UI callback.
 */
namespace Assets.game.modelsView.tutorials
{
    using System.Collections;
    using System.Collections.Generic;
    using UniLinq;
    using UnityEngine;

    using assets.framework.core.events;
    using Assets.framework.models.quests;
    using Assets.framework.models.quests.triggers;
    using Assets.framework.models.pve_maps;
    using Assets.framework.models.pve_maps.zones;
    using Assets.framework.models.actions;
    using Assets.game.Components;
    using Assets.game.Components.ResourcesLoad;
    using Assets.game.views;

    using Assets.game.views.Builder.Buildings;
    using Assets.game.views.Buttons;
    using Assets.game.views.Boosters;
    using Assets.game.views.Dialogs.uiTavern;
    using modelsView.pve_maps;
    using modelsView.content;
    using pve_maps.zones;
    using stateManager;
    using Assets.game.views.Widgets;

    /// <summary>
    /// Holds a single StateManager for its lifetime and keeps all tutorial progress in instance
    /// fields, so one director serves one player model. Every handler reaches screens, views,
    /// sounds and model data only through that StateManager. Init must follow construction before
    /// any step can run.
    /// </summary>
    public class TutorialDirector
    {
        #region Fields

        #region Whole system

        /// <summary>
        /// Source of the player model (tutorial quests, actions, PvE maps, versions), the content
        /// and map views, the display and the sound manager. It is set once in the constructor and
        /// read by every handler.
        /// </summary>
        private readonly StateManager _stateManager;
        /// <summary>
        /// Quest whose trigger chain is being run. It is null before Init, and again when no
        /// tutorial is available or incomplete; in that case SkipCondition and SkipAndPassCondition
        /// call SetCurrentTutorial before they look at the pending steps.
        /// </summary>
        private Quest _currentTutorial;
        /// <summary>
        /// Steps of the current trigger that are still waiting to be scheduled, ordered by numeric
        /// id. Only the first element is ever compared against a condition. A step leaves the list
        /// as soon as its timer is created, before its handler runs. The list is null until the
        /// first RunTutorialStep call.
        /// </summary>
        private List<TutorialStepView> _currentTriggerStepsView;
        /// <summary>
        /// Set to true only by Tutorial0Step20, Tutorial1Step20 and Tutorial3Step10 when they start
        /// on the PvE screen. Nothing here sets it back to false. Once it is set, every later call
        /// to Step2Main, Tutorial1Step2Main or Tutorial3Step1Main also asks for fade-in and
        /// vignette.
        /// </summary>
        private bool _fromPve = false;
        /// <summary>
        /// Tavern dialog controller stored by the steps that answer 'pvp_button_clicked'. The
        /// hero-marking steps that follow dereference it without a null check. Those steps
        /// therefore depend on an earlier step having opened the tavern and on ShowDialog having
        /// returned a UiTavernController.
        /// </summary>
        private UiTavernController _tavernController;

        /// <summary>
        /// Maps the Action string of a step view to its handler. Both timer callbacks index this
        /// dictionary directly. Every Action that can appear in step data must have an entry here,
        /// or the callback throws KeyNotFoundException when that step comes up.
        /// </summary>
        private readonly Dictionary<string, System.Action> _actions = new Dictionary<string, System.Action>();
        /// <summary>
        /// Timers created for queued steps, keyed by the step's Action string. A timer's own
        /// callback disposes it and removes its entry after the handler has run. Creating a second
        /// timer under the same key overwrites the stored reference.
        /// </summary>
        private Dictionary<string, Timer> _timers = new Dictionary<string, Timer>();
        /// <summary>
        /// Arrow object created by MarkButton. At most one exists at a time: MarkButton destroys
        /// the previous arrow before making a new one, and UnmarkButton destroys it and sets the
        /// field back to null.
        /// </summary>
        private GameObject _arrowPointer;

        #endregion

        #endregion

        #region Service

        #region Public Access

        /// <summary>
        /// Flag that handlers set to false around scripted scenes (comics, hand-offs to the map)
        /// and to true around free building steps. Init starts it at true. This class only writes
        /// it; readers are elsewhere.
        /// </summary>
        public bool CitizensFree { get; private set; }

        /// <summary>
        /// Gate shared by all queued steps. A timer callback does nothing while it is true, sets it
        /// before running a handler, and each handler clears it, either at once or in a UI
        /// callback. A handler that never clears it holds back every later step. The setter is
        /// public, so other code can release the gate too.
        /// </summary>
        public bool ActiveStep { get; set; }

        /// <summary>
        /// Trigger view whose steps are now pending. It is replaced on every RunTutorialStep call,
        /// so it always belongs to the trigger handled most recently.
        /// </summary>
        public TutorialTriggerView CurrentTriggerView { get; private set; }

        /// <summary>
        /// True while a tutorial is running. RunTutorial and Tutorial1Step9EnableTutorial set it.
        /// SetCurrentTutorial clears it when no tutorial is left, and the closing steps of
        /// tutorials #1, #2 and #5 clear it directly.
        /// </summary>
        public bool IsEnabled { get; private set; }

        #endregion

        /// <summary>
        /// Only fills the action table; no tutorial runs until Init is called. Dictionary.Add
        /// throws ArgumentException on a repeated key, so every id string below must be unique. One
        /// handler may still back several ids.
        /// </summary>
        public TutorialDirector(StateManager stateManager)
        {
            _stateManager = stateManager;

            #region Actions dictionary

            #region Tutorial #0

            // Keys match the Action strings in the step data. The handler name carries the same
            // digits without separators, so 'tutorial_0_step_2_0' runs Tutorial0Step20 and
            // 'tutorial_0_step_11_10' runs Tutorial0Step1110.
            _actions.Add("tutorial_0_step_0", this.Tutorial0Step0);
            _actions.Add("tutorial_0_step_1", this.Tutorial0Step1);
            _actions.Add("tutorial_0_step_2_0", this.Tutorial0Step20);
            _actions.Add("tutorial_0_step_2_1", this.Tutorial0Step21);
            _actions.Add("tutorial_0_step_2_2", this.Tutorial0Step22);
            _actions.Add("tutorial_0_step_2_3", this.Tutorial0Step23);
            _actions.Add("tutorial_0_step_2_4", this.Tutorial0Step24);
            _actions.Add("tutorial_0_step_2_5", this.Tutorial0Step25);
            _actions.Add("tutorial_0_step_2_6", this.Tutorial0Step26);
            _actions.Add("tutorial_0_step_3_0", this.Tutorial0Step30);
            _actions.Add("tutorial_0_step_3_1", this.Tutorial0Step31);
            _actions.Add("tutorial_0_step_3_2", this.Tutorial0Step32);
            _actions.Add("tutorial_0_step_4_0", this.Tutorial0Step40);
            _actions.Add("tutorial_0_step_4_1", this.Tutorial0Step41);
            _actions.Add("tutorial_0_step_4_2", this.Tutorial0Step42);
            _actions.Add("tutorial_0_step_4_3", this.Tutorial0Step43);
            _actions.Add("tutorial_0_step_5_0", this.Tutorial0Step50);
            _actions.Add("tutorial_0_step_5_1", this.Tutorial0Step51);
            _actions.Add("tutorial_0_step_6_0", this.Tutorial0Step60);
            _actions.Add("tutorial_0_step_6_1", this.Tutorial0Step61);
            _actions.Add("tutorial_0_step_6_2", this.Tutorial0Step62);
            _actions.Add("tutorial_0_step_6_3", this.Tutorial0Step63);
            _actions.Add("tutorial_0_step_6_4", this.Tutorial0Step64);
            _actions.Add("tutorial_0_step_7", this.Tutorial0Step7);
            _actions.Add("tutorial_0_step_8", this.Tutorial0Step8);
            _actions.Add("tutorial_0_step_9_0", this.Tutorial0Step90);
            _actions.Add("tutorial_0_step_9_1", this.Tutorial0Step91);
            _actions.Add("tutorial_0_step_9_2", this.Tutorial0Step92);
            _actions.Add("tutorial_0_step_9_3", this.Tutorial0Step93);
            _actions.Add("tutorial_0_step_9_4", this.Tutorial0Step94);
            _actions.Add("tutorial_0_step_9_5", this.Tutorial0Step95);
            _actions.Add("tutorial_0_step_9_6", this.Tutorial0Step96);
            _actions.Add("tutorial_0_step_9_7", this.Tutorial0Step97);
            _actions.Add("tutorial_0_step_9_8", this.Tutorial0Step98);
            _actions.Add("tutorial_0_step_10_0", this.Tutorial0Step100);
            _actions.Add("tutorial_0_step_10_1", this.Tutorial0Step101);
            _actions.Add("tutorial_0_step_11_0", this.Tutorial0Step110);
            _actions.Add("tutorial_0_step_11_1", this.Tutorial0Step111);
            _actions.Add("tutorial_0_step_11_2", this.Tutorial0Step112);
            _actions.Add("tutorial_0_step_11_3", this.Tutorial0Step113);
            _actions.Add("tutorial_0_step_11_4", this.Tutorial0Step114);
            _actions.Add("tutorial_0_step_11_5", this.Tutorial0Step115);
            _actions.Add("tutorial_0_step_11_6", this.Tutorial0Step116);
            _actions.Add("tutorial_0_step_11_7", this.Tutorial0Step117);
            _actions.Add("tutorial_0_step_11_8", this.Tutorial0Step118);
            _actions.Add("tutorial_0_step_11_9", this.Tutorial0Step119);
            _actions.Add("tutorial_0_step_11_10", this.Tutorial0Step1110);
            _actions.Add("tutorial_0_step_11_11", this.Tutorial0Step1111);
            _actions.Add("tutorial_0_step_12_0", this.Tutorial0Step120);
            _actions.Add("tutorial_0_step_12_1", this.Tutorial0Step121);
            _actions.Add("tutorial_0_step_12_2", this.Tutorial0Step122);
            _actions.Add("tutorial_0_step_12_3", this.Tutorial0Step123);
            _actions.Add("tutorial_0_step_12_4", this.Tutorial0Step124);

            #endregion

            #region Tutorial #1

            // The tutorial #1 group also registers the tutorial_4 ids. Their handlers differ from
            // the tutorial_1 ones in the talk shown, in skipping a SkipCondition call, or in
            // merging two steps into one.
            _actions.Add("tutorial_1_step_0", this.Tutorial1Step0);
            _actions.Add("tutorial_1_step_1", this.Tutorial1Step1);
            _actions.Add("tutorial_1_step_2_0", this.Tutorial1Step20);
            _actions.Add("tutorial_1_step_2_1", this.Tutorial1Step21);
            _actions.Add("tutorial_1_step_2_2", this.Tutorial1Step22);
            _actions.Add("tutorial_1_step_2_3", this.Tutorial1Step23);
            _actions.Add("tutorial_1_step_2_4", this.Tutorial1Step24);
            _actions.Add("tutorial_1_step_2_5", this.Tutorial1Step25);
            _actions.Add("tutorial_1_step_2_6", this.Tutorial1Step26);
            _actions.Add("tutorial_1_step_2_7", this.Tutorial1Step27);
            _actions.Add("tutorial_1_step_3_0", this.Tutorial1Step30);
            _actions.Add("tutorial_1_step_3_1", this.Tutorial1Step31);
            _actions.Add("tutorial_1_step_4_0", this.Tutorial1Step40);
            _actions.Add("tutorial_1_step_4_1", this.Tutorial1Step41);
            _actions.Add("tutorial_1_step_4_2", this.Tutorial1Step42);
            _actions.Add("tutorial_1_step_4_3", this.Tutorial1Step43);
            _actions.Add("tutorial_1_step_4_4", this.Tutorial1Step44);
            _actions.Add("tutorial_1_step_5_0", this.Tutorial1Step50);
            _actions.Add("tutorial_1_step_6_0", this.Tutorial1Step60);
            _actions.Add("tutorial_1_step_6_1", this.Tutorial1Step61);
            _actions.Add("tutorial_1_step_6_2", this.Tutorial1Step62);
            _actions.Add("tutorial_1_step_6_3", this.Tutorial1Step63);
            _actions.Add("tutorial_1_step_7_0", this.Tutorial1Step70);
            _actions.Add("tutorial_1_step_7_1", this.Tutorial1Step71);
            _actions.Add("tutorial_1_step_8_0", this.Tutorial1Step80);
            _actions.Add("tutorial_1_step_8_1", this.Tutorial1Step81);
            _actions.Add("tutorial_1_step_8_2", this.Tutorial1Step82);
            _actions.Add("tutorial_1_step_8_3", this.Tutorial1Step83);
            _actions.Add("tutorial_1_step_8_4", this.Tutorial1Step84);
            _actions.Add("tutorial_1_step_8_5", this.Tutorial1Step85);
            _actions.Add("tutorial_4_step_8_4", this.Tutorial4Step84);
            _actions.Add("tutorial_4_step_8_5", this.Tutorial4Step85);
            // Bound to the same handler as the id above, so both steps show the map with the home
            // button disabled.
            _actions.Add("tutorial_4_step_8_6", this.Tutorial4Step85);
            // This handler turns IsEnabled back on after Tutorial1Step85 has turned it off, which
            // lets the remaining steps of the trigger continue.
            _actions.Add("tutorial_1_step_9_enable_tutorial", this.Tutorial1Step9EnableTutorial);
            _actions.Add("tutorial_1_step_9_0", this.Tutorial1Step90);
            _actions.Add("tutorial_1_step_9_1", this.Tutorial1Step91);
            _actions.Add("tutorial_4_step_9_1", this.Tutorial4Step91);
            _actions.Add("tutorial_1_step_9_2", this.Tutorial1Step92);
            _actions.Add("tutorial_1_step_9_3", this.Tutorial1Step93);
            _actions.Add("tutorial_4_step_9_3", this.Tutorial4Step93);
            _actions.Add("tutorial_1_step_9_4", this.Tutorial1Step94);
            _actions.Add("tutorial_1_step_9_5", this.Tutorial1Step95);
            _actions.Add("tutorial_1_step_9_6", this.Tutorial1Step96);
            _actions.Add("tutorial_1_step_9_7", this.Tutorial1Step97);
            _actions.Add("tutorial_1_step_9_8", this.Tutorial1Step98);
            _actions.Add("tutorial_1_step_9_9", this.Tutorial1Step99);
            _actions.Add("tutorial_1_step_9_10", this.Tutorial1Step910);
            _actions.Add("tutorial_1_step_9_11", this.Tutorial1Step911);
            _actions.Add("tutorial_1_step_9_12", this.Tutorial1Step912);
            _actions.Add("tutorial_1_step_10_0", this.Tutorial1Step100);
            _actions.Add("tutorial_1_step_10_1", this.Tutorial1Step101);
            _actions.Add("tutorial_1_step_10_2", this.Tutorial1Step102);
            _actions.Add("tutorial_1_step_10_3", this.Tutorial1Step103);
            _actions.Add("tutorial_1_step_10_4", this.Tutorial1Step104);

            #endregion


            #region Tutorial #2
            // Tutorial #2 has three steps: two comics and the hand-off to the map that ends the
            // tutorial.
            _actions.Add("tutorial_2_step_0", this.Tutorial2Step0);
            _actions.Add("tutorial_2_step_1", this.Tutorial2Step1);
            _actions.Add("tutorial_2_step_2", this.Tutorial2Step2);
            #endregion

            #region Tutorial #3
            _actions.Add("tutorial_3_step_0", this.Tutorial3Step0);
            _actions.Add("tutorial_3_step_1_0", this.Tutorial3Step10);
            _actions.Add("tutorial_3_step_1_1", this.Tutorial3Step11);
            _actions.Add("tutorial_3_step_1_2", this.Tutorial3Step12);
            _actions.Add("tutorial_3_step_1_3", this.Tutorial3Step13);
            _actions.Add("tutorial_3_step_1_4", this.Tutorial3Step14);
            _actions.Add("tutorial_3_step_1_5", this.Tutorial3Step15);
            _actions.Add("tutorial_3_step_1_6", this.Tutorial3Step16);
            _actions.Add("tutorial_3_step_2_0", this.Tutorial3Step20);
            _actions.Add("tutorial_3_step_3_0", this.Tutorial3Step30);
            _actions.Add("tutorial_3_step_3_1", this.Tutorial3Step31);
            _actions.Add("tutorial_3_step_3_2", this.Tutorial3Step32);
            _actions.Add("tutorial_3_step_3_3", this.Tutorial3Step33);
            _actions.Add("tutorial_3_step_4_0", this.Tutorial3Step40);
            _actions.Add("tutorial_3_step_4_1", this.Tutorial3Step41);
            _actions.Add("tutorial_3_step_5_0", this.Tutorial3Step50);
            _actions.Add("tutorial_3_step_5_1", this.Tutorial3Step51);
            _actions.Add("tutorial_3_step_5_2", this.Tutorial3Step52);
            _actions.Add("tutorial_3_step_5_3", this.Tutorial3Step53);
            _actions.Add("tutorial_3_step_5_4", this.Tutorial3Step54);
            _actions.Add("tutorial_3_step_5_5", this.Tutorial3Step55);
            _actions.Add("tutorial_3_step_5_6", this.Tutorial3Step56);
            _actions.Add("tutorial_3_step_5_7", this.Tutorial3Step57);
            _actions.Add("tutorial_3_step_6_0", this.Tutorial3Step60);
            _actions.Add("tutorial_3_step_6_1", this.Tutorial3Step61);
            _actions.Add("tutorial_3_step_7_0", this.Tutorial3Step70);
            _actions.Add("tutorial_3_step_7_1", this.Tutorial3Step71);
            _actions.Add("tutorial_3_step_7_2", this.Tutorial3Step72);
            _actions.Add("tutorial_3_step_7_3", this.Tutorial3Step73);
            _actions.Add("tutorial_3_step_7_4", this.Tutorial3Step74);
            _actions.Add("tutorial_3_step_7_5", this.Tutorial3Step75);
            _actions.Add("tutorial_3_step_7_6", this.Tutorial3Step76);
            _actions.Add("tutorial_3_step_7_7", this.Tutorial3Step77);
            _actions.Add("tutorial_3_step_7_8", this.Tutorial3Step78);
            _actions.Add("tutorial_3_step_7_9", this.Tutorial3Step79);
            _actions.Add("tutorial_3_step_7_10", this.Tutorial3Step710);
            _actions.Add("tutorial_3_step_7_11", this.Tutorial3Step711);
            _actions.Add("tutorial_3_step_8_0", this.Tutorial3Step80);
            _actions.Add("tutorial_3_step_9_0", this.Tutorial3Step90);
            _actions.Add("tutorial_3_step_9_1", this.Tutorial3Step91);
            _actions.Add("tutorial_3_step_9_2", this.Tutorial3Step92);
            _actions.Add("tutorial_3_step_9_3", this.Tutorial3Step93);
            _actions.Add("tutorial_3_step_9_4", this.Tutorial3Step94);
            #endregion

            // Tutorial #5 ids bind to methods whose names keep an underscore between step and
            // sub-step, so 'tutorial_5_step_1_2' runs Tutorial5Step1_2.
            _actions.Add("tutorial_5_step_0_0", Tutorial5Step0_0);
            _actions.Add("tutorial_5_step_0_1", Tutorial5Step0_1);
            _actions.Add("tutorial_5_step_1_0", Tutorial5Step1_0);
            _actions.Add("tutorial_5_step_1_1", Tutorial5Step1_1);
            _actions.Add("tutorial_5_step_1_2", Tutorial5Step1_2);
            _actions.Add("tutorial_5_step_2_0", Tutorial5Step2_0);
            _actions.Add("tutorial_5_step_2_1", Tutorial5Step2_1);
            _actions.Add("tutorial_5_step_2_2", Tutorial5Step2_2);
            _actions.Add("tutorial_5_step_2_3", Tutorial5Step2_3);

            #endregion
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Must be called once after construction. It picks the current tutorial and starts it,
        /// then subscribes to quest completion on the player's tutorials so that each finished
        /// tutorial leads to picking the next one.
        /// </summary>
        public void Init()
        {
            // Citizens start free. The first handler that plays a scripted scene sets this flag to
            // false.
            CitizensFree = true;
            SetCurrentTutorial();

            // OnTutorialComplete handles the complete event; it picks the next tutorial, or turns
            // IsEnabled off when none is left.
            _stateManager.Player.Tutorials.Event.Attach(_stateManager.Player.Tutorials.QuestEvent.complete, OnTutorialComplete, "*TutorialDirector -> TutorialDirector");
        }

        /// <summary>
        /// Scans all of the player's tutorials and keeps the last one, in enumeration order, that
        /// is available and not completed. The loop does not stop at the first match. Example: A
        /// completed, B available, C available gives C; A completed, B available, C not available
        /// gives B. With a match it starts RunTutorial; with none it turns IsEnabled off.
        /// </summary>
        private void SetCurrentTutorial()
        {
            // Cleared first so that a scan finding nothing leaves null, which SkipCondition and
            // SkipAndPassCondition treat as a reason to choose again.
            _currentTutorial = null;
            var tutorials = _stateManager.Player.Tutorials;
            foreach (var queue in tutorials)
            {
                var tutorial = queue.Value;
                if (!tutorial.IsAvailable() || tutorial.IsCompleted())
                    continue;
                _currentTutorial = tutorial;
            }

            if (_currentTutorial != null)
            {
                RunTutorial();
            }
            else
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// Expects the quest trigger to be a StartRequirementTrigger that wraps a ChainTrigger; the
        /// direct casts throw InvalidCastException for any other shape. Every chain trigger that is
        /// not completed is either run now, if it is available, or subscribed to so it runs when it
        /// becomes available.
        /// </summary>
        private void RunTutorial()
        {
            IsEnabled = true;
            var startTrigger = (StartRequirementTrigger)_currentTutorial.Trigger;
            var chainTrigger = (ChainTrigger)startTrigger.Trigger;
            foreach (var queue in chainTrigger.Triggers)
            {
                var trigger = queue.Value;
                // Completed triggers are passed over, so progress already stored in the model is
                // not played again.
                if (trigger.IsCompleted())
                    continue;
                if (trigger.IsAvailable())
                {
                    // firstRun set to true lets the head step start even when it has a condition,
                    // except when an earlier skipped step gives it a ConditionOnSkip. Each call
                    // replaces CurrentTriggerView and the pending list, so with several available
                    // triggers the one handled last owns them.
                    RunTutorialStep(trigger, true);
                }
                else
                {
                    // Not yet available: OnTriggerAvailable runs this trigger once its available
                    // event fires.
                    trigger.Event.Attach(trigger.TriggerEvent.available, OnTriggerAvailable, "*TutorialDirector -> RunTutorial");
                }
            }
        }

        /// <summary>
        /// Reads the trigger that raised the event from the event's call stack. It unsubscribes so
        /// the handler fires once per trigger, then builds that trigger's steps with firstRun
        /// false. With firstRun false, a head step that has a condition waits for a matching
        /// SkipCondition call.
        /// </summary>
        private void OnTriggerAvailable(CoreParams cp, IModelParams param)
        {
            var trigger = cp.stack.GetSelf<Trigger>();

            trigger.Event.Detach(trigger.TriggerEvent.available, OnTriggerAvailable);

            RunTutorialStep(trigger);
        }

        /// <summary>
        /// Builds the pending step list for the trigger and may schedule its first step. Later
        /// steps are started through SkipCondition, when the game reports a matching condition,
        /// or, with no condition, once the step before them has run.
        /// </summary>
        private void RunTutorialStep(Trigger trigger, bool firstRun = false)
        {
            // Both lookups index by id: the quest id selects the tutorial view and the trigger id
            // selects the trigger view. A view must exist for each. The trigger view becomes
            // CurrentTriggerView.
            var tutorialView = _stateManager.Views.TutorialsView[_currentTutorial.Id];
            CurrentTriggerView = tutorialView.TutorialTriggersView[trigger.Id];

            var hasEarlierSkippedSteps = false;
            // The pending list is replaced, not merged, so any steps still queued for an earlier
            // trigger are dropped from it.
            _currentTriggerStepsView = new List<TutorialStepView>();
            var localSkipTriggerSteps = new List<TutorialStepView>();

            #region Sort Steps

            // Steps are split by their Skipped flag. Unskipped steps become pending. Skipped steps
            // are kept only to decide whether a step before the head was skipped.
            foreach (var oStep in CurrentTriggerView.TutorialStepsView)
            {
                if (oStep.Value.Skipped == false)
                {
                    _currentTriggerStepsView.Add(oStep.Value);
                }
                else
                {
                    localSkipTriggerSteps.Add(oStep.Value);
                    hasEarlierSkippedSteps = true;
                }
            }

            // Ids are parsed as integers so the order is numeric. Ids '10', '2', '1' sort as 1, 2,
            // 10, where string order would give 1, 10, 2. A non-numeric id makes int.Parse throw
            // FormatException.
            _currentTriggerStepsView = _currentTriggerStepsView.OrderBy(o => int.Parse(o.Id)).ToList();
            #endregion

            #region Run steps
            if (_currentTriggerStepsView.Count > 0)
            {
                // Only the lowest-id pending step is looked at here; the rest are reached later
                // through SkipCondition.
                var tutorialStep = _currentTriggerStepsView[0];

                // Up to here the flag means "some step was skipped". This block narrows it to "a
                // skipped step has a lower id than the head". Example: skipped ids 0 and 1 with
                // head 2 keep it true; skipped id 5 with head 2 makes it false.
                if (hasEarlierSkippedSteps)
                {
                    hasEarlierSkippedSteps = false;
                    var stepId = System.Convert.ToInt32(tutorialStep.Id);
                    foreach (var skipStep in localSkipTriggerSteps)
                    {
                        if (System.Convert.ToInt32(skipStep.Id) < stepId)
                        {
                            hasEarlierSkippedSteps = true;
                        }
                    }
                }

                // The head is scheduled now when it has no condition, when this is the first run
                // from RunTutorial, or when a step before it was skipped. A null Condition does
                // not equal string.Empty, so such a step only starts through the cases after the
                // first.
                if (tutorialStep.Condition == string.Empty || firstRun || hasEarlierSkippedSteps)
                {
                    // After an earlier skip, a step that has ConditionOnSkip takes it as its
                    // condition, and the view object itself is changed. On a first run the method
                    // then returns without scheduling; the step stays at the head until
                    // SkipCondition is called with that value. On other runs scheduling goes on as
                    // usual.
                    if (hasEarlierSkippedSteps && !string.IsNullOrEmpty(tutorialStep.ConditionOnSkip))
                    {
                        tutorialStep.Condition = tutorialStep.ConditionOnSkip;
                        if (firstRun) return;
                    }
                    // The 0.1 s delay gives the current screen a moment to settle. The timer polls
                    // until no other step is active, then runs the action once.
                    _timers[tutorialStep.Action] = Timer.Create(0.1f, () =>
                    {
                        if (!this.ActiveStep)
                        {
                            // Set before the visual action and the handler run, so the other
                            // waiting timers see the gate closed from this point on.
                            this.ActiveStep = true;
                            var actionId = tutorialStep.Action;
                            // The step's visual action is made on the player model only if the
                            // player has it and both its requirement and its price checks pass. If
                            // not, the handler below still runs.
                            if (_stateManager.Player.Actions.Exist(tutorialStep.TutorialVisualActionId))
                            {
                                var action = _stateManager.Player.Actions[tutorialStep.TutorialVisualActionId];
                                if (action.Requirement.Check() && action.Price.Check())
                                {
                                    Debug.Log("Tutorial Step: " + tutorialStep.Action);
                                    action.Make();
                                }
                            }

                            // Indexing _actions throws KeyNotFoundException when the Action has no
                            // registered handler, and the timer cleanup after it is then skipped.
                            _actions[actionId].Invoke();
                            // Disposes the timer and removes its entry once the handler has been
                            // invoked, from inside the timer's own callback.
                            if (_timers[actionId] != null)
                            {
                                _timers[actionId].Dispose();
                                _timers.Remove(actionId);
                            }
                            // A next step with no condition is handed on here.
                            SkipCondition(string.Empty);
                        }
                    }, false);
                    // Removed as soon as the timer exists, before the handler runs, so the next
                    // SkipCondition compares against the following step.
                    _currentTriggerStepsView.Remove(tutorialStep);
                }
            }

            #endregion
        }

        /// <summary>
        /// Starts the head pending step when its Condition equals the given string. No other
        /// pending step is checked, so a condition for a later step is ignored until that step
        /// reaches the head. The step is queued with the same gated body as in RunTutorialStep and
        /// removed at once. Passing string.Empty starts a head step whose condition is empty.
        /// </summary>
        public void SkipCondition(string condition)
        {
            // When no tutorial is chosen, or the last one has finished, the tutorial is picked
            // again. That can rebuild the pending list through RunTutorial before the comparison
            // below.
            if (_currentTutorial == null)
            {
                SetCurrentTutorial();
            }

            if (_currentTriggerStepsView != null && _currentTriggerStepsView.Count > 0)
            {
                // Example: pending [A with 'house_placed', B with ''].
                // SkipCondition('house_placed') queues A and removes it. When A's timer passes the
                // gate, it runs A and calls SkipCondition(''), which queues B; B then waits until
                // A's handler clears ActiveStep.
                var tutorialStep = _currentTriggerStepsView[0];
                if (tutorialStep.Condition == condition)
                {
                    // Same gated body as in RunTutorialStep: wait while ActiveStep is set, make
                    // the visual action if allowed, run the handler, drop the timer, then hand on
                    // to a next step that has no condition.
                    _timers[tutorialStep.Action] = Timer.Create(0.1f, () =>
                    {
                        if (!this.ActiveStep)
                        {
                            this.ActiveStep = true;
                            var actionId = tutorialStep.Action;
                            if (_stateManager.Player.Actions.Exist(tutorialStep.TutorialVisualActionId))
                            {
                                var action = _stateManager.Player.Actions[tutorialStep.TutorialVisualActionId];
                                if (action.Requirement.Check() && action.Price.Check())
                                {
                                    Debug.Log("Tutorial Step: " + tutorialStep.Action);
                                    action.Make();
                                }
                            }

                            _actions[actionId].Invoke();
                            if (_timers[actionId] != null)
                            {
                                _timers[actionId].Dispose();
                                _timers.Remove(actionId);
                            }
                            // A next step with no condition is handed on here.
                            SkipCondition(string.Empty);
                        }
                    }, false);
                    // Removes by position, because the head is the step that was just queued.
                    _currentTriggerStepsView.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Drops the head pending step when its Condition matches, without running its visual
        /// action or its handler. Several calls in a row pass over steps in order, since each call
        /// sees the new head. Example: heads 'a' then 'b' — calling with 'a' then 'b' removes both,
        /// but calling with 'b' first removes nothing.
        /// </summary>
        public void SkipAndPassCondition(string condition)
        {
            if (_currentTutorial == null)
            {
                SetCurrentTutorial();
            }

            if (_currentTriggerStepsView != null && _currentTriggerStepsView.Count > 0)
            {
                var tutorialStep = _currentTriggerStepsView[0];
                if (tutorialStep.Condition == condition)
                {
                    // Nothing is queued and SkipCondition(string.Empty) is not called, so a
                    // following step with no condition waits until a later SkipCondition call
                    // reaches it.
                    _currentTriggerStepsView.RemoveAt(0);
                }
            }
        }

        #endregion

        #region Events callbacks

        /// <summary>
        /// Runs when a tutorial quest completes. It takes the quest from the event stack,
        /// unsubscribes from that quest's complete event and picks the next tutorial. If none is
        /// left, IsEnabled becomes false.
        /// </summary>
        private void OnTutorialComplete(CoreParams cp, IModelParams param)
        {
            var quest = cp.stack.GetSelf<Quest>();

            quest.Event.Detach(quest.QuestEvent.complete, OnTutorialComplete);

            SetCurrentTutorial();
        }

        #endregion

        #region Tutorial actions

        #region Tutorial #0

        /// <summary>
        /// Opens tutorial #0. It shows the tutorial screen with the first comic's resources and the
        /// background off. Once that screen is up it plays comic UIComix_1, passing PvE map '0',
        /// zone '0', battle 'tut_0' and its view, the looping waves sound and the vignette.
        /// ActiveStep is cleared right away, not in the screen callback.
        /// </summary>
        private void Tutorial0Step0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_0");
            this.CitizensFree = false;
            // The model and view objects are looked up before the screen opens, and the callback
            // below uses those captured references.
            Zone zone = _stateManager.Player.PveMaps["0"].Zones["0"];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones["0"];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_1"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;
            pveScreenParams["turnOffBackground"] = true;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                {
                    _stateManager.Display.ShowComix("UIComix_1", new Dictionary<string, object>
                                                                     {
                                                                         { "pveMap", map },
                                                                         { "zone", zone },
                                                                         { "battle", zone.Battles["tut_0"] },
                                                                         { "battleView", zoneView.BattlesView["tut_0"] },
                                                                         {"play_fx_sound_looped", "tutorial_waves"},
                                                                         { "isVignette", true }
                                                                     }, null);
                });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same pattern as Tutorial0Step0, with comic UIComix_2 and battle 'tut_1'. The background
        /// is not turned off this time.
        /// </summary>
        private void Tutorial0Step1()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_1");
            this.CitizensFree = false;
            Zone zone = _stateManager.Player.PveMaps["0"].Zones["0"];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones["0"];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_2"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                {
                    _stateManager.Display.ShowComix("UIComix_2", new Dictionary<string, object>
                                                                     {
                                                                         { "pveMap", map },
                                                                         { "zone", zone },
                                                                         { "battle", zone.Battles["tut_1"] },
                                                                         { "battleView", zoneView.BattlesView["tut_1"] },
                                                                         {"play_fx_sound_looped", "tutorial_waves"},
                                                                         { "isVignette", true }
                                                                     }, null);
                });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Moves from the comics to the island. From the PvE screen it records _fromPve and fades
        /// the vignette out over 1 second, running Step2Main when the fade ends. From any other
        /// screen it calls Step2Main directly. Step2Main clears ActiveStep, so on the PvE path the
        /// gate stays closed during the fade.
        /// </summary>
        private void Tutorial0Step20()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_0");
            this.CitizensFree = false;
            if (_stateManager.Display.CurrentScreen is UiPvEScreenView)
            {
                _fromPve = true;
                _stateManager.Display.Vignette.HideWithFadeVignette(Step2Main, 1f);
            }
            else
            {
                Step2Main();
            }
        }

        /// <summary>
        /// Opens the main screen with the FirstLoad mark, the map button disabled and the UIComix_2
        /// resources. After the screen is shown it plays comic UIComix_3, whose parameters stop the
        /// looping waves on close and fade out the battle sound. The first-building scenario is set
        /// up later, when the screen's objects are ready.
        /// </summary>
        private void Step2Main()
        {
            var screenParams = new Dictionary<string, object> {{"tutorialMark", "FirstLoad"}, {"disableMapButton", true}} ;

            // Fade-in and vignette are requested only when an earlier step started on the PvE
            // screen.
            if (_fromPve)
            {
                screenParams.Add("showWithFadeIn", true);
                screenParams.Add("isVignette", true);
            }

            var iContent = _stateManager.Views.ContentsView["UIComix_2"];
            var resources = iContent.Resources;
            screenParams["resources"] = resources;

            _stateManager.Display.ShowScreen("UIMainScreenView", screenParams, () =>
                {
                    var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                    if (mainScreen != null)
                    {
                        // Scenario work is deferred to OnObjectsInitialized instead of running in
                        // the show callback. At that point it starts
                        // 'tutorial_scenario_first_building', plays scenario step '0' and calls
                        // SetGarbage on the screen.
                        mainScreen.OnObjectsInitialized += () =>
                                                               {
                                                                   mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                   mainScreen.ScenarioPlayer.PlayStep("0");
                                                                   mainScreen.SetGarbage();
                                                               };
                    }

                    _stateManager.Display.ShowComix("UIComix_3", 
                        new Dictionary<string, object>
                            {
                                { "fadeOutHide", true }, 
                                {"stop_fx_sound_on_close", "tutorial_waves"},
                                {"fade_out_sound", "battle"},
                                {"play_fx_sound_looped", "tutorial_waves"}
                            }, null);
                });
            // Cleared as soon as the screen is requested, so the next queued step can start before
            // the comic closes.
            this.ActiveStep = false;
        }

        /// <summary>
        /// Cross-fades the music to the builder track over 1 second, starts the looping island
        /// atmosphere effect and shows the 'tutorial_intro' conversation. ActiveStep is cleared
        /// only in the callback passed as the last argument of ShowConversation, so later steps
        /// wait for it.
        /// </summary>
        private void Tutorial0Step21()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_1");
            this.CitizensFree = false;
            _stateManager.SoundManager.CrossFadePlaySound("builder", LoopType.CrossFade, 1f);
            _stateManager.SoundManager.PlayFxSound("builder_island_atmosphere", ChannelType.Center, LoopType.CrossFade, -1, 1f);

            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                                  {
                                                                                                      {
                                                                                                          "conversationId",
                                                                                                          "tutorial_intro"
                                                                                                      }
                                                                                                  },
                                                 null,
                                                 () =>
                                                 {
                                                     this.ActiveStep = false;
                                                 });
        }

        /// <summary>
        /// Activates the garbage on the builder view when the main screen is current. With any
        /// other screen it only sends the analytics event. The gate is cleared either way.
        /// </summary>
        private void Tutorial0Step22()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.UiBuilderView.ActivateGarbage();
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Frees the citizens and plays scenario steps '3' and then '8' on the main screen. With
        /// another screen current it only clears the gate.
        /// </summary>
        private void Tutorial0Step23()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_3");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("8");
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Follows the build button. It passes the open conversation's 'build_button_clicked'
        /// condition, plays scenario steps '7', '12' and '13', and opens the shop with the house
        /// marked in the economics category and other items locked. It acts only on the main
        /// screen, where CurrentConversationController is then used without a null check.
        /// </summary>
        private void Tutorial0Step24()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_4");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                mainScreen.ScenarioPlayer.PlayStep("7");
                mainScreen.ScenarioPlayer.PlayStep("12");
                mainScreen.ScenarioPlayer.PlayStep("13");
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem",
                                                "house"
                                                },
                                            {
                                                "MarkCategory",
                                                "economics"
                                                },
                                            {
                                                "LockUnmarked",
                                                true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the 'tutorial_build_house' conversation with no callbacks, so ActiveStep is
        /// cleared at once instead of when the talk ends.
        /// </summary>
        private void Tutorial0Step25()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_5");
            this.CitizensFree = true;
            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                                  {
                                                                                                      {
                                                                                                          "conversationId",
                                                                                                          "tutorial_build_house"
                                                                                                      }
                                                                                                  },
                                                 null,
                                                 null);
            this.ActiveStep = false;
        }

        /// <summary>
        /// On the main screen it passes 'house_placed' on the current conversation, which must
        /// exist, and plays scenario step '2'.
        /// </summary>
        private void Tutorial0Step26()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_2_6");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("house_placed");
                mainScreen.ScenarioPlayer.PlayStep("2");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Rebuilds the house-building state when the main screen is not current. It opens the main
        /// screen in StartGame mode with the map button disabled. After objects initialize it
        /// restarts the first-building scenario at step '2' and resumes 'tutorial_build_house' from
        /// startId 1; that talk's callback clears the gate. If the main screen is already current,
        /// the gate clears at once.
        /// </summary>
        private void Tutorial0Step30()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_3_0");
            this.CitizensFree = true;
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"},
                                                                             {"disableMapButton", true}
                                                                         }, () =>
                                                                                {
                                                                                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                    // If the shown screen is not a main screen, nothing
                                                                                    // is subscribed and ActiveStep stays set.
                                                                                    if (mainScreen != null)
                                                                                    {
                                                                                        mainScreen.OnObjectsInitialized += () =>
                                                                                                                               {
                                                                                                                                   mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                                                                                   mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                                                   _stateManager.Display.ShowConversation("UIConversations",
                                                                                                                                                                        new Dictionary
                                                                                                                                                                            <string, object> {
                                                                                                                                                                                {
                                                                                                                                                                                    "conversationId", "tutorial_build_house"
                                                                                                                                                                                    },
                                                                                                                                                                                {
                                                                                                                                                                                    "startId", 1
                                                                                                                                                                                    }
                                                                                                                                                                            },
                                                                                                                                                                        null,
                                                                                                                                                                        () =>
                                                                                                                                                                            {
                                                                                                                                                                                ActiveStep = false;
                                                                                                                                                                            }); // END Conversation
                                                                                                };
                                                                                    }
                                                                                });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Same rebuild as Tutorial0Step30, but 'tutorial_build_house' starts from its beginning
        /// because no startId is passed.
        /// </summary>
        private void Tutorial0Step31()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_3_1");
            this.CitizensFree = true;

            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"},
                                                                             {"disableMapButton", true}
                                                                         }, () =>
                                                                                {
                                                                                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                    if (mainScreen != null)
                                                                                    {
                                                                                        mainScreen.OnObjectsInitialized += () =>
                                                                                        {
                                                                                            mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                                            mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                            _stateManager.Display.ShowConversation("UIConversations",
                                                                                                                         new Dictionary
                                                                                                                            <string, object> {
                                                                                                                                {
                                                                                                                                    "conversationId", "tutorial_build_house"
                                                                                                                                }
                                                                                                                            },
                                                                                                                         null,
                                                                                                                         () =>
                                                                                                                            {
                                                                                                                                ActiveStep = false;
                                                                                                                            }); // END Conversation
                                                                                                                                    };
                                                                                    }
                                                                                });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Coroutine: waits 0.5 s, then marks the building under construction on the main screen if
        /// one exists. It is started on the main screen, so it stops if that screen object is
        /// destroyed or its GameObject deactivated before the wait ends.
        /// </summary>
        private IEnumerator ShowUpgrAccelHint()
        {
            yield return new WaitForSeconds(0.5f);
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;

            if (mainScreen != null)
            {
                var buildingView = mainScreen.UiBuilderView.GetUnderConstructionBuildingView();
                // Uses Unity's bool conversion on the view, which is false for null or a destroyed
                // object, so a missing building is skipped.
                if (buildingView)
                {
                    mainScreen.UiBuilderView.GetUnderConstructionBuildingView().MarkBuilding();
                }
            }
        }

        /// <summary>
        /// Only frees the citizens and clears the gate. It gives the sequence a step that
        /// SkipCondition or SkipAndPassCondition can reach.
        /// </summary>
        private void Tutorial0Step32()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_3_2");
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// When the main screen is missing it opens it in StartGame mode with the build-house talk
        /// at step 2, then replays scenario steps '2', '3' and '8' after initialization. When the
        /// main screen is current it passes 'construction_speed_up' and plays steps '3' and '4'.
        /// The gate clears at once on both paths, even before a rebuilt screen is ready.
        /// </summary>
        private void Tutorial0Step40()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_4_0");
            this.CitizensFree = true;

            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"},
                                                                             {"showTalkDialog", "tutorial_build_house"},
                                                                             {"talkDialogStep", 2},
                                                                         }, () =>
                                                                         {
                                                                             mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                             if (mainScreen != null)
                                                                             {
                                                                                 mainScreen.OnObjectsInitialized += () =>
                                                                                                                        {
                                                                                                                            mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                                                                            mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                                            mainScreen.ScenarioPlayer.PlayStep("3");
                                                                                                                            mainScreen.ScenarioPlayer.PlayStep("8");
                                                                                                                        };
                                                                             }
                                                                         });
            }
            else
            {
                // On this path the conversation controller is used without a null check.
                _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                // ScenarioPlayer is tested as a bool, so a missing or destroyed player skips the
                // two steps.
                if (mainScreen.ScenarioPlayer)
                {
                    mainScreen.ScenarioPlayer.PlayStep("3");
                    mainScreen.ScenarioPlayer.PlayStep("4");
                }
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// On the main screen it passes 'build_button_clicked' if a conversation is open, plays
        /// scenario step '7' and opens the shop with the gold storage marked in economics and other
        /// items locked. On any other screen it only opens the main screen in StartGame mode; the
        /// map button stays enabled there.
        /// </summary>
        private void Tutorial0Step41()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_4_1");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                }
                mainScreen.ScenarioPlayer.PlayStep("7");
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem", "storage_gold"
                                                },
                                            {
                                                "MarkCategory", "economics"
                                                },
                                            {
                                                "LockUnmarked", true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"}
                                                                         }, null);
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial0Step42()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_4_2");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// Plays scenario step '2' when the main screen is current. Otherwise it opens the main
        /// screen and rebuilds the first-building scenario at step '2'. In that case the gate
        /// clears only after the screen's objects initialize, so the next step waits for the
        /// rebuilt screen.
        /// </summary>
        private void Tutorial0Step43()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_4_3");
            this.CitizensFree = true;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("2");
                this.ActiveStep = false;
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                {
                    { "tutorialMark", "StartGame" },
                    { "disableMapButton", true }
                }, () =>
                {
                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                    if (mainScreen != null)
                    {
                        mainScreen.OnObjectsInitialized += () =>
                                                           {
                                                               mainScreen.InitScenario("tutorial_scenario_first_building");
                                                               mainScreen.ScenarioPlayer.PlayStep("2");
                                                               this.ActiveStep = false;
                                                           };
                    }
                });
            }
        }

        /// <summary>
        /// Makes sure the main screen is up with the first-building scenario at step '2'. When the
        /// screen has to be opened, the gate stays closed until its objects initialize; when it is
        /// already current, the gate clears at once.
        /// </summary>
        private void Tutorial0Step50()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_5_0");
            this.CitizensFree = true;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"},
                                                                             {"disableMapButton", true}
                                                                         }, () =>
                                                                                {
                                                                                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                    if (mainScreen != null)
                                                                                    {
                                                                                        mainScreen.OnObjectsInitialized += () =>
                                                                                                                           {
                                                                                                                               mainScreen.InitScenario(
                                                                                                                                                       "tutorial_scenario_first_building");
                                                                                                                               mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                                               this.ActiveStep = false;
                                                                                                                           };
                                                                                    }
                                                                                });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial0Step51()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_5_1");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// Leads toward the map and holds the citizens. Off the main screen it opens the map with
        /// the home button disabled and the first map talk, unless the map is already current. On
        /// the main screen it passes 'construction_speed_up' if a conversation is open and loads
        /// the resources helper prefab. When that helper closes, Tutorial0Step60ShowTalk shows the
        /// go-to-map talk.
        /// </summary>
        private void Tutorial0Step60()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_6_0");
            this.CitizensFree = false;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                if (!(_stateManager.Display.CurrentScreen is UiMapScreenView))
                {
                    _stateManager.Display.ShowScreen("UIMapScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "disableHomeButton", true }, 
                                                         { "showTalkDialog", "tutorial_global_map_talk_1" }
                                                     }, null);
                }
            }
            else
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }

                // The prefab arrives through a callback. The instance is parented to the first
                // UIRoot rather than to the current screen, and its close action is set right
                // after it is created.
                _stateManager.Display.LoadPrefab("tutorial_fullscreen_helper_resources", false, (obj)=>
                                                                                                    {
                                                                                                        GameObject go = NGUITools.AddChild(UIRoot.list[0].gameObject, obj as GameObject);
                                                                                                        go.GetComponent<UiTutorialFullscreenHelper>().OnCloseAction = Tutorial0Step60ShowTalk;
                                                                                                    });
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Close action of the resources helper. It shows the 'tutorial_go_to_map' conversation
        /// with no callbacks and does not touch ActiveStep, which Tutorial0Step60 has already
        /// cleared.
        /// </summary>
        private void Tutorial0Step60ShowTalk()
        {
            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                          {
                                                                              {
                                                                                  "conversationId", "tutorial_go_to_map"
                                                                              }
                                                                          },
                                                   null,
                                                   null);
        }

        /// <summary>
        /// Finds the main-screen building whose template id matches, then turns its resource
        /// tooltip on or off and plays the named clip on it. The scan does not stop at a match, so
        /// with several buildings of that template the last one enumerated is used. With no main
        /// screen or no match it does nothing.
        /// </summary>
        private void AnimateResTooltip(string buildingId, string animationId, bool tooltipActive = true)
        {
            var mainScreen = (_stateManager.Display.CurrentScreen as UiMainScreenView);
            UiBuildingView buildingView = null;
            if (mainScreen != null)
            {
                foreach (var building in mainScreen.UiBuilderView.Buildings.Values)
                {
                    if (building.BuildingTemplate.Id == buildingId)
                    {
                        buildingView = building;
                    }
                }

                if (buildingView != null)
                {
                    UiBuildingResourceTooltipView resourceTooltip = buildingView.GetResourceTooltip();
                    // tooltipActive defaults to true. The callers that play the Default clip pass
                    // false, so the tooltip is turned off in the same call.
                    resourceTooltip.EnableTooltip(tooltipActive);
                    // The tooltip's GameObject must carry an Animation component that has a clip
                    // with this name.
                    resourceTooltip.gameObject.GetComponent<Animation>().Play(animationId);
                }
            }
        }

        /// <summary>
        /// Frees the citizens and plays the attention clip on the chicken coop's resource tooltip,
        /// ahead of the step that waits for 'resource_collected'.
        /// </summary>
        private void Tutorial0Step61()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_6_1");
            this.CitizensFree = true;

            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Attention");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Plays the default clip on the coop tooltip and turns the tooltip off, then passes
        /// 'resource_collected' if a conversation is open.
        /// </summary>
        private void Tutorial0Step62()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_6_2");
            this.CitizensFree = true;

            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Default", false);
            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("resource_collected");
            }
            this.ActiveStep = false;
        }


        /// <summary>
        /// Frees the citizens and plays scenario steps '2', '9' and '10' on the main screen, in
        /// that order.
        /// </summary>
        private void Tutorial0Step63()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_6_3");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("2");
                mainScreen.ScenarioPlayer.PlayStep("9");
                mainScreen.ScenarioPlayer.PlayStep("10");
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the map with the home button disabled and the first map talk, unless the map is
        /// already current; when the player is on the map already, neither the screen nor the talk
        /// is reopened.
        /// </summary>
        private void Tutorial0Step64()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_6_4");
            this.CitizensFree = true;
            if (!(_stateManager.Display.CurrentScreen is UiMapScreenView))
            {
                _stateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>
                                                                         {
                                                                             { "disableHomeButton", true }, 
                                                                             { "showTalkDialog", "tutorial_global_map_talk_1" }
                                                                         }, null);
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the map with the home button disabled and no talk, even when the map is already
        /// current, and holds the citizens.
        /// </summary>
        private void Tutorial0Step7()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_7");
            this.CitizensFree = false;

            _stateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>
                                                                    {
                                                                        { "disableHomeButton", true }
                                                                    }, null);

            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the map with the second map talk. Unlike Tutorial0Step64 it does not check whether
        /// the map is already current.
        /// </summary>
        private void Tutorial0Step8()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_8");
            this.CitizensFree = false;
            _stateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>
                                                                    {
                                                                        { "disableHomeButton", true }, 
                                                                        { "showTalkDialog", "tutorial_global_map_talk_2" }
                                                                    }, null);

            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the map with markers locked and the third map talk. The step ends once the map
        /// is up, so that the next step finds it.
        /// </summary>
        private void Tutorial0Step90()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_0");
            this.CitizensFree = true;

            _stateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>
                                                                    {
                                                                        { "lockMapMarkers", true },
                                                                        { "showTalkDialog", "tutorial_global_map_talk_3" }
                                                                    }, () => this.ActiveStep = false);
        }

        /// <summary>
        /// Starts the map screen scenario and plays its step '2' when the map is current. With
        /// another screen it only clears the gate.
        /// </summary>
        private void Tutorial0Step91()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_1");
            var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
            if (mapScreen != null)
            {
                mapScreen.InitScenario("tutorial_map_screen_scenario");
                mapScreen.ScenarioPlayer.PlayStep("2");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the main screen for the fence part: BuildFence mark, the tutorial pirate ship, no
        /// rain, vignette and fade-in. After the screen shows, the vignette is turned on at once.
        /// After objects initialize, the movie vignette replaces it, 'tutorial_scenario_fence'
        /// starts at step '0', the camera is moved and Tutorial0Step92Pt2 starts. The gate stays
        /// closed until that coroutine's conversation callback runs.
        /// </summary>
        private void Tutorial0Step92()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_2");
            _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                     {
                                                                         { "tutorialMark", "BuildFence" },
                                                                         {"totemsShipPrefab", "tutorial_pirate_ship"},
                                                                         { "IsRain", false },
                                                                         { "isVignette", true },
                                                                         { "showWithFadeIn", true }
                                                                     }, 
                                                     () =>
                                                         {
                                                             _stateManager.Display.Vignette.ShowVignetteInstant();
                                                             var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                             if (mainScreen != null)
                                                             {
                                                                 mainScreen.OnObjectsInitialized += () =>
                                                                                                    {
                                                                                                        _stateManager.Display.Vignette.ShowMovieVignetteInstant();
                                                                                                        mainScreen.InitScenario("tutorial_scenario_fence");
                                                                                                        mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                        // The camera is placed at local (0, 768, 0);
                                                                                                        // Tutorial0Step93 later tweens it back to the
                                                                                                        // origin.
                                                                                                        mainScreen.GameCamera.transform.localPosition = new Vector3(0, 768, 0);
                                                                                                        // The coroutine is hosted on the first UIRoot, so it
                                                                                                        // does not depend on the main screen component
                                                                                                        // staying enabled.
                                                                                                        UIRoot.list[0].StartCoroutine(Tutorial0Step92Pt2());
                                                                                                    };
                                                             }
                                                         });
        }

        /// <summary>
        /// Captures the current main screen, waits 1 second, adds the tutorial avatar under the
        /// pirate ship's avatar placer and initializes it with the state manager, then shows the
        /// watch tower talk. The screen is read before the wait. The talk is shown even when no
        /// main screen was found, and its callback clears the gate.
        /// </summary>
        private IEnumerator Tutorial0Step92Pt2()
        {
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            yield return new WaitForSeconds(1f);
            if (mainScreen != null)
            {
                GameObject tutorialAvatar = _stateManager.Display.AddChild(mainScreen.UiBuilderView.TotemShip.AvatarPlacer, "tutorial_avatar");
                tutorialAvatar.GetComponent<TutorialAvatarController>().Init(_stateManager);
            }
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_builder_build_watch_tower_talk"
                                                           }
                                                       }, null, () =>
                                                                {
                                                                    this.ActiveStep = false;
                                                                });
        }

        /// <summary>
        /// Hides the movie vignette over 1.5 s. On the main screen it adds a TweenPosition to the
        /// game camera that eases from the camera's current local position to (0, 0, 0) over 2.5 s.
        /// Example: starting from (0, 768, 0), the camera travels 768 units on y. With no main
        /// screen the gate stays closed.
        /// </summary>
        private void Tutorial0Step93()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_3");
            _stateManager.Display.Vignette.HideMovieVignette(null, 1.5f);

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                TweenPosition moveCamera = mainScreen.GameCamera.AddComponent<TweenPosition>();
                moveCamera.method = UITweener.Method.EaseInOut;
                moveCamera.from = mainScreen.GameCamera.transform.localPosition;
                moveCamera.to = new Vector3(0, 0, 0);
                moveCamera.duration = 2.5f;
                // When the slide ends, it passes 'camera_slide_finished', plays scenario step '11'
                // and only then clears the gate, so the next step waits for the full 2.5 s.
                moveCamera.AddOnFinished(() =>
                                             {
                                                 _stateManager.Display.CurrentConversationController.CheckPassCondition("camera_slide_finished");
                                                 mainScreen.ScenarioPlayer.PlayStep("11");
                                                 this.ActiveStep = false;
                                             });
                // ResetToBeginning before PlayForward runs the tween once from its 'from' value.
                moveCamera.ResetToBeginning();
                moveCamera.PlayForward();
            }
        }

        /// <summary>
        /// Plays scenario steps '1' and '2' on the main screen.
        /// </summary>
        private void Tutorial0Step94()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_4");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("1");
                mainScreen.ScenarioPlayer.PlayStep("2");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'open_shop' on the current conversation, which must exist. On the main screen it
        /// then opens the shop with the watch tower marked in the defence category and other items
        /// locked, and plays scenario step '3'.
        /// </summary>
        private void Tutorial0Step95()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_5");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("open_shop");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem",
                                                "watch_tower"
                                                },
                                            {
                                                "MarkCategory",
                                                "defence"
                                                },
                                            {
                                                "LockUnmarked",
                                                true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
                mainScreen.ScenarioPlayer.PlayStep("3");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial0Step96()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_6");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the watch-tower-placed talk with no callbacks and frees the citizens. The gate
        /// clears right away.
        /// </summary>
        private void Tutorial0Step97()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_7");
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_talk_build_watch_tower_placed_talk"
                                                           }
                                                       }, 
                                                   null,
                                                   null);
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'watchtower_placed' on the current conversation, which must exist. On the main
        /// screen it starts ShowUpgrAccelHint, which marks the building under construction after
        /// 0.5 s.
        /// </summary>
        private void Tutorial0Step98()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_9_8");
            this.CitizensFree = true;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("watchtower_placed");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.StartCoroutine(ShowUpgrAccelHint());
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Rebuilds the watch tower state when the main screen is missing. It opens the main screen
        /// with the pirate ship, the StartGame mark and the map button disabled. After objects
        /// initialize it restores the first-building scenario at step '2', starts the construction
        /// hint and resumes the placed-tower talk from startId 1; that talk's callback clears the
        /// gate. With the main screen current, the gate clears at once.
        /// </summary>
        private void Tutorial0Step100()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_10_0");
            this.CitizensFree = true;
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "totemsShipPrefab", "tutorial_pirate_ship" },
                                                         { "tutorialMark", "StartGame" },
                                                         { "disableMapButton", true }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                           mainScreen.StartCoroutine(ShowUpgrAccelHint());
                                                                                                       _stateManager.Display.ShowConversation(
                                                                                                                                            "UIConversations",
                                                                                                                                            new Dictionary
                                                                                                                                                <string, object>
                                                                                                                                                    {
                                                                                                                                                        {
                                                                                                                                                            "conversationId",
                                                                                                                                                            "tutorial_talk_build_watch_tower_placed_talk"
                                                                                                                                                            },
                                                                                                                                                        { "startId", 1 }
                                                                                                                                                    },
                                                                                                                                            null,
                                                                                                                                            () =>
                                                                                                                                                {
                                                                                                                                                    ActiveStep = false;
                                                                                                                                                });
                                                                                                       };
                                                                }
                                                            });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial0Step101()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_10_1");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }


        /// <summary>
        /// Starts PvP preparation. On the main screen it sends the pirate ship away. If a
        /// conversation is open it passes 'construction_speed_up' and opens the talk dialog only
        /// when OnTutorialEventAction is raised; otherwise it opens the talk at once. Then
        /// 'tutorial_scenario_1' starts at step '0'. Off the main screen it rebuilds the screen
        /// with rain, fade-in and locked building clicks, then shows the talk as a conversation
        /// whose callback clears the gate.
        /// </summary>
        private void Tutorial0Step110()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_0");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.UiBuilderView.TotemShip.SendToNowhere();
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                    // The handler ignores its argument, and this method never unsubscribes it, so
                    // each raise of OnTutorialEventAction on that controller opens the talk again.
                    _stateManager.Display.CurrentConversationController.OnTutorialEventAction += (s) =>
                                                                                                 {
                                                                                                     mainScreen.ShowTalkDialog("tutorial_talk_pvp_preparation");
                                                                                                 };
                }
                else
                {
                    mainScreen.ShowTalkDialog("tutorial_talk_pvp_preparation");
                }
                mainScreen.InitScenario("tutorial_scenario_1");
                mainScreen.ScenarioPlayer.PlayStep("0");

                this.ActiveStep = false;
            }
            else
            {
                // The vignette is turned on before the screen is requested, so it is already
                // showing when the rebuilt main screen fades in.
                _stateManager.Display.Vignette.ShowVignetteInstant();
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             { "tutorialMark", "StartGame" }, 
                                                                             { "showWithFadeIn", true },
                                                                             { "isVignette", true },
                                                                             { "IsRain", true},
                                                                             { "LockClickOnBuildings", true }
                                                                         }, () =>
                                                                                {
                                                                                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                    if (mainScreen != null)
                                                                                    {
                                                                                        mainScreen.OnObjectsInitialized += () =>
                                                                                                                            {
                                                                                                                                mainScreen.InitScenario(
                                                                                                                                                        "tutorial_scenario_1");
                                                                                                                                mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                                                mainScreen.ScenarioPlayer.PlayStep("6");
                                                                                                                                    _stateManager.Display.ShowConversation(
                                                                                                                                                                         "UIConversations",
                                                                                                                                                                         new
                                                                                                                                                                             Dictionary
                                                                                                                                                                             <string,
                                                                                                                                                                                 object>
                                                                                                                                                                                 {
                                                                                                                                                                                     {
                                                                                                                                                                                         "conversationId",
                                                                                                                                                                                         "tutorial_talk_pvp_preparation"
                                                                                                                                                                                         }
                                                                                                                                                                                 },
                                                                                                                                                                         null,
                                                                                                                                                                         () =>
                                                                                                                                                                             {
                                                                                                                                                                                 ActiveStep = false;
                                                                                                                                                                             });
                                                                                                                            };
                                                                                    }
                                                                                });
            }
        }

        /// <summary>
        /// Plays scenario steps '3' and '4' on the main screen.
        /// </summary>
        private void Tutorial0Step111()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_1");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("4");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the tavern dialog in tutorial mode and keeps its controller for the next step. It
        /// passes 'pvp_button_clicked' on the current conversation, which must exist, and plays
        /// scenario step '5' on the main screen.
        /// </summary>
        private void Tutorial0Step112()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_2");
            // This is an 'as' cast: if ShowDialog returns a controller of another type,
            // _tavernController becomes null.
            _tavernController = _stateManager.Display.ShowDialog(
                "UITavern",
                new Dictionary<string, object>
                    {
                        { "is_tutorial", true }
                    }, null) as UiTavernController;

            _stateManager.Display.CurrentConversationController.CheckPassCondition("pvp_button_clicked");

            var mainScreen = _stateManager.Display.CurrentScreen  as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("5");
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Marks the button of tavern hero '0'. If the tavern has not finished initializing, the
        /// mark and the gate reset wait for its OnObjectsInitialized event, so the next step cannot
        /// start before the tavern is ready.
        /// </summary>
        private void Tutorial0Step113()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_3");
            if (_tavernController.Inited)
            {
                _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                this.ActiveStep = false;
            }
            else
            {
                _tavernController.OnObjectsInitialized += () =>
                                                          {
                                                              _tavernController.GetHeroController("0").Button.MarkButton(
                                                                                                                       -90, 120, 0);
                                                              this.ActiveStep = false;
                                                          };
            }
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial0Step114()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_4");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'tavern_find_op_button_pressed' and leaves ActiveStep set. Queued steps then wait
        /// until something else clears it, for example the show callback in ShowTutorialPvpScreen.
        /// </summary>
        private void Tutorial0Step115()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_5");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("tavern_find_op_button_pressed");
        }

        /// <summary>
        /// Opens the PvP screen in tutorial form. It writes the tutorial battle flag, the
        /// 'pvp_test_win' complexity, the PvP screen scenario and the PvP battle talk into the
        /// caller's dictionary, overwriting those keys if present, then opens UIPvPScreenView. The
        /// gate clears once the screen is shown, which releases a step such as Tutorial0Step115
        /// that left it set.
        /// </summary>
        public void ShowTutorialPvpScreen(Dictionary<string, object> screenParams)
        {
            // The caller's dictionary is changed in place; passing null throws
            // NullReferenceException here.
            screenParams["tutorialBattle"] = true;
            screenParams["complexity_tutorial"] = "pvp_test_win";
            screenParams["playUIScenario"] = "tutorial_pvp_screen_scenario";
            screenParams["showTalkDialog"] = "tutorial_talk_pvp_battle";
            _stateManager.Display.ShowScreen("UIPvPScreenView",
                                             screenParams, () =>
                                                               {
                                                                   this.ActiveStep = false;
                                                               });
        }

        /// <summary>
        /// Starts Tutorial0Step116Delayed on the first UIRoot and returns without clearing the
        /// gate; the coroutine clears it after its delay.
        /// </summary>
        private void Tutorial0Step116()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_6");
            UIRoot.list[0].StartCoroutine(Tutorial0Step116Delayed());
        }

        /// <summary>
        /// Waits 1 second. If the PvP screen is then current, it plays scenario step '9' when a
        /// scenario player exists and marks the first UiButtonController found under the start
        /// button placer of the current orientation. The gate clears after the wait whether or not
        /// the PvP screen was found.
        /// </summary>
        private IEnumerator Tutorial0Step116Delayed()
        {
            yield return new WaitForSeconds(1);
            var pvpScreen = _stateManager.Display.CurrentScreen as UiPvPScreenView;
            if (pvpScreen != null)
            {
                if (pvpScreen.ScenarioPlayer != null)
                {
                    pvpScreen.ScenarioPlayer.PlayStep("9");
                }

                var startButton = pvpScreen.CurrentOrientation.StartButtonPlacer.GetComponentInChildren<UiButtonController>();

                if (startButton != null)
                {
                    startButton.MarkButton(0, 0, 40);
                }
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Needs the PvP screen to be current: the direct cast throws InvalidCastException for
        /// another screen type. It passes 'start_battle_button_clicked', starts the game and locks
        /// the field, which stays locked until Tutorial0Step119 unlocks it.
        /// </summary>
        private void Tutorial0Step117()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_7");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("start_battle_button_clicked");
            pvpScreen.StartGame();
            pvpScreen.Field.IsTutorialLock = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Starts Tutorial0Step118Delayed. The gate stays closed until that coroutine finishes 4
        /// seconds later.
        /// </summary>
        private void Tutorial0Step118()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_8");
            UIRoot.list[0].StartCoroutine(Tutorial0Step118Delayed());
        }

        /// <summary>
        /// After 4 seconds it shows the PvP boosters view and points the arrow at the first
        /// booster's widget, turned 45 degrees at offset (-80, 80). First() throws
        /// InvalidOperationException when there are no boosters, and the cast needs the PvP screen
        /// to still be current.
        /// </summary>
        private IEnumerator Tutorial0Step118Delayed()
        {
            yield return new WaitForSeconds(4);
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.ShowBoostersView();
            var boosterView = pvpScreen.BoostersView.Boosters.Keys.First();
            MarkButton(boosterView.Widget, 45, -80, 80);
            this.ActiveStep = false;

        }

        /// <summary>
        /// Places the tutorial arrow prefab as a child of the given object and replaces any arrow
        /// made earlier. The arrow is rotated arrowAngle degrees about z and moved to (offsetX,
        /// offsetY, 0) in the parent's local space. Example: MarkButton(w, 45, -60, 60) puts the
        /// arrow at (-60, 60, 0) under w, turned 45 degrees.
        /// </summary>
        public void MarkButton(GameObject parent, float arrowAngle = 0f, float offsetX = 0f, float offsetY = 0f)
        {
            if (_arrowPointer != null)
            {
                // Unity defers Object.Destroy to later in the frame, but the field is overwritten
                // below, so only the new arrow is tracked from now on.
                Object.Destroy(_arrowPointer);
            }
            // This overload of LoadPrefab returns the prefab directly, unlike the callback form
            // used for the fullscreen helpers.
            _arrowPointer = NGUITools.AddChild(parent.gameObject, _stateManager.Display.LoadPrefab("tutorial_arrow_vertical"));
            _arrowPointer.transform.localRotation = Quaternion.Euler(0, 0, arrowAngle);
            _arrowPointer.transform.localPosition = new Vector3(offsetX, offsetY, 0);
            // Copies the parent's layer to the arrow and all its children, so the arrow is drawn
            // by the same cameras that draw the parent's layer.
            ChangeLayersRecursively(_arrowPointer.transform, parent.gameObject.layer);
        }

        /// <summary>
        /// Destroys the arrow made by MarkButton, if one exists, and reports whether there was one.
        /// Two calls in a row return true and then false.
        /// </summary>
        public bool UnmarkButton()
        {
            var found = false;
            if(_arrowPointer != null)
            {
                found = true;
                UnityEngine.Object.Destroy(_arrowPointer);
                _arrowPointer = null;
            }

            return found;
        }

        /// <summary>
        /// Sets the layer on the transform's GameObject, then recurses depth-first. Enumerating a
        /// Transform yields only its direct children; the recursion reaches the deeper ones.
        /// </summary>
        public static void ChangeLayersRecursively(Transform tr, int layer)
        {
            tr.gameObject.layer = layer;
            foreach (Transform t in tr)
            {
                ChangeLayersRecursively(t, layer);
            }
        }

        /// <summary>
        /// Unlocks the PvP field that Tutorial0Step117 locked and removes the booster arrow. The
        /// direct cast needs the PvP screen to be current.
        /// </summary>
        private void Tutorial0Step119()
        {
            
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_9");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.Field.IsTutorialLock = false;
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Points the arrow at the boosters view's confirm button, turned 45 degrees at offset
        /// (-60, 60). MarkButton removes the previous booster arrow first, if it is still there.
        /// </summary>
        private void Tutorial0Step1110()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_10");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            MarkButton(pvpScreen.BoostersView.ConfirmButton.gameObject, 45, -60, 60);

            this.ActiveStep = false;

        }

        /// <summary>
        /// Removes the confirm-button arrow; if no arrow exists, the call does nothing.
        /// </summary>
        private void Tutorial0Step1111()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_11_11");
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Starts the townhall upgrade part. It hides any open conversation, then opens the main
        /// screen in StartGame mode with the townhall upgrade talk and building clicks locked. The
        /// gate stays closed until the new screen's objects initialize; if the shown screen is not
        /// a main screen, it stays closed.
        /// </summary>
        private void Tutorial0Step120()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_12_0");
            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.Hide();
            }
            _stateManager.Display.ShowScreen("UIMainScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     { "tutorialMark", "StartGame" }, 
                                                     { "showTalkDialog", "tutorial_builder_upgrade_townhall_talk" },
                                                     { "LockClickOnBuildings", true }
                                                 }, () =>
                                                        {
                                                            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                            if (mainScreen != null)
                                                            {
                                                                mainScreen.OnObjectsInitialized += () =>
                                                                {
                                                                    ActiveStep = false;
                                                                };
                                                            }
                                                        });
        }

        /// <summary>
        /// Marks the townhall building on the main screen. The view returned by
        /// GetBuildingViewByTemplateId is used without a null check, so a townhall must exist.
        /// </summary>
        private void Tutorial0Step121()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_12_1");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
                uiBuildingView.MarkBuilding();
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Selects the townhall in place of the player: removes its mark, fires the 'Selected'
        /// animator trigger, shows its button HUD for its current cell and plays the attention clip
        /// on the upgrade button. Then it passes 'townhall_selected'. The conversation controller
        /// is used without a null check, even when no main screen is current.
        /// </summary>
        private void Tutorial0Step122()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_12_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
                uiBuildingView.UnmarkBuilding();
                uiBuildingView.GetComponent<Animator>().SetTrigger("Selected");
                uiBuildingView.UiBuildingButtonsHudView.Show(uiBuildingView.CurrentCellId);
                uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.GetComponent<Animation>().Play("BuildingMenu_Attention");
            }
            _stateManager.Display.CurrentConversationController.CheckPassCondition("townhall_selected");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Removes the mark from the HUD upgrade button, opens the upgrade window and marks the
        /// upgrade button inside its panel. It then hides the building's button HUD and passes
        /// 'upgrade_button_clicked'. The window is opened before the HUD is hidden.
        /// </summary>
        private void Tutorial0Step123()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_12_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
                uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.UnmarkButton();
                uiBuildingView.UiBuildingButtonsHudView.ShowUpgradeWindow();
                uiBuildingView.UiBuildingButtonsHudView.UpgradePanel.UpgradeButtonPlacer.GetComponentInChildren<UiButtonController>().MarkButton(180, 0, -40);

                uiBuildingView.UiBuildingButtonsHudView.Hide();
            }

            _stateManager.Display.CurrentConversationController.CheckPassCondition("upgrade_button_clicked");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'window_upgrade_button_clicked', unlocks clicks on buildings and subscribes
        /// ShowMainScreenHelper to the conversation's OnDestroyAction. The main-screen helper then
        /// appears when that conversation is destroyed. The step needs both the main screen and a
        /// conversation controller; neither is null-checked.
        /// </summary>
        private void Tutorial0Step124()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_0:Step_12_4");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("window_upgrade_button_clicked");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            mainScreen.UiBuilderView.LockClickOnBuildings(false);
            _stateManager.Display.CurrentConversationController.OnDestroyAction += ShowMainScreenHelper;

            this.ActiveStep = false;
        }           
        
        /// <summary>
        /// Adds the main-screen buttons helper under the main screen's parent and picks the mobile
        /// prefab when ScreenInfo.IsMobile is true. It initializes the helper, refreshes the
        /// resource bars and, if the PvP button placer holds a UiGetFriendButtonView, refreshes its
        /// locked sign. It runs from a conversation's destroy event, so the main screen must still
        /// be current at that moment.
        /// </summary>
        private void ShowMainScreenHelper()
        {
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            string helperPre = ScreenInfo.IsMobile ? "tutorial_fullscreen_helper_main_screen_buttons_mobile" : "tutorial_fullscreen_helper_main_screen_buttons";
                var helper =
                    _stateManager.Display.AddChild(mainScreen.transform.parent.gameObject, helperPre).GetComponent<UiMainScreenHelperController>();
            helper.Init(_stateManager);
            mainScreen.RefreshResourceBars();

                var pvpPbutton = mainScreen.CurrentOrientation.PvpButtonPlacer.GetComponentInChildren<UiGetFriendButtonView>();
                if (pvpPbutton != null)
                {
                    pvpPbutton.RefreshPvpLockedSign();
                }
        }

        #endregion

        #region Tutorial #1

        /// <summary>
        /// Same as Tutorial0Step0, but the comic is also told to continue to UIPvEScreenView
        /// through 'nextScreen'.
        /// </summary>
        private void Tutorial1Step0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_0");
            this.CitizensFree = false;
            Zone zone = _stateManager.Player.PveMaps["0"].Zones["0"];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones["0"];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_1"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;
            pveScreenParams["turnOffBackground"] = true;

            _stateManager.Display.ShowScreen(
                "UITutorialScreenView",
                pveScreenParams,
                () =>
                    _stateManager.Display.ShowComix(
                        "UIComix_1",
                        new Dictionary<string, object>
                            {
                                { "nextScreen", "UIPvEScreenView" }, 
                                { "pveMap", map }, 
                                { "zone", zone },
                                { "battle", zone.Battles["tut_0"] },
                                { "battleView", zoneView.BattlesView["tut_0"] }, 
                                { "play_fx_sound_looped", "tutorial_waves" }, 
                                { "isVignette", true }
                            },
                        null));
            this.ActiveStep = false;
        }

        /// <summary>
        /// Comic UIComix_2 with battle 'tut_1' of zone '0', also continuing to UIPvEScreenView. The
        /// constants only name the zone and battle ids used below.
        /// </summary>
        private void Tutorial1Step1()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_1");
            this.CitizensFree = false;
            const string zoneId = "0";
            const string tutBattleId = "tut_1";

            Zone zone = _stateManager.Player.PveMaps["0"].Zones[zoneId];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[zoneId];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_2"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                                                                                      { _stateManager.Display.ShowComix("UIComix_2", new Dictionary<string, object>
                                                                                                                         {
                                                                                                                             { "nextScreen", "UIPvEScreenView" },
                                                                                                                             { "pveMap", map },
                                                                                                                             { "zone", zone },
                                                                                                                             {"battle", zone.Battles[tutBattleId]},
                                                                                                                             { "battleView", zoneView.BattlesView[tutBattleId] },
                                                                                                                             {"play_fx_sound_looped", "tutorial_waves"},
                                                                                                                             { "isVignette", true }
                                                                                                                         }, null);
                });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same hand-off as Tutorial0Step20. From the PvE screen it fades out first and sets
        /// _fromPve; otherwise it goes straight to Tutorial1Step2Main.
        /// </summary>
        private void Tutorial1Step20()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_0");
            this.CitizensFree = false;
            if (_stateManager.Display.CurrentScreen is UiPvEScreenView)
            {
                _fromPve = true;
                _stateManager.Display.Vignette.HideWithFadeVignette(Tutorial1Step2Main, 1f);
            }
            else
            {
                Tutorial1Step2Main();
            }
        }

        /// <summary>
        /// Differs from Step2Main in two ways: it adds the tutorial pirate ship to the main screen,
        /// and after objects initialize it sets the ship's black sail instead of calling
        /// SetGarbage. The first-building scenario still starts at step '0', and comic UIComix_3
        /// plays after the screen shows.
        /// </summary>
        private void Tutorial1Step2Main()
        {
            var screenParams = new Dictionary<string, object> { {"tutorialMark", "FirstLoad"}, {"disableMapButton", true}};

            if (_fromPve)
            {
                screenParams.Add("showWithFadeIn", true);
                screenParams.Add("isVignette", true);            
            }


            var iContent = _stateManager.Views.ContentsView["UIComix_2"];
            var resources = iContent.Resources;
            screenParams["resources"] = resources;
            screenParams["totemsShipPrefab"] = "tutorial_pirate_ship";
            _stateManager.Display.ShowScreen("UIMainScreenView", 
                                             screenParams,
                                             () =>
                                                 {
                                                     var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                     if (mainScreen != null)
                                                     {
                                                         mainScreen.OnObjectsInitialized += () =>
                                                                                            {
                                                                                                mainScreen.InitScenario(
                                                                                                                        "tutorial_scenario_first_building");
                                                                                                mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                mainScreen.UiBuilderView.TotemShip.SetBlackSail();
                                                                                            };
                                                     }

                                                     _stateManager.Display.ShowComix("UIComix_3",
                                                                                     new Dictionary<string, object>
                                                                                         {
                                                                                             {"fadeOutHide", true},
                                                                                             {"stop_fx_sound_on_close", "tutorial_waves"},
                                                                                             {"fade_out_sound", "battle"},
                                                                                             {"play_fx_sound_looped", "tutorial_waves"}
                                                                                         }, null);
                                                 });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Starts the builder music and island atmosphere as Tutorial0Step21 does and shows the
        /// 'tutorial_intro_b_skipped' talk. The talk's callback clears the gate.
        /// </summary>
        private void Tutorial1Step21()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_1");
            this.CitizensFree = false;
            
            _stateManager.SoundManager.CrossFadePlaySound("builder", LoopType.CrossFade, 1f);
            _stateManager.SoundManager.PlayFxSound("builder_island_atmosphere", ChannelType.Center, LoopType.CrossFade, -1, 1f);

            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                          {
                                                                              {
                                                                                  "conversationId",
                                                                                  "tutorial_intro_b_skipped"
                                                                              }
                                                                          }, null, 
                                                   () =>
                                                       {
                                                           this.ActiveStep = false;                                                  
                                                       });
        }

        /// <summary>
        /// On the main screen it activates the garbage and clears the gate. Otherwise it rebuilds
        /// the screen with fade-in, the comic resources and the pirate ship. After initialization
        /// it restarts the first-building scenario at '0', sets the black sail and shows the intro
        /// talk again; only then does the gate clear.
        /// </summary>
        private void Tutorial1Step22()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.UiBuilderView.ActivateGarbage();

                this.ActiveStep = false;
            }
            else
            {
                var screenParams = new Dictionary<string, object> {{"disableMapButton", true}};
                var iContent = _stateManager.Views.ContentsView["UIComix_2"];
                var resources = iContent.Resources;
                screenParams["showWithFadeIn"] = true;
                screenParams["resources"] = resources;
                screenParams["totemsShipPrefab"] = "tutorial_pirate_ship";
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                                 screenParams,
                                                 () =>
                                                 {
                                                     mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                     if (mainScreen != null)
                                                     {
                                                         mainScreen.OnObjectsInitialized += () =>
                                                                                            {
                                                                                                mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                                                mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                mainScreen.UiBuilderView.TotemShip.SetBlackSail();
                                                                                                _stateManager.Display.ShowConversation(
                                                                                                    "UIConversations",
                                                                                                    new Dictionary
                                                                                                        <string, object> {
                                                                                                            {"conversationId", "tutorial_intro_b_skipped"}
                                                                                                        },
                                                                                                    null,
                                                                                                    null);
                                                                                                this.ActiveStep = false;
                                                                                            };
                                                     }
                                                 });
            }
        }


        /// <summary>
        /// Plays scenario steps '21' then '4' on the main screen.
        /// </summary>
        private void Tutorial1Step23()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("21");
                mainScreen.ScenarioPlayer.PlayStep("4");
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'build_button_clicked' on the current conversation, which must exist. On the main
        /// screen it opens the shop with the watch tower marked in defence and other items locked,
        /// and plays scenario step '7'. Unlike the tutorial #0 version it also passes
        /// 'currentCategory'.
        /// </summary>
        private void Tutorial1Step24()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_4");

            _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var markingParams = new Dictionary<string, object>
                                        {
                                            {"MarkItem", "watch_tower"}, {"MarkCategory", "defence"}, {"currentCategory", "defence"}, {"LockUnmarked", true}
                                        };
                mainScreen.ShowShop(markingParams);
                mainScreen.ScenarioPlayer.PlayStep("7");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial1Step25()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_5");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the '_b' watch-tower-placed talk with no callbacks and frees the citizens; the
        /// gate clears at once.
        /// </summary>
        private void Tutorial1Step26()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_6");
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_talk_build_watch_tower_placed_talk_b"
                                                           }
                                                       }, 
                                                   null,
                                                   null);
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'watchtower_placed'. Unlike Tutorial0Step98, it does not start the construction
        /// hint.
        /// </summary>
        private void Tutorial1Step27()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_2_7");
            this.CitizensFree = true;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("watchtower_placed");
            this.ActiveStep = false;
        }

        /// <summary>
        /// When the main screen is missing it opens it with the pirate ship, restarts the
        /// first-building scenario at step '0' and resumes the '_b' tower talk from startId 1. That
        /// talk's callback clears the gate. With the main screen current, the gate clears at once.
        /// </summary>
        private void Tutorial1Step30()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_3_0");
            this.CitizensFree = true;
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", 
                    new Dictionary<string, object>
                        {
                            {"totemsShipPrefab", "tutorial_pirate_ship"},
                            {"tutorialMark", "StartGame"}, 
                            {"disableMapButton", true}
                        }, 
                    () =>
                        {
                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                            if (mainScreen != null)
                            {
                                mainScreen.OnObjectsInitialized += () =>
                                    {
                                        mainScreen.InitScenario("tutorial_scenario_first_building");
                                        mainScreen.ScenarioPlayer.PlayStep("0");
                                        _stateManager.Display.ShowConversation("UIConversations",
                                            new Dictionary<string, object> {{"conversationId", "tutorial_talk_build_watch_tower_placed_talk_b"}, {"startId", 1}}, null, () =>
                                                {
                                                    ActiveStep = false;
                                                });
                                    };
                                }
                        });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        private void Tutorial1Step31()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_3_1");
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// On the main screen it sends the pirate ship away, turns off the town panic and passes
        /// 'construction_speed_up'; the conversation must exist. Otherwise it reopens the main
        /// screen and, after initialization, restarts the scenario, starts the construction hint
        /// and resumes the '_b' tower talk from startId 2. That path plays no scenario step and
        /// clears the gate in the talk's callback.
        /// </summary>
        private void Tutorial1Step40()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_4_0");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.UiBuilderView.TotemShip.SendToNowhere();
                mainScreen.UiBuilderView.CityManager.PanicInTown = false;
                _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                this.ActiveStep = false;
            }
            else
            {
               _stateManager.Display.ShowScreen("UIMainScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     {"totemsShipPrefab", "tutorial_pirate_ship"},
                                                     {"tutorialMark", "StartGame"},
                                                     {"disableMapButton", true}
                                                 }, () =>
                                                        {
                                                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                            if (mainScreen != null)
                                                            {
                                                                mainScreen.OnObjectsInitialized += () =>
                                                                                                   {
                                                                                                       mainScreen.InitScenario(
                                                                                                                               "tutorial_scenario_first_building");
                                                                                                       mainScreen.StartCoroutine(
                                                                                                                                 ShowUpgrAccelHint());
                                                                                                       _stateManager.Display.ShowConversation(
                                                                                                                                            "UIConversations",
                                                                                                                                            new Dictionary
                                                                                                                                                <string, object>
                                                                                                                                                    {
                                                                                                                                                        {
                                                                                                                                                            "conversationId",
                                                                                                                                                            "tutorial_talk_build_watch_tower_placed_talk_b"
                                                                                                                                                            },
                                                                                                                                                        { "startId", 2 }
                                                                                                                                                    },
                                                                                                                                            null,
                                                                                                                                            () =>
                                                                                                                                                {
                                                                                                                                                    ActiveStep = false;
                                                                                                                                                });
                                                                                                   };
                                                            }
                                                        });
            }
        }

        /// <summary>
        /// Frees the citizens and plays scenario steps '3' and '8'.
        /// </summary>
        private void Tutorial1Step41()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_4_1");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("8");
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step24, with 'currentCategory' also set to economics for the marked
        /// house.
        /// </summary>
        private void Tutorial1Step42()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_4_2");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                mainScreen.ScenarioPlayer.PlayStep("7");
                mainScreen.ScenarioPlayer.PlayStep("12");
                mainScreen.ScenarioPlayer.PlayStep("13");
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem",
                                                "house"
                                                },
                                            {
                                                "MarkCategory",
                                                "economics"
                                                },
                                            {
                                                "currentCategory",
                                                "economics"
                                                },
                                            {
                                                "LockUnmarked",
                                                true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows 'tutorial_build_house_b' with no callbacks; the gate clears at once.
        /// </summary>
        private void Tutorial1Step43()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_4_3");
            this.CitizensFree = true;
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId","tutorial_build_house_b"
                                                           }
                                                       }, 
                                                   null,
                                                   null);
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'house_placed' when the main screen is current. Unlike Tutorial0Step26, it plays
        /// no scenario step.
        /// </summary>
        private void Tutorial1Step44()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_4_4");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("house_placed");
            }
            this.ActiveStep = false;
        }
        

        /// <summary>
        /// Reopens the main screen only when it is missing, with the '_b' house talk at step 2, and
        /// plays scenario steps '3' and '8' after initialization. Citizens are held after the
        /// request, and the gate clears at once on both paths.
        /// </summary>
        private void Tutorial1Step50()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_5_0");
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen(
                    "UIMainScreenView",
                    new Dictionary<string, object>
                        {
                            { "tutorialMark", "StartGame" },
                            { "showTalkDialog", "tutorial_build_house_b" },
                            { "talkDialogStep", 2 },
                        },
                    () =>
                        {
                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                            if (mainScreen != null)
                            {
                                mainScreen.OnObjectsInitialized += () =>
                                                                    {
                                                                        mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                        mainScreen.ScenarioPlayer.PlayStep("3");
                                                                        mainScreen.ScenarioPlayer.PlayStep("8");
                                                                    };
                            }
                        });
            }

            this.CitizensFree = false;
            this.ActiveStep = false;
        }

        /// <summary>
        /// When the main screen is missing it reopens it with the '_b' house talk at step 2 and
        /// replays scenario steps '2' and '3'. When it is present it passes 'construction_speed_up'
        /// if a conversation is open and plays steps '3' and '8', provided the scenario player
        /// exists.
        /// </summary>
        private void Tutorial1Step60()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_6_0");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen(
                    "UIMainScreenView",
                    new Dictionary<string, object>
                        {
                            {"tutorialMark", "StartGame"}, 
                            {"showTalkDialog", "tutorial_build_house_b"},
                            {"talkDialogStep", 2}
                        },
                    () =>
                        {
                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                            if (mainScreen != null)
                            {
                                mainScreen.OnObjectsInitialized += () =>
                                                                    {
                                                                        mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                        mainScreen.ScenarioPlayer.PlayStep("2");
                                                                        mainScreen.ScenarioPlayer.PlayStep("3");
                                                                    };
                        }
                    });
                }
            else
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }
                if (mainScreen.ScenarioPlayer)
                {
                    mainScreen.ScenarioPlayer.PlayStep("3");
                    mainScreen.ScenarioPlayer.PlayStep("8");
                }
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step41, with 'currentCategory' economics for the gold storage.
        /// </summary>
        private void Tutorial1Step61()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_6_1");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                }
                mainScreen.ScenarioPlayer.PlayStep("7");
                var markingParams = new Dictionary<string, object>
                {
                    {
                        "MarkItem", "storage_gold"
                        },
                    {
                        "MarkCategory", "economics"
                    },
                    {"currentCategory", "economics"}, 
                    {
                        "LockUnmarked", true
                        }
                };
                mainScreen.ShowShop(markingParams);
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object> {{"tutorialMark", "StartGame"}}, null);
                }

            this.ActiveStep = false;
        }


        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial1Step62()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_6_2");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step43: plays step '2' on a current main screen, or rebuilds the screen
        /// and clears the gate only after its objects initialize.
        /// </summary>
        private void Tutorial1Step63()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_6_3");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("2");
                this.ActiveStep = false;
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     {"tutorialMark", "StartGame"},
                                                     {"disableMapButton", true}
                                                 }, () =>
                                                        {
                                                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                            if (mainScreen != null)
                                                            {
                                                                mainScreen.OnObjectsInitialized += () =>
                                                                                                   {
                                                                                                       mainScreen.InitScenario(
                                                                                                                               "tutorial_scenario_first_building");
                                                                                                       mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                       this.ActiveStep = false;
                                                                                                   };
                                                            }
                                                        });
            }
        }

        /// <summary>
        /// Same as Tutorial0Step50: makes sure the main screen is up with the first-building
        /// scenario at step '2'.
        /// </summary>
        private void Tutorial1Step70()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_7_0");
            this.CitizensFree = true;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" },
                                                         { "disableMapButton", true }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                           this.ActiveStep = false;
                                                                                                       };
                                                                }
                                                            });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial1Step71()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_7_1");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// Off the main screen it opens the map, then passes over the main-screen steps. Four
        /// SkipAndPassCondition calls drop heads whose conditions are, in order,
        /// 'animate_res_tooltip', 'resource_collected', 'show_map_button' and 'map_button_clicked'.
        /// SkipCondition then queues a head whose condition is 'disable_tutorial'. Each call acts
        /// only on a matching head, so if the pending order differs, the chain stops at the first
        /// mismatch.
        /// </summary>
        private void Tutorial1Step80()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_0");
            this.CitizensFree = false;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMapScreenView", null, null);
                SkipAndPassCondition("animate_res_tooltip");
                SkipAndPassCondition("resource_collected");
                SkipAndPassCondition("show_map_button");
                SkipAndPassCondition("map_button_clicked");
                SkipCondition("disable_tutorial");
            }
            else
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }

                // On the main screen the resources helper is attached to the first UIRoot; closing
                // it shows the 'tutorial_go_to_map_b' talk.
                _stateManager.Display.LoadPrefab("tutorial_fullscreen_helper_resources", false, (obj) =>
                {
                    GameObject go = NGUITools.AddChild(UIRoot.list[0].gameObject, obj as GameObject);
                    go.GetComponent<UiTutorialFullscreenHelper>().OnCloseAction = () =>
                                                                                  {
                                                                                      _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                                                                    {
                                                                                                                                        {"conversationId", "tutorial_go_to_map_b"}
                                                                                                                                    },
                                                                                                                             null,
                                                                                                                             null);
                                                                                  };
                });
            }
            
            // The gate clears at once on both paths. On the map path, the 'disable_tutorial' step
            // queued above can then pass its 0.1 s timer.
            this.ActiveStep = false;
        }

        /// <summary>
        /// Frees the citizens and plays the attention clip on the chicken coop's resource tooltip.
        /// </summary>
        private void Tutorial1Step81()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_1");
            this.CitizensFree = true;

            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Attention");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Plays the default clip on the coop tooltip and hides it. If the main screen is missing,
        /// it reopens it, restores scenario step '2', resumes 'tutorial_go_to_map_b' from startId 3
        /// and clears the gate after initialization. On the main screen it shows that talk only
        /// when no conversation is open, then clears the gate.
        /// </summary>
        private void Tutorial1Step82()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_2");
            this.CitizensFree = true;

            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Default", false);

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" },
                                                         { "disableMapButton", true }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                        {
                                                                            mainScreen.InitScenario("tutorial_scenario_first_building");
                                                                            mainScreen.ScenarioPlayer.PlayStep("2");
                                                                            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                                                                     {
                                                                                                                                         {
                                                                                                                                             "conversationId",
                                                                                                                                             "tutorial_go_to_map_b"
                                                                                                                                         },
                                                                                                                                         { "startId", 3 }
                                                                                                                                     },
                                                                                                                 null,
                                                                                                                 null);
                                                                            this.ActiveStep = false;
                                                                        };
                                                                }
                                                            });
                }
            else
            {
                if (_stateManager.Display.CurrentConversationController == null)
                {
                        _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                  {
                                                                                      {
                                                                                          "conversationId",
                                                                                          "tutorial_go_to_map_b"
                                                                                          },
                                                                                      { "startId", 3 }
                                                                                  },
                                                                 null,
                                                                 null);
                    }
                this.ActiveStep = false;
                }

            
        }
        /// <summary>
        /// Acts only when a conversation is open. It passes 'resource_collected', then decides
        /// whether to show the invite dialog. Without a connection it shows UIInviteToFBView and
        /// passes 'facebook_window_closed' when that dialog is destroyed. With a connection it
        /// passes that condition at once.
        /// </summary>
        private void InviteToFb()
        {
            if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("resource_collected");
                               
                // Counts as connected when the social service reports a connection, or when
                // running outside the editor on a non-mobile platform. Example: an unconnected
                // desktop build gives true and skips the dialog; the unconnected editor gives
                // false and shows it.
                bool isFbConnected = _stateManager.SocialServices.SocialService.IsConnected() || !Application.isEditor && !Application.isMobilePlatform;
                if (!isFbConnected)
                    {
                        UiDialogController destroyCtrl = _stateManager.Display.ShowDialog("UIInviteToFBView", null, null) as UiDialogController;
                        // The 'as' cast gives null if the dialog controller is of another type.
                        // The conversation controller used is whichever one is current when the
                        // dialog is destroyed.
                        destroyCtrl.OnDestroyedDialog += () =>
                                                                    {
                                                                        _stateManager.Display.CurrentConversationController.CheckPassCondition("facebook_window_closed");
                                                                    };
                    }
                    else
                    {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("facebook_window_closed");
                }
            }
        }

        /// <summary>
        /// Plays scenario step '2'. When the UiBattleSelection setting is active it plays '9', '19'
        /// and '20' and adds a battle-button click handler; that handler shows the battle
        /// selection, points the arrow at the map button and hides the conversation. Otherwise it
        /// plays '9' and '10'.
        /// </summary>
        private void Tutorial1Step83()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_3");
            this.CitizensFree = true;
            var mainScreen = (_stateManager.Display.CurrentScreen as UiMainScreenView);
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("2");
                if (_stateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
                {
                    mainScreen.ScenarioPlayer.PlayStep("9");
                    mainScreen.ScenarioPlayer.PlayStep("19");
                    mainScreen.ScenarioPlayer.PlayStep("20");
                    // Added with += each time this step runs, and this method never removes it, so
                    // the handler also runs on later clicks of that button.
                    UIEventListener.Get(mainScreen.BattleButton).onClickCustom += go =>
                                                                              {
                                                                                  mainScreen.BattleSelection.Show(true);
                                                                                  MarkButton(mainScreen.MapButton, 45, -80, 80);
                                                                                  _stateManager.Display.CurrentConversationController.Hide();
                                                                              };
                }
                else
                {
                    mainScreen.ScenarioPlayer.PlayStep("9");
                    mainScreen.ScenarioPlayer.PlayStep("10");
                }
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the map with the '_b' first map talk unless the map is current. Then it calls
        /// SkipCondition('disable_tutorial'), which queues the next step only if its condition is
        /// 'disable_tutorial'.
        /// </summary>
        private void Tutorial1Step84()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_4");
            this.CitizensFree = true;
            if (!(_stateManager.Display.CurrentScreen is UiMapScreenView))
            {
                _stateManager.Display.ShowScreen("UIMapScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "disableHomeButton", true }, 
                                                         { "showTalkDialog", "tutorial_global_map_talk_1_b" }
                                                     }, null);
            }
            SkipCondition("disable_tutorial");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Turns IsEnabled off while the trigger's remaining steps stay pending;
        /// Tutorial1Step9EnableTutorial turns it back on.
        /// </summary>
        private void Tutorial1Step85()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_8_5");
            this.IsEnabled = false;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Tutorial #4 version of Tutorial1Step84 without the 'disable_tutorial' SkipCondition.
        /// </summary>
        private void Tutorial4Step84()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_4:Step_8_4");
            this.CitizensFree = true;
            if (!(_stateManager.Display.CurrentScreen is UiMapScreenView))
            {
                _stateManager.Display.ShowScreen("UIMapScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "disableHomeButton", true }, 
                                                         { "showTalkDialog", "tutorial_global_map_talk_1_b" }
                                                     }, null);
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the map with the home button disabled, even if it is already current. Two step ids
        /// run this handler.
        /// </summary>
        private void Tutorial4Step85()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_4:Step_8_5");
            _stateManager.Display.ShowScreen("UIMapScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     { "disableHomeButton", true }
                                                 }, null);
            this.ActiveStep = false;
        }

        /// <summary>
        /// Turns IsEnabled and CitizensFree back on. When no screen is current, or the current
        /// screen is a UiDialogScreenView, it calls SkipCondition('victory_button_clicked'), so a
        /// head step waiting on that condition is queued at once.
        /// </summary>
        private void Tutorial1Step9EnableTutorial()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_enable");
            this.IsEnabled = true;
            if (_stateManager.Display.CurrentScreen == null || _stateManager.Display.CurrentScreen is UiDialogScreenView)
            {
                SkipCondition("victory_button_clicked");
            }
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the map with markers locked and the rescued-hero talk, and starts the map scenario
        /// at step '2' once the map is shown. The gate clears immediately, before that callback.
        /// </summary>
        private void Tutorial1Step90()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_0");
            this.CitizensFree = true;

            _stateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>
                                                                    {
                                                                        { "lockMapMarkers", true }, 
                                                                        { "showTalkDialog", "tutorial_global_map_hero_rescued_b" }
                                                                    },
                                                 () =>
                                                     {
                                                         var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
                                                         if (mapScreen != null)
                                                         {
                                                             mapScreen.InitScenario("tutorial_map_screen_scenario");
                                                             mapScreen.ScenarioPlayer.PlayStep("2");
                                                         }
                                                     });

            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the main screen with the '_b' PvP preparation talk and the map button disabled.
        /// After objects initialize it starts 'tutorial_scenario_1' at step '0'. The gate is
        /// cleared both right away and again in that callback.
        /// </summary>
        private void Tutorial1Step91()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_1");
            _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                     {
                                                                         { "tutorialMark", "StartGame" }, 
                                                                         { "disableMapButton", true },
                                                                         { "showTalkDialog", "tutorial_talk_pvp_preparation_b" }
                                                                     }, () =>
                                                                            {
                                                                             var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                             if (mainScreen != null)
                                                                             {
                                                                                 mainScreen.OnObjectsInitialized += () =>
                                                                                                                    {
                                                                                                                        mainScreen.InitScenario(
                                                                                                                                                "tutorial_scenario_1");
                                                                                                                        mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                                        ActiveStep = false;
                                                                                                                    };
                                                                             }
                                                                         });

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial1Step91, with the super short PvP preparation talk.
        /// </summary>
        private void Tutorial4Step91()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_4:Step_9_1");
            _stateManager.Display.ShowScreen("UIMainScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     {"tutorialMark", "StartGame"},
                                                     {"disableMapButton", true},
                                                     {"showTalkDialog", "tutorial_talk_pvp_preparation_super_short"}
                                                 }, () =>
                                                        {
                                                            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                            if (mainScreen != null)
                                                            {
                                                                mainScreen.OnObjectsInitialized += () =>
                                                                                                   {
                                                                                                       mainScreen.InitScenario("tutorial_scenario_1");
                                                                                                       mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                       ActiveStep = false;
                                                                                                   };
                                                            }
                                                        });

            this.ActiveStep = false;
        }

        /// <summary>
        /// Needs the main screen to be current, because mainScreen is used without a null check.
        /// With UiBattleSelection active it plays scenario steps '3', '7' and '9' and adds a
        /// battle-button click handler that shows the battle selection and points the arrow at the
        /// PvP button. Otherwise it plays '3' and '10'.
        /// </summary>
        private void Tutorial1Step92()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (_stateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("7");
                mainScreen.ScenarioPlayer.PlayStep("9");
                UIEventListener.Get(mainScreen.BattleButton).onClickCustom += go =>
                                                                              {
                                                                                  mainScreen.BattleSelection.Show(true);
                                                                                  MarkButton(mainScreen.PvpButton, 45, -80, 80);
                                                                              };
            }
            else
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("10");
            }

            this.ActiveStep = false;
        }


        /// <summary>
        /// Opens the tutorial tavern, passes 'pvp_button_clicked', plays main-screen scenario step
        /// '5' and, when battle selection is active, hides it. The main screen is read before the
        /// dialog opens and must be current.
        /// </summary>
        private void Tutorial1Step93()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            _tavernController = _stateManager.Display.ShowDialog(
                "UITavern",
                new Dictionary<string, object>
                    {
                        { "is_tutorial", true }
                    },
                null) as UiTavernController;

            _stateManager.Display.CurrentConversationController.CheckPassCondition("pvp_button_clicked");
            mainScreen.ScenarioPlayer.PlayStep("5");
            if (_stateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
            {
                mainScreen.BattleSelection.Hide(true);
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Marks tavern hero '0' now, or after tavern initialization, then clears the gate and
        /// drops the head step if its condition is 'show_pvp_find_match'. The gate clears before
        /// the drop in both branches.
        /// </summary>
        private void Tutorial1Step94()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_4");
            if (_tavernController.Inited)
            {
                _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                this.ActiveStep = false;
                SkipAndPassCondition("show_pvp_find_match");
            }
            else
            {
                _tavernController.OnObjectsInitialized += () =>
                                                          {
                                                              _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                                                              this.ActiveStep = false;
                                                              SkipAndPassCondition("show_pvp_find_match");
                                                          };
            }
            
        }

        /// <summary>
        /// Tutorial #4 step that performs Tutorial1Step93 and Tutorial1Step94 together. The gate is
        /// also cleared at the end, even when the hero mark still waits for the tavern to
        /// initialize.
        /// </summary>
        private void Tutorial4Step93()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            _tavernController = _stateManager.Display.ShowDialog(
                "UITavern",
                new Dictionary<string, object>
                    {
                        {"is_tutorial", true}
                    },
                null) as UiTavernController;

            _stateManager.Display.CurrentConversationController.CheckPassCondition("pvp_button_clicked");
            mainScreen.ScenarioPlayer.PlayStep("5");
            if (_stateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
            {
                mainScreen.BattleSelection.Hide(true);
            }
            if (_tavernController.Inited)
            {
                _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                this.ActiveStep = false;
                SkipAndPassCondition("show_pvp_find_match");
            }
            else
            {
                _tavernController.OnObjectsInitialized += () =>
                {
                    _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                    this.ActiveStep = false;
                    SkipAndPassCondition("show_pvp_find_match");
                };
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial1Step95()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_5");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'tavern_find_op_button_pressed' if a conversation is open, then starts the same
        /// coroutine as Tutorial1Step97. The gate stays closed until that coroutine finds the PvP
        /// screen.
        /// </summary>
        private void Tutorial1Step96()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_6");
            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("tavern_find_op_button_pressed");
            }
            UIRoot.list[0].StartCoroutine(Tutorial1Step97Delayed());
        }

        /// <summary>
        /// Starts Tutorial1Step97Delayed; the coroutine clears the gate.
        /// </summary>
        private void Tutorial1Step97()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_7");
            UIRoot.list[0].StartCoroutine(Tutorial1Step97Delayed());
        }

        /// <summary>
        /// Polls every 0.1 s until the current screen is a UiPvPScreenView, with no time limit, so
        /// the gate stays closed for as long as that screen does not appear. Then it plays scenario
        /// step '9' if a scenario player exists, marks the start button and clears the gate.
        /// </summary>
        private IEnumerator Tutorial1Step97Delayed()
        {
            UiPvPScreenView pvpScreen = null;
            while (pvpScreen == null)
            {
                yield return new WaitForSeconds(0.1f);
                if (_stateManager.Display.CurrentScreen != null && _stateManager.Display.CurrentScreen is UiPvPScreenView)
                {
                    pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
                }
            }
            
            if (pvpScreen.ScenarioPlayer != null)
            {
                pvpScreen.ScenarioPlayer.PlayStep("9");
            }
            var startButton = pvpScreen.CurrentOrientation.StartButtonPlacer.GetComponentInChildren<UiButtonController>();
                
            if (startButton != null)
            {
                startButton.MarkButton(0, 0, 40);
            }

            this.ActiveStep = false;
                
        }

        /// <summary>
        /// Starts the PvP battle: passes 'start_battle_button_clicked', starts the game, locks the
        /// field and starts Tutorial1Step99Delayed, so the boosters appear 4 s later without
        /// waiting for step 9_9. If Tutorial1Step99 also runs, the coroutine runs twice; the second
        /// MarkButton replaces the first arrow, so one arrow remains.
        /// </summary>
        private void Tutorial1Step98()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_8");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("start_battle_button_clicked");
            pvpScreen.StartGame();
            pvpScreen.Field.IsTutorialLock = true;
            UIRoot.list[0].StartCoroutine(Tutorial1Step99Delayed());
            this.ActiveStep = false;
        }

        /// <summary>
        /// Starts the 4-second booster coroutine; the gate clears when it finishes.
        /// </summary>
        private void Tutorial1Step99()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_9");
            UIRoot.list[0].StartCoroutine(Tutorial1Step99Delayed());
        }

        /// <summary>
        /// After 4 seconds it shows the boosters view and points the arrow at the first booster. It
        /// needs the PvP screen still current and at least one booster, or the cast or First()
        /// throws.
        /// </summary>
        private IEnumerator Tutorial1Step99Delayed()
        {
            yield return new WaitForSeconds(4);
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.ShowBoostersView();
            var boosterView = pvpScreen.BoostersView.Boosters.Keys.First();

            MarkButton(boosterView.Widget, 45, -80, 80);
            this.ActiveStep = false;

        }

        /// <summary>
        /// Unlocks the PvP field and removes the booster arrow. The direct cast needs the PvP
        /// screen to be current.
        /// </summary>
        private void Tutorial1Step910()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_10");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.Field.IsTutorialLock = false;
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Points the arrow at the boosters' confirm button, turned 45 degrees at offset (-60, 60).
        /// </summary>
        private void Tutorial1Step911()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_11");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            MarkButton(pvpScreen.BoostersView.ConfirmButton.gameObject, 45, -60, 60);

            this.ActiveStep = false;

        }

        /// <summary>
        /// Removes the confirm-button arrow.
        /// </summary>
        private void Tutorial1Step912()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_9_12");
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Same as Tutorial0Step120, with the '_b' townhall upgrade talk. The gate clears after the
        /// new main screen's objects initialize.
        /// </summary>
        private void Tutorial1Step100()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_10_0");
            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.Hide();
            }
            _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                     {
                                                                         { "tutorialMark", "StartGame" }, 
                                                                         { "showTalkDialog", "tutorial_builder_upgrade_townhall_talk_b"},
                                                                         { "LockClickOnBuildings", true },
                                                                     }, 
                                                                     () =>
                                                                         {
                                                                             var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                             if (mainScreen != null)
                                                                             {
                                                                                 mainScreen.OnObjectsInitialized += () =>
                                                                                 {
                                                                                     ActiveStep = false;
                                                                                 };
                                                                             }
                                                                         });            
        }

        /// <summary>
        /// Same as Tutorial0Step121, but it does not check that the main screen is current.
        /// </summary>
        private void Tutorial1Step101()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_10_1");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.MarkBuilding();
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step122, with no main-screen null check; the townhall view and the
        /// conversation must exist.
        /// </summary>
        private void Tutorial1Step102()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_10_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.UnmarkBuilding();
            uiBuildingView.GetComponent<Animator>().SetTrigger("Selected");
            uiBuildingView.UiBuildingButtonsHudView.Show(uiBuildingView.CurrentCellId);
            uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.GetComponent<Animation>().Play("BuildingMenu_Attention");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("townhall_selected");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step123, with no main-screen null check.
        /// </summary>
        private void Tutorial1Step103()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_10_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.UnmarkButton();
            uiBuildingView.UiBuildingButtonsHudView.ShowUpgradeWindow();
            uiBuildingView.UiBuildingButtonsHudView.UpgradePanel.UpgradeButtonPlacer.GetComponentInChildren<UiButtonController>().MarkButton(180, 0, -40);
                
            uiBuildingView.UiBuildingButtonsHudView.Hide();

            _stateManager.Display.CurrentConversationController.CheckPassCondition("upgrade_button_clicked");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step124, and it also activates the side panel grid on the main screen.
        /// </summary>
        private void Tutorial1Step104()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_1:Step_10_4");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("window_upgrade_button_clicked");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            mainScreen.UiBuilderView.LockClickOnBuildings(false);
            _stateManager.Display.CurrentConversationController.OnDestroyAction += ShowMainScreenHelper;

            mainScreen.SidePanelGrid.gameObject.SetActive(true);

            this.ActiveStep = false;
        }

            
        /// <summary>
        /// Sets up the main screen after the tutorial. It creates the starter pack button, shows
        /// the offer, activates the extra builder view and refreshes the buy buttons of the extra
        /// builder, PvE energy and crystals views. It then repositions the right resource grid and
        /// shows the chat button. ShowRateUsDialog runs when a returned offer dialog is destroyed,
        /// or at once when no dialog came back.
        /// </summary>
        private void ShowStarterPackDialog()
            {
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            mainScreen.InitStarterPackButton();
            UiDialogController destroyCtrl = mainScreen.ShowOfferClick();
            mainScreen.ExtraBuilderView.SetActive(true);
            mainScreen.ExtraBuilderView.GetComponent<UiResourceView>().RefreshBuyButtonState();
            mainScreen.PveEnergyView.GetComponent<UiResourceView>().RefreshBuyButtonState();
            mainScreen.CrystalsView.GetComponent<UiResourceView>().RefreshBuyButtonState();
            mainScreen.RightSideResourcesGrid.Reposition();
            mainScreen.ChatButton.gameObject.SetActive(true);
            if (destroyCtrl != null)
            {
                destroyCtrl.OnDestroyedDialog += ShowRateUsDialog;
            }
            else
            {
                ShowRateUsDialog();
            }
        }

        /// <summary>
        /// Shows no dialog. When the main screen is current and its map button placer holds a
        /// UiButtonControllerAttention with an attention object, it turns that object on, but only
        /// if the player's version check for 'pvp_start_d' returns false.
        /// </summary>
        private void ShowRateUsDialog()
        {
            if (_stateManager != null)
            {
                var screen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                if (screen != null)
                {
                    var attentionBttn = screen.CurrentOrientation.MapButtonPlacer.GetComponentInChildren<UiButtonControllerAttention>();
                    if (attentionBttn != null && attentionBttn.AttentionObject != null)
                    {
                        if (!_stateManager.Player.Versions.Check("pvp_start_d"))
                        {
                            attentionBttn.AttentionObject.SetActive(true);
                }
            }
        }
            }
        }

        #endregion

        #region Tutorial 2 

        /// <summary>
        /// Comic UIComix_1 with battle 'tut_0', which also asks the comic to play the 'builder'
        /// sound. No nextScreen is given.
        /// </summary>
        private void Tutorial2Step0()
        {
            const string zoneId = "0";
            const string tutBattleId = "tut_0";
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_2:Step_0");
            this.CitizensFree = false;
            Zone zone = _stateManager.Player.PveMaps["0"].Zones[zoneId];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[zoneId];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_1"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;
            pveScreenParams["turnOffBackground"] = true;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                                                                                      { _stateManager.Display.ShowComix("UIComix_1", new Dictionary<string, object>
                                                                                                                                         {
                                                                                                                                             { "pveMap", map },
                                                                                                                                             { "zone", zone },
                                                                                                                                             { "battle", zone.Battles[tutBattleId] },
                                                                                                                                             { "battleView", zoneView.BattlesView[tutBattleId] },
                                                                                                                                             { "play_fx_sound_looped", "tutorial_waves" },
                                                                                                                                             { "play_sound", "builder" },
                                                                                                                                             { "isVignette", true }
                                                                                                                                         }, null);
                                                                                  });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Comic UIComix_2 with battle 'tut_1' of zone '0'.
        /// </summary>
        private void Tutorial2Step1()
        {
            const string zoneId = "0";
            const string tutBattleId = "tut_1";
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_2:Step_1");
            this.CitizensFree = false;
            Zone zone = _stateManager.Player.PveMaps["0"].Zones[zoneId];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[zoneId];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_2"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                                                                                      { _stateManager.Display.ShowComix("UIComix_2", new Dictionary<string, object>
                                                                                                                                         {
                                                                                                                                             { "pveMap", map },
                                                                                                                                             { "zone", zone },
                                                                                                                                             { "battle", zone.Battles[tutBattleId] },
                                                                                                                                             { "battleView", zoneView.BattlesView[tutBattleId] },
                                                                                                                                             { "play_fx_sound_looped", "tutorial_waves" },
                                                                                                                                             { "isVignette", true }
                                                                                                                                         }, null);
                                                                                  });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Ends tutorial #2: frees the citizens, opens the map unless it is current, and turns
        /// IsEnabled off. The first map talk is added only while PvE battle '0' of zone '0' has no
        /// attempts. Example: Attempts 0 opens the map with the talk; Attempts 2 opens it with an
        /// empty parameter dictionary.
        /// </summary>
        private void Tutorial2Step2()
        {
            this.CitizensFree = true;
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_2:Step_2");

            Dictionary<string, object> afterPveScreenParams = new Dictionary<string, object>(); 
            if (_stateManager.Player.PveMaps["0"].Zones["0"].Battles["0"].Attempts == 0) 
            {
                afterPveScreenParams.Add("showTalkDialog", "tutorial_global_map_talk_1_c");
            }
            if (!(_stateManager.Display.CurrentScreen is UiMapScreenView))
            {
                 _stateManager.Display.ShowScreen("UIMapScreenView", afterPveScreenParams, null);
            }

            this.ActiveStep = false;
            this.IsEnabled = false;
        }

        #endregion

        #region Tutorial 3

        /// <summary>
        /// Comic UIComix_1 with battle 'tut_d' and the 'builder' sound.
        /// </summary>
        private void Tutorial3Step0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_0");
            
            this.CitizensFree = false;
            Zone zone = _stateManager.Player.PveMaps["0"].Zones["0"];
            PveMap map = _stateManager.Player.PveMaps["0"];
            ZoneView zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones["0"];

            Dictionary<string, object> pveScreenParams = new Dictionary<string, object>();
            var iContent = _stateManager.Views.ContentsView["UIComix_1"];
            var resources = iContent.Resources;

            pveScreenParams["resources"] = resources;
            pveScreenParams["turnOffBackground"] = true;

            _stateManager.Display.ShowScreen("UITutorialScreenView", pveScreenParams, () =>
                                                                                      { _stateManager.Display.ShowComix("UIComix_1", new Dictionary<string, object>
                                                                                                                                         {
                                                                                                                                             { "pveMap", map },
                                                                                                                                             { "zone", zone },
                                                                                                                                             { "battle", zone.Battles["tut_d"] },
                                                                                                                                             { "battleView", zoneView.BattlesView["tut_d"] },
                                                                                                                                             { "play_fx_sound_looped", "tutorial_waves" },
                                                                                                                                             { "play_sound", "builder" },
                                                                                                                                             { "isVignette", true }
                                                                                                                                         }, null);
                                                                                  });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same fade hand-off as the other island starts, leading to Tutorial3Step1Main.
        /// </summary>
        private void Tutorial3Step10()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_0");
            this.CitizensFree = false;
            if (_stateManager.Display.CurrentScreen is UiPvEScreenView)
            {
                _fromPve = true;
                _stateManager.Display.Vignette.HideWithFadeVignette(Tutorial3Step1Main, 1f);
            }
            else
            {
                Tutorial3Step1Main();
            }
        }

        /// <summary>
        /// Uses the UIComix_3D resources and comic. After objects initialize it calls
        /// InitBuildingsRecoveringForPvpTutor with 10, starts the first-building scenario at step
        /// '0' and calls SetGarbage. Fade-in and vignette are added when _fromPve is set.
        /// </summary>
        private void Tutorial3Step1Main()
        {
            var screenParams = new Dictionary<string, object> { { "tutorialMark", "FirstLoad" }, { "disableMapButton", true }};

            if (_fromPve)
            {
                screenParams.Add("showWithFadeIn", true);
                screenParams.Add("isVignette", true);
            }


            var iContent = _stateManager.Views.ContentsView["UIComix_3D"];
            var resources = iContent.Resources;
            screenParams["resources"] = resources;

            _stateManager.Display.ShowScreen("UIMainScreenView", screenParams, () =>
                                                                               {
                                                                                   var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                   if (mainScreen != null)
                                                                                   {
                                                                                       mainScreen.OnObjectsInitialized += () =>
                                                                                                                          {
                                                                                                                              mainScreen.InitBuildingsRecoveringForPvpTutor(
                                                                                                                                                                            10);
                                                                                                                              mainScreen.InitScenario(
                                                                                                                                                      "tutorial_scenario_first_building");
                                                                                                                              mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                                              mainScreen.SetGarbage();
                                                                                                                          };
                                                                                   }

                                                                                   _stateManager.Display.ShowComix("UIComix_3D",
                                                                                                new Dictionary<string, object>
                                                                                                    {
                                                                                                        {
                                                                                                            "fadeOutHide", true
                                                                                                            },
                                                                                                        {
                                                                                                            "stop_fx_sound_on_close",
                                                                                                            "tutorial_waves"
                                                                                                            },
                                                                                                        { "fade_out_sound", "battle" },
                                                                                                        {
                                                                                                            "play_fx_sound_looped",
                                                                                                            "tutorial_waves"
                                                                                                            }
                                                                                                    }, null);
                                                                               });
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows 'tutorial_intro_d' and clears the gate in its callback. Citizens stay held.
        /// </summary>
        private void Tutorial3Step11()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_1");
            this.CitizensFree = false;

            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_intro_d"
                                                               }
                                                       }, null, () =>
                                                                    {
                                                                        this.ActiveStep = false;
                                                                    });
        }

        /// <summary>
        /// Activates the garbage when the main screen is current; the gate clears either way.
        /// </summary>
        private void Tutorial3Step12()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.UiBuilderView.ActivateGarbage();
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Frees the citizens and plays scenario steps '3' and '8'.
        /// </summary>
        private void Tutorial3Step13()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_3");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("8");
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step24: passes 'build_button_clicked', plays steps '7', '12' and '13',
        /// and opens the shop with the house marked.
        /// </summary>
        private void Tutorial3Step14()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_4");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                mainScreen.ScenarioPlayer.PlayStep("7");
                mainScreen.ScenarioPlayer.PlayStep("12");
                mainScreen.ScenarioPlayer.PlayStep("13");
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem",
                                                "house"
                                                },
                                            {
                                                "MarkCategory",
                                                "economics"
                                                },
                                            {
                                                "LockUnmarked",
                                                true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows 'tutorial_build_house_d' with no callbacks and frees the citizens.
        /// </summary>
        private void Tutorial3Step15()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_5");
            this.CitizensFree = true;
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_build_house_d"
                                                               }
                                                       }, 
                                                   null,
                                                   null);
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'house_placed' and plays scenario step '2' when the main screen is current.
        /// </summary>
        private void Tutorial3Step16()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_1_6");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("house_placed");
                mainScreen.ScenarioPlayer.PlayStep("2");
            }
            this.ActiveStep = false;
        }


        /// <summary>
        /// Reopens the main screen when it is missing, with the 'd' house talk at step 2, and plays
        /// scenario steps '0', '2', '3' and '8' after initialization. Citizens are held afterwards
        /// and the gate clears at once.
        /// </summary>
        private void Tutorial3Step20()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_2_0");
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", 
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" },
                                                         { "showTalkDialog", "tutorial_build_house_d" },
                                                         { "talkDialogStep", 2 },
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("0");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("3");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("8");
                                                                                                       };
                                                                }
                                                            });
            }
            this.CitizensFree = false;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same branching as Tutorial0Step40, with the 'd' house talk when the main screen has to
        /// be reopened.
        /// </summary>
        private void Tutorial3Step30()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_3_0");
            this.CitizensFree = true;
            UiMainScreenView mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", 
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" }, 
                                                         { "showTalkDialog", "tutorial_build_house_d" },
                                                         { "talkDialogStep", 2 }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("3");
                                                                                                           mainScreen.ScenarioPlayer.PlayStep("8");
                                                                                                       };
                                                                }
                                                            });
        }
            else
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }
                if (mainScreen.ScenarioPlayer)
                {
                    mainScreen.ScenarioPlayer.PlayStep("3");
                    mainScreen.ScenarioPlayer.PlayStep("4");
                }
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step41: marks the gold storage in the shop on the main screen, or
        /// reopens the main screen.
        /// </summary>
        private void Tutorial3Step31()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_3_1");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                }
                mainScreen.ScenarioPlayer.PlayStep("7");
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem", "storage_gold"
                                                },
                                            {
                                                "MarkCategory", "economics"
                                                },
                                            {
                                                "LockUnmarked", true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
        }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object> { { "tutorialMark", "StartGame" } }, null);
            }

            this.ActiveStep = false;
        }


        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial3Step32()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_3_2");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }


        /// <summary>
        /// Same as Tutorial0Step43: plays step '2', or rebuilds the screen and clears the gate
        /// after initialization.
        /// </summary>
        private void Tutorial3Step33()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_3_3");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("2");
                this.ActiveStep = false;
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     {"tutorialMark", "StartGame"},
                                                     {"disableMapButton", true}
                                                 }, () =>
                                                        {
                                                            mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                            if (mainScreen != null)
                                                            {
                                                                mainScreen.OnObjectsInitialized += () =>
                                                                                                   {
                                                                                                       mainScreen.InitScenario(
                                                                                                                               "tutorial_scenario_first_building");
                                                                                                       mainScreen.ScenarioPlayer.PlayStep("2");
                                                                                                       this.ActiveStep = false;
                                                                                                   };
                                                            }
                                                        });
            }
        }

        /// <summary>
        /// Same as Tutorial0Step50: makes sure the first-building scenario is at step '2' on the
        /// main screen.
        /// </summary>
        private void Tutorial3Step40()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_4_0");
            this.CitizensFree = true;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                {
                    {"tutorialMark", "StartGame"},
                    {"disableMapButton", true}
                }, () =>
                {
                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                    if (mainScreen != null)
                    {
                        mainScreen.OnObjectsInitialized += () =>
                                                           {
                                                               mainScreen.InitScenario("tutorial_scenario_first_building");
                                                               mainScreen.ScenarioPlayer.PlayStep("2");
                                                               this.ActiveStep = false;
                                                           };
                }
            });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial3Step41()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_4_1");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// Collect-resource part; citizens are held. Main screen missing: reopen it and, after
        /// initialization, restart the scenario, drop a head step whose condition is
        /// 'animate_res_tooltip' and queue one whose condition is 'resource_collected'. Main screen
        /// present: pass 'construction_speed_up' if a conversation is open, attach the resources
        /// helper to the first UIRoot and show 'tutorial_collect_resource_d' when the helper
        /// closes.
        /// </summary>
        private void Tutorial3Step50()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_0");
            this.CitizensFree = false;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView",
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" },
                                                         { "disableMapButton", true }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           SkipAndPassCondition(
                                                                                                                                "animate_res_tooltip");
                                                                                                           SkipCondition(
                                                                                                                         "resource_collected");
                                                                                                           // The gate clears after the SkipCondition call; the
                                                                                                           // step queued there waits at its timer until then.
                                                                                                           ActiveStep = false;
                                                                                                       };
                                                                }
                                                            });
            }
            else
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }

                _stateManager.Display.LoadPrefab("tutorial_fullscreen_helper_resources", false, (obj => {
                    GameObject go = NGUITools.AddChild(UIRoot.list[0].gameObject, obj as GameObject);
                    go.GetComponent<UiTutorialFullscreenHelper>().OnCloseAction =
                        () =>
                        {
                            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                                        {
                                                                                            {"conversationId", "tutorial_collect_resource_d"}
                                                                                        },
                                                                     null,
                                                                     null);
                        };
                }));

                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and plays the attention clip on the coop tooltip.
        /// </summary>
        private void Tutorial3Step51()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_1");
            this.CitizensFree = true;

            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Attention");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Plays the default clip on the coop tooltip and hides it. With a conversation open it
        /// passes 'resource_collected' and clears the gate. Otherwise it shows
        /// 'tutorial_collect_resource_d' from startId 3 and clears the gate in that talk's
        /// callback.
        /// </summary>
        private void Tutorial3Step52()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_2");
            AnimateResTooltip("chicken_coop", "UiBuildingResourceTooltipView_Default", false);

            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("resource_collected");
                this.ActiveStep = false;
            }
            else
            {
            _stateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>
                                                                          {
                                                                              {
                                                                                  "conversationId",
                                                                                  "tutorial_collect_resource_d"
                                                                                  },
                                                                              { "startId", 3 }
                                                                          },
                                                 null, () =>
                                                        {
                                                            this.ActiveStep = false;
                                                        });
            }
        }


        /// <summary>
        /// Plays scenario steps '3' and '4' on the main screen.
        /// </summary>
        private void Tutorial3Step53()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.ScenarioPlayer.PlayStep("3");
                mainScreen.ScenarioPlayer.PlayStep("4");
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'build_button_clicked' on the current conversation, which must exist. Then it
        /// opens the shop with the watch tower marked in defence and plays scenario step '7'.
        /// </summary>
        private void Tutorial3Step54()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_4");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                var markingParams = new Dictionary<string, object>
                                        {
                                            {
                                                "MarkItem",
                                                "watch_tower"
                                                },
                                            {
                                                "MarkCategory",
                                                "defence"
                                                },
                                            {
                                                "LockUnmarked",
                                                true
                                                }
                                        };
                mainScreen.ShowShop(markingParams);
                mainScreen.ScenarioPlayer.PlayStep("7");
            }
                
            this.ActiveStep = false;
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial3Step55()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_5");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Shows the 'd' PvP preparation talk with no callbacks and frees the citizens.
        /// </summary>
        private void Tutorial3Step56()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_6");
            _stateManager.Display.ShowConversation("UIConversations", 
                                                   new Dictionary<string, object>
                                                       {
                                                           {
                                                               "conversationId", "tutorial_talk_pvp_preparation_d"
                                                               }
                                                       }, 
                                                   null,
                                                   null);
            this.CitizensFree = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'watchtower_placed' and starts the 0.5-second construction hint on the main
        /// screen.
        /// </summary>
        private void Tutorial3Step57()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_5_7");
            this.CitizensFree = true;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("watchtower_placed");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                mainScreen.StartCoroutine(ShowUpgrAccelHint());
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// When the main screen is missing it rebuilds it at scenario step '0', starts the
        /// construction hint and resumes the 'd' PvP talk from startId 1; that talk's callback
        /// clears the gate. Otherwise the gate clears at once.
        /// </summary>
        private void Tutorial3Step60()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_6_0");
            this.CitizensFree = true;
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen == null)
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                         {
                                                                             {"tutorialMark", "StartGame"},
                                                                             {"disableMapButton", true}
                                                                         }, () =>
                                                                                {
                                                                                    mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                                    if (mainScreen != null)
                                                                                    {
                                                                                        mainScreen.OnObjectsInitialized += () =>
                                                                                                                           {
                                                                                                                               mainScreen.InitScenario(
                                                                                                                                                       "tutorial_scenario_first_building");
                                                                                                                               mainScreen.ScenarioPlayer.PlayStep(
                                                                                                                                                                  "0");
                                                                                                                               mainScreen.StartCoroutine(
                                                                                                                                                         ShowUpgrAccelHint());
                                                                                                                               _stateManager.Display.ShowConversation("UIConversations",
                                                                                                                                                                        new Dictionary
                                                                                                                                                                            <string, object> {
                                                                                                                                                                                {
                                                                                                                                                                                    "conversationId", "tutorial_talk_pvp_preparation_d"
                                                                                                                                                                                    },
                                                                                                                                                                                {
                                                                                                                                                                                    "startId", 1
                                                                                                                                                                                    }
                                                                                                                                                                            },
                                                                                                                                                                        null,
                                                                                                                                                                        () =>
                                                                                                                                                                            {
                                                                                                                                                                                ActiveStep = false;
                                                                                                                                                                            }); // END Conversation
                                                                                                                           };
                                                                                    }
                                                                                });
            }
            else
            {
                this.ActiveStep = false;
            }
        }

        /// <summary>
        /// Frees the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial3Step61()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_6_1");
            this.CitizensFree = true;

            this.ActiveStep = false;
        }

        /// <summary>
        /// On the main screen it passes 'construction_speed_up' if a conversation is open.
        /// Otherwise it reopens the screen and resumes the 'd' PvP talk from startId 2 after
        /// initialization. The gate is also cleared at the end on every path, so on the reopen path
        /// it clears before the talk's callback.
        /// </summary>
        private void Tutorial3Step70()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_0");
            this.CitizensFree = true;

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreen != null)
            {
                if (_stateManager.Display.CurrentConversationController != null)
                {
                    _stateManager.Display.CurrentConversationController.CheckPassCondition("construction_speed_up");
                }

                this.ActiveStep = false;
            }
            else
            {
                _stateManager.Display.ShowScreen("UIMainScreenView", 
                                                 new Dictionary<string, object>
                                                     {
                                                         { "tutorialMark", "StartGame" },
                                                         { "disableMapButton", true }
                                                     }, () =>
                                                            {
                                                                mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                if (mainScreen != null)
                                                                {
                                                                    mainScreen.OnObjectsInitialized += () =>
                                                                                                       {
                                                                                                           mainScreen.InitScenario(
                                                                                                                                   "tutorial_scenario_first_building");
                                                                                                           _stateManager.Display.ShowConversation(
                                                                                                                                                "UIConversations",
                                                                                                                                                new Dictionary
                                                                                                                                                    <string, object> {
                                                                                                                                                        {
                                                                                                                                                            "conversationId", "tutorial_talk_pvp_preparation_d"
                                                                                                                                                            },
                                                                                                                                                        {
                                                                                                                                                            "startId", 2
                                                                                                                                                            }
                                                                                                                                                    },
                                                                                                                                                null,
                                                                                                                                                () =>
                                                                                                                                                    {
                                                                                                                                                        ActiveStep = false;
                                                                                                                                                    });
                                                                                                       };
                                                                }
                                                            });
            }

            this.ActiveStep = false;
        }

        /// <summary>
        /// Plays scenario steps '14' and '16'. The main screen must be current, since it is used
        /// without a null check.
        /// </summary>
        private void Tutorial3Step71()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_1");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;

            mainScreen.ScenarioPlayer.PlayStep("14");
            mainScreen.ScenarioPlayer.PlayStep("16");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Opens the tutorial tavern, keeps its controller, passes 'pvp_button_clicked' and plays
        /// main-screen scenario step '17'.
        /// </summary>
        private void Tutorial3Step72()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_2");
            _tavernController = _stateManager.Display.ShowDialog(
                "UITavern",
                new Dictionary<string, object>
                    {
                        { "is_tutorial", true }
                    }, null) as UiTavernController;

            _stateManager.Display.CurrentConversationController.CheckPassCondition("pvp_button_clicked");

            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            mainScreen.ScenarioPlayer.PlayStep("17");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Marks tavern hero '0' now, or once the tavern initializes, and clears the gate at that
        /// same moment.
        /// </summary>
        private void Tutorial3Step73()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_3");
            if (_tavernController.Inited)
            {
                _tavernController.GetHeroController("0").Button.MarkButton(-90, 120, 0);
                this.ActiveStep = false;
            }
            else
            {
                _tavernController.OnObjectsInitialized += () =>
                                                          {
                                                              _tavernController.GetHeroController("0").Button.MarkButton(
                                                                                                                       -90, 120, 0);
                                                              this.ActiveStep = false;
                                                          };
            }
        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial3Step74()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_4");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Passes 'tavern_find_op_button_pressed' and leaves ActiveStep set, as Tutorial0Step115
        /// does.
        /// </summary>
        private void Tutorial3Step75()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_5");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("tavern_find_op_button_pressed");
        }

        /// <summary>
        /// Starts Tutorial3Step76Delayed on the first UIRoot; the coroutine clears the gate.
        /// </summary>
        private void Tutorial3Step76()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_6");
            UIRoot.list[0].StartCoroutine(Tutorial3Step76Delayed());
        }

        /// <summary>
        /// Waits 1 second. If the PvP screen is then current, it plays scenario step '9' and marks
        /// the start button. The gate clears either way.
        /// </summary>
        private IEnumerator Tutorial3Step76Delayed()
        {
            yield return new WaitForSeconds(1);
            var pvpScreen = _stateManager.Display.CurrentScreen as UiPvPScreenView;
            if (pvpScreen != null)
            {
                if (pvpScreen.ScenarioPlayer != null)
                {
                    pvpScreen.ScenarioPlayer.PlayStep("9");
                }

                var startButton = pvpScreen.CurrentOrientation.StartButtonPlacer.GetComponentInChildren<UiButtonController>();

                if (startButton != null)
                {
                    startButton.MarkButton(0, 0, 40);
                }
            }
            this.ActiveStep = false;
        }

        /// <summary>
        /// Needs the PvP screen to be current. It passes 'start_battle_button_clicked', starts the
        /// game and locks the field until Tutorial3Step79.
        /// </summary>
        private void Tutorial3Step77()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_7");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            _stateManager.Display.CurrentConversationController.CheckPassCondition("start_battle_button_clicked");
            pvpScreen.StartGame();
            pvpScreen.Field.IsTutorialLock = true;
            this.ActiveStep = false;
        }

        /// <summary>
        /// Starts the 4-second booster coroutine; the gate clears when it finishes.
        /// </summary>
        private void Tutorial3Step78()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_8");
            UIRoot.list[0].StartCoroutine(Tutorial3Step78Delayed());
        }

        /// <summary>
        /// After 4 seconds it shows the boosters and points the arrow at the first booster's
        /// widget, turned 45 degrees at offset (-80, 80).
        /// </summary>
        private IEnumerator Tutorial3Step78Delayed()
        {
            yield return new WaitForSeconds(4);
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.ShowBoostersView();
            var boosterView = pvpScreen.BoostersView.Boosters.Keys.First();
            MarkButton(boosterView.Widget, 45, -80, 80);
            this.ActiveStep = false;
        }

        /// <summary>
        /// Unlocks the PvP field and removes the booster arrow.
        /// </summary>
        private void Tutorial3Step79()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_9");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            pvpScreen.Field.IsTutorialLock = false;
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Points the arrow at the boosters' confirm button, turned 45 degrees at offset (-60, 60).
        /// </summary>
        private void Tutorial3Step710()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_10");
            var pvpScreen = (UiPvPScreenView)_stateManager.Display.CurrentScreen;
            MarkButton(pvpScreen.BoostersView.ConfirmButton.gameObject, 45, -60, 60);

            this.ActiveStep = false;

        }

        /// <summary>
        /// Removes the confirm-button arrow.
        /// </summary>
        private void Tutorial3Step711()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_7_11");
            UnmarkButton();
            this.ActiveStep = false;

        }

        /// <summary>
        /// Only sends the analytics event and clears the gate.
        /// </summary>
        private void Tutorial3Step80()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_8_0");
            this.ActiveStep = false;
        }


    /// <summary>
    /// Same as Tutorial0Step120, with the 'd' townhall upgrade talk. The gate clears after the new
    /// main screen's objects initialize.
    /// </summary>
    private void Tutorial3Step90()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_9_0");
            if (_stateManager.Display.CurrentConversationController != null)
            {
                _stateManager.Display.CurrentConversationController.Hide();
            }
            _stateManager.Display.ShowScreen("UIMainScreenView", new Dictionary<string, object>
                                                                     {
                                                                         { "tutorialMark", "StartGame" }, 
                                                                         { "showTalkDialog", "tutorial_builder_upgrade_townhall_talk_d"},
                                                                         { "LockClickOnBuildings", true },
                                                                     }, 
                                                                     () =>
                                                                         {
                                                                             var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                                                                             if (mainScreen != null)
                                                                             {
                                                                                 mainScreen.OnObjectsInitialized += () =>
                                                                                                                    {
                                                                                                                        ActiveStep = false;
                                                                                                                    };
                                                                             }
                                                                         });            
        }

        /// <summary>
        /// Marks the townhall. The main screen and the townhall view are used without null checks.
        /// </summary>
        private void Tutorial3Step91()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_9_1");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.MarkBuilding();
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same townhall selection as Tutorial0Step122, with no main-screen null check.
        /// </summary>
        private void Tutorial3Step92()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_9_2");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.UnmarkBuilding();
            uiBuildingView.GetComponent<Animator>().SetTrigger("Selected");
            uiBuildingView.UiBuildingButtonsHudView.Show(uiBuildingView.CurrentCellId);
            uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.GetComponent<Animation>().Play("BuildingMenu_Attention");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("townhall_selected");
            this.ActiveStep = false;
        }

        /// <summary>
        /// Same upgrade-window steps as Tutorial0Step123, with no main-screen null check.
        /// </summary>
        private void Tutorial3Step93()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_9_3");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            var uiBuildingView = mainScreen.UiBuilderView.GetBuildingViewByTemplateId("townhall");
            uiBuildingView.UiBuildingButtonsHudView.UpgradeButton.UnmarkButton();
            uiBuildingView.UiBuildingButtonsHudView.ShowUpgradeWindow();
            uiBuildingView.UiBuildingButtonsHudView.UpgradePanel.UpgradeButtonPlacer.GetComponentInChildren<UiButtonController>().MarkButton(180, 0, -40);
                
            uiBuildingView.UiBuildingButtonsHudView.Hide();

            _stateManager.Display.CurrentConversationController.CheckPassCondition("upgrade_button_clicked");

            this.ActiveStep = false;
        }

        /// <summary>
        /// Same as Tutorial0Step124: unlocks building clicks and shows the main-screen helper when
        /// the conversation is destroyed.
        /// </summary>
        private void Tutorial3Step94()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_3:Step_9_4");
            _stateManager.Display.CurrentConversationController.CheckPassCondition("window_upgrade_button_clicked");
            var mainScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            mainScreen.UiBuilderView.LockClickOnBuildings(false);
            _stateManager.Display.CurrentConversationController.OnDestroyAction += ShowMainScreenHelper;

            this.ActiveStep = false;
        }

        #endregion

        #region Tutorial #5

        /// <summary>
        /// Opens the PvE screen directly on battle '0' of map '0', zone '0', with no tutorial
        /// screen or comic first, and holds the citizens.
        /// </summary>
        private void Tutorial5Step0_0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_4:Step_0_0");

            CitizensFree = false;
            var zone = _stateManager.Player.PveMaps["0"].Zones["0"];
            var map = _stateManager.Player.PveMaps["0"];
            var zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones["0"];

            _stateManager.Display.ShowScreen("UIPvEScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     { "pveMap", map },
                                                     { "zone", zone },
                                                     { "battle", zone.Battles["0"] },
                                                     { "battleView", zoneView.BattlesView["0"] }
                                                 }, null);
            ActiveStep = false;
        }

        /// <summary>
        /// Animates task selection on the PvE screen when it is current. With another screen it
        /// only clears the gate.
        /// </summary>
        private void Tutorial5Step0_1()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_4:Step_0_1");

            CitizensFree = false;

            var pveScreen = _stateManager.Display.CurrentScreen as UiPvEScreenView;
            if (pveScreen != null)
            {
                pveScreen.AnimateSelectTasks();
            }
                
            ActiveStep = false;
        }

        /// <summary>
        /// Opens the map with the home button disabled, map markers and the map collider locked,
        /// and the first PvE start talk.
        /// </summary>
        private void Tutorial5Step1_0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_1_0");

            CitizensFree = false;

            _stateManager.Display.ShowScreen("UIMapScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     { "disableHomeButton", true }, 
                                                     { "showTalkDialog", "tutorial_pve_start_a_step_1" },
                                                     { "lockMapMarkers",true },
                                                     { "lockMapCollider", true }
                                                 }, null);
            ActiveStep = false;
        }

        /// <summary>
        /// Holds the citizens and clears the gate; no UI change.
        /// </summary>
        private void Tutorial5Step1_1()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_1_1");

            CitizensFree = false;
            ActiveStep = false;
        }

        /// <summary>
        /// Passes 'click_map_building'; a conversation must be open, because the controller is not
        /// null-checked.
        /// </summary>
        private void Tutorial5Step1_2()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_1_2");

            CitizensFree = false;

            _stateManager.Display.CurrentConversationController.CheckPassCondition("click_map_building");
            ActiveStep = false;
        }


        /// <summary>
        /// With no current screen, it makes the 'tutorial_start_pve_a_complete' action directly,
        /// without the requirement and price checks the timer callbacks use, and opens the map.
        /// Otherwise it passes 'build_button_clicked' on the conversation, which must exist, and
        /// enables the map marker when the map is current.
        /// </summary>
        private void Tutorial5Step2_0()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_2_0");

            CitizensFree = false;

            if (_stateManager.Display.CurrentScreen == null)
            {
                _stateManager.Player.Actions["tutorial_start_pve_a_complete"].Make();

                _stateManager.Display.ShowScreen("UIMapScreenView",
                                             new Dictionary<string, object>
                                                 {
                                                     { "disableHomeButton", true }
                                                 }, null);
            }
            else
            {
                _stateManager.Display.CurrentConversationController.CheckPassCondition("build_button_clicked");
                var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
                if (mapScreen != null)
                {
                    mapScreen.EnableMapMarker(true);
                }
            }

            ActiveStep = false;
        }

        /// <summary>
        /// Shows the level-up on the map screen when it is current.
        /// </summary>
        private void Tutorial5Step2_1()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_2_1");
            CitizensFree = false;

            var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
            if (mapScreen != null)
            {
                mapScreen.ShowLevelUp();
            }
            ActiveStep = false;
        }

        /// <summary>
        /// Scrolls the map right when the map screen is current.
        /// </summary>
        private void Tutorial5Step2_2()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_2_2");
            CitizensFree = false;

            var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
            if (mapScreen != null)
            {
                mapScreen.ScrollMapRight();
            }
            ActiveStep = false;
        }

        /// <summary>
        /// Scrolls the map back left when it is current, then makes the
        /// 'tutorial_start_pve_a_complete' action, again without requirement or price checks.
        /// Finally it clears the gate and turns IsEnabled off.
        /// </summary>
        private void Tutorial5Step2_3()
        {
            GameAnalyticsManager.SendDesignEvent("Tutorials:Tutorial_5:Step_2_3");
            CitizensFree = false;

            var mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
            if (mapScreen != null)
            {
                mapScreen.ScrollMapLeft();
            }

            _stateManager.Player.Actions["tutorial_start_pve_a_complete"].Make();

            ActiveStep = false;
            this.IsEnabled = false;
        }

        #endregion

        #endregion
    }
}
