/*
 * Groups the typed repositories for textures, custom objects and shared custom materials, and
 * wraps the raw node that holds all repository data so sections can be read by key.
 */
using assets.framework.core.repositories;
using Assets.game.bundles.composite;
using Assets.game.bundles.simple;

namespace Assets.game.bundles.repositories
{
    public class Repositories
    {
        #region construct

        public Repositories(RawNode allRepositories)
        {
            _allRepositories = allRepositories;
        }

        #endregion

        #region public properties

        public Repository<TextureResource> Textures
        {
            get;
            private set;
        }

        public Repository<CustomObject> CustomObjects
        {
            get;
            private set;
        }

        public Repository<CustomMaterial> SharedCustomMaterials
        {
            get;
            private set;
        }
        #endregion

        #region private readonly fields
        private readonly RawNode _allRepositories;
        #endregion

        #region public methods

        public RawNode Get(string key)
        {
            // Passes '/' as the separator argument together with the key.
            return _allRepositories.GetNode(key, '/');
        }
        #endregion


        public bool IsEmpty()
        {
            // Compares the stored node with RawNode.emptyNode using ==.
            return _allRepositories == RawNode.emptyNode;
        }
    }
}
