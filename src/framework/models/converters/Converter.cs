/*
 * Base converter that turns an amount of one thing into another. Initialization builds a
 * PriceBuilder from the "price" node and a SetAmountReward from "reward". Make pays the price for
 * a source amount, sets that same amount on the reward, awards it and raises made with
 * ConverterParams. Subclasses decide through Check whether a conversion is allowed and through
 * Source how much to convert. Here Check returns true and Source throws.
 */
using System;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.actions;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.quests;
using assets.framework.models.rewards;
using assets.framework.models.users;
using UnityEngine;

namespace Assets.framework.models.converters
{
    public class Converter : LazyModel
    {
        public readonly ActionEvent ActionEvent;

        #region Constructors

        public Converter(string id, RawNode descrNode, RawNode initNode, ActionEvent actionEvent, IUser user)
            : base(id, descrNode, initNode, actionEvent, user)
        {
            ActionEvent = actionEvent;
        }

        #endregion

        #region Builders

        public virtual PriceBuilder Price { get; private set; }

        public virtual SetAmountReward Reward { get; private set; }

        #endregion

        #region Public methods

        public virtual void Make(int source)
        {
            // Paying comes before awarding, and SetAmount must precede Award so the reward uses
            // this call's source.
            Price.Pay(source);
            Reward.SetAmount(source);
            Reward.Award();

            Event.Call(ActionEvent.made, this, new ConverterParams(source), _user);
        }

        public override void Initialization()
        {
            Price = new PriceBuilder(_descrNode.GetNode("price"), _user);
            Reward = FactoryManager.Instance.Build<SetAmountReward>(_descrNode.GetNode("reward", '/'), _user);
        }

        #endregion

        public virtual bool Check()
        {
            return true;
        }

        public virtual int Source()
        {
            throw new Exception("Source for base converter must be defined by user code!");
        }
    }
}
