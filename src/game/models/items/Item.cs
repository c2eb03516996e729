/*
 * Holds an item description, read from a raw data node for a given user, on top of the ModelView
 * base. Any missing key falls back to an empty string or 0.
 */
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Assets.game.modelsView;

namespace Assets.game.models.items
{
    public class Item : ModelView
    {
        public string BuildingId;
        public string ItemType;
        public int Value;
        public string Prefab;
        public string Name;
        public IRequirement Requirement;

        public Item(RawNode descrNode, IUser user)
            : base(descrNode, user)
        {
            BuildingId = descrNode.GetString("id", string.Empty);

            ItemType = descrNode.GetString("type", string.Empty);
            Value = descrNode.GetInt("value", 0);
            Prefab = descrNode.GetString("prefab", string.Empty);
            Name = descrNode.GetString("name", string.Empty);

            // The requirement is built by the shared factory from the "requirement" child node,
            // using the same user.
            Requirement = FactoryManager.Instance.Build<Requirement>(descrNode.GetNode("requirement", '/'), user);
        }
    }
}
