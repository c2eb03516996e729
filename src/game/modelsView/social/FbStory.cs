/*
 * Reads a story's action id and object type, plus a string-to-string map copied from the child
 * entries of the "objects_id" node.
 */
using assets.framework.core.repositories;
using System.Collections.Generic;

namespace Assets.game.modelsView.social
{
    public class FbStory : ModelView
    {
        public string ActionId { get; private set; }
        public string ObjectType { get; private set; }
        public Dictionary<string, string> ObjectsId { get; private set; }

        public FbStory(RawNode node) : base(node)
        {
            ActionId = node.GetString("action_id", string.Empty);
            ObjectType = node.GetString("object_type", string.Empty);
            ObjectsId = new Dictionary<string, string>();
            var childNodes = node.GetNode("objects_id", '/').Dictionary;
            foreach (var childNode in childNodes)
            {
                // The cast uses as, so a child value that is not a string is stored as null
                // instead of throwing; keys are copied unchanged.
                ObjectsId[childNode.Key] = childNode.Value as string;
            }
        }
    }
}
