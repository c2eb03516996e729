/*
 * Builds game resources on demand and caches them by key: the indexer returns a cached instance or
 * calls Factory, which hands the key's description node and the shared repositories to the
 * supplied delegate. The description lists everything that can be built, while _items holds only
 * what has been built, so Exist and Count read the description and Remove and Clear only drop
 * cached instances.
 */
using assets.framework.core.repositories;

namespace Assets.game.bundles.repositories {
  public class Repository<TValue> where TValue : GameResource {
    private readonly Repositories _repositories;
    private readonly RawNode _descriptionNode;
    private readonly System.Func<RawNode, Repositories, TValue> _factory;
    protected System.Collections.Generic.Dictionary<string, TValue> _items = new System.Collections.Generic.Dictionary<string, TValue>();

    public Repository(RawNode descriptionNode, Repositories repositories, System.Func<RawNode, Repositories, TValue> factory) {
      _descriptionNode = descriptionNode;
      _repositories = repositories;
      _factory = factory;
    }

    public TValue this[string key] {
      get {
        TValue value;
        if (_items.TryGetValue(key, out value)) {
          return value;
        }

        // A miss builds the resource once and stores it, so later reads of the same key return
        // this instance until Remove or Clear drops it.
        value = Factory(key);
        _items.Add(key, value);
        return value;
      }
    }

    /* нод с параметрами ресурса в репозитории */
    public RawNode GetNode(string key) {
      return _descriptionNode.GetNode(key, '/');
    }

    /* удаляет ресурс из кэша репозитории */
    public void Remove(string key) {
      _items.Remove(key);
    }

    /* проверяет содержится ли в репозитории ID ресурса */
    public bool Exist(string key) {
      return _descriptionNode.CheckKey(key);
    }

    public int Count() {
      return _descriptionNode.Dictionary.Count;
    }

    /* очищает кэш ресурсов репозитория */
    public void Clear() {
      _items.Clear();
    }

    protected TValue Factory(string key) {
      RawNode node = _descriptionNode.GetNode(key, '/');
      // An unknown key throws here, before anything is cached, so a missing entry is never stored
      // in _items.
      if (!node.IsInit()) {
        throw new System.Exception("Словарь не содержит ноды " + key);
      }

      TValue resource = _factory(node, _repositories);
      // Id is set only after the delegate returns, so a resource's constructor cannot read it.
      resource.Id = key;
      return resource;
    }
  }
}
