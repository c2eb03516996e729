/*
 * Collection of quests whose PublicFactory turns each key and its nodes into a Quest.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests
{
	public class Quests : LazyModels<Quest>
	{
		public QuestEvent QuestEvent;
		public Quests(string id, RawNode descrNode, RawNode initNode, QuestEvent questEvent, IUser user) : base(id, descrNode, initNode, questEvent, user)
		{
			this.QuestEvent = questEvent;
		}

		/// <summary>
		/// Quest casts the given modelEvent to QuestEvent, so the event passed here must be one.
		/// </summary>
		public override Quest PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			return new Quest(key, descrNode, initNode, modelEvent, user);
		}
	}
}
