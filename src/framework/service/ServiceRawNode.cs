/*
 * RawNode whose AddNode only inserts new keys; if a key is already present, it keeps its first
 * value and the new one is silently dropped.
 */
namespace assets.framework.service
{
    using assets.framework.core.repositories;

    public class ServiceRawNode : RawNode
    {
        public ServiceRawNode(params object[] args) : base(args) { }

        public void AddNode(string key, object obj)
        {
            if (!Dictionary.ContainsKey(key))
            {
                Dictionary.Add(key, obj);
            }
        }
    }
}
