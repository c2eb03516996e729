/*
 * Builds a Unity Material from a shader name and typed parameters read from raw data. Each
 * parameter's type comes from matching its name against the name lists registered through Setup.
 * Loading requests every referenced texture from the texture repository and registers each one
 * with the progress checker, whose completion callback creates the material and marks the resource
 * complete. Unloading releases the same textures, and the final unload removes a shared material
 * from its repository and destroys the material.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using Assets.game.bundles.simple;
using game;
using UnityEngine;

namespace Assets.game.bundles.composite
{
    public class CustomMaterial : CompositeResource
    {
        #region local classes

        /// <summary>
        /// One shader parameter parsed from a node with "name" and "value"; only the properties
        /// that match ParamType are filled.
        /// </summary>
        internal class MaterialParam
        {
            public string name;

            public MaterialParam( RawNode rawNode )
            {
                name = rawNode.GetString( "name" );
                ParamType = ShaderParamType.None;
                // Categories are tried in the order texture, color, value, Vector4, so a name
                // listed in several takes the first; a name listed in none throws.
                if( CheckName( name, ShaderParamType.Texture ) )
                {
                    // An empty texture id is kept here, and Create and GetTextures then skip the
                    // parameter.
                    TextureId = rawNode.GetString( "value" );
                    ParamType = ShaderParamType.Texture;
                    // Tiling (1,1) and offset (0,0) apply unless the node gives "tiling" or
                    // "offset" objects with x and y.
                    Tiling = Vector2.one;
                    Offset = Vector2.zero;
                    if( rawNode.CheckKey( "tiling" ) )
                        Tiling = ToVector2( rawNode.GetNode( "tiling" ) );
                    if( rawNode.CheckKey( "offset" ) )
                        Offset = ToVector2( rawNode.GetNode( "offset" ) );
                }

                else 
                    if( CheckName( name, ShaderParamType.Color ) )
                    {
                        Color = ColorHelper.GetColor( rawNode.GetString( "value" ) );
                        ParamType = ShaderParamType.Color;
                    }
                else 
                    if( CheckName( name, ShaderParamType.Value ) )
                    {
                        Value = rawNode.GetFloat( "value" );
                        ParamType = ShaderParamType.Value;
                    }
                else  
                    if( CheckName( name, ShaderParamType.Vector4 ) )
                    {
                        Vector4 = ToVector4( rawNode.GetNode( "value" ) );
                        ParamType = ShaderParamType.Vector4;
                    }
                else 
                    throw new Exception( "Параметр [" + name + "] не найден в CustomMaterial" );
            }

            public ShaderParamType ParamType
            {
                get;
                private set;
            }

            public string TextureId
            {
                get;
                private set;
            }

            public float Value
            {
                get;
                private set;
            }

            public Color Color
            {
                get;
                private set;
            }

            public Vector2 Tiling
            {
                get;
                private set;
            }

            public Vector2 Offset
            {
                get;
                private set;
            }
            public Vector4 Vector4
            {
                get;
                private set;
            }

            static public Vector2 ToVector2( RawNode rawNode )
            {
                return new Vector2( rawNode.GetFloat( "x" ), rawNode.GetFloat( "y" ) );
            }

            /// <summary>
            /// Reads x, y, z and w from the node.
            /// </summary>
            static public Vector4 ToVector4(RawNode rawNode)
            {
                return new Vector4(rawNode.GetFloat("x"), rawNode.GetFloat("y"), rawNode.GetFloat("z"), rawNode.GetFloat("w"));
            }
        }

        /// <summary>
        /// None is only the starting value in MaterialParam: every parameter that is constructed
        /// ends as one of the other four, or construction throws.
        /// </summary>
        public enum ShaderParamType
        {
            // ReSharper disable once UnusedMember.Global
            Color,
            Texture,
            Value,
            Vector4,
            None
        }
        #endregion
        #region private static fields

        /// <summary>
        /// Filled only by Setup. CheckName indexes it directly, so Setup must run before any
        /// material is parsed or KeyNotFoundException follows.
        /// </summary>
        private static readonly Dictionary<ShaderParamType, string[]> _shaderValueNames = new Dictionary<ShaderParamType, string[]>();

        #endregion

        #region public static methods
		// ReSharper disable once UnusedMember.Global
        static public void Setup( RawNode shaderSettings )
        {
            // Dictionary.Add throws if a key is added twice, so Setup can run only once.
            _shaderValueNames.Add( ShaderParamType.Texture, shaderSettings.GetStringArray( "textures" ) );
            _shaderValueNames.Add( ShaderParamType.Color,   shaderSettings.GetStringArray( "colors" ) );
            _shaderValueNames.Add( ShaderParamType.Value,   shaderSettings.GetStringArray( "values" ) );
            _shaderValueNames.Add( ShaderParamType.Vector4, shaderSettings.GetStringArray("vector4") ); 
        }
        #endregion

        #region private fields
        private string _shaderName;
        #endregion

        #region private readonly fields
        private readonly List<MaterialParam> _params = new List<MaterialParam>();
        #endregion

        #region construct
        public CustomMaterial( RawNode rawNode, Repositories repositories, bool local ) : base(rawNode, repositories)
        {
            Local = local;
            Init( rawNode );
        }
        #endregion

        #region public properties
        public Material Material
        {
            get;
            private set;
        }
        /// <summary>
        /// не добавляется в Repositories
        /// не является общим для нескольких объектов
        /// имеет общий бандл для текстур, но свой материал
        /// </summary>
        public bool Local
        {
            get;
            private set;
        }
        #endregion

        #region private methods (static)
        private static bool CheckName( string name, ShaderParamType shaderParamType )
        {
            // Linear search of the configured names for this type, using exact, case-sensitive
            // comparison.
            string[] shaderValueNames = _shaderValueNames[ shaderParamType ];
            if (shaderValueNames.Length == 0)
                return false;
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach ( string shaderName in shaderValueNames )
            {
                if ( name == shaderName )
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region initialization

        private void Init( RawNode rawNode )
        {
            // Clearing first keeps a repeated call from duplicating parameters.
            _params.Clear();
            // ReSharper disable once PossibleNullReferenceException
            _shaderName = rawNode.GetString( "shader" );

            // Every element of the "params" array becomes a MaterialParam, so one unknown name
            // stops the whole construction with that parameter's exception.
            RawNode paramsNode = rawNode.GetNode( "params" );
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach ( object obj in paramsNode.Array )
            {
                _params.Add( new MaterialParam( new RawNode( obj ) ) );
            }

            // The material is built only on completion, after the textures registered in
            // OnLoadWWW, because Create reads them from the repository.
            _progressChecker.OnCompleteEvent = () =>
            {
                Create();
                IsComplete = true;
            };
        }

        #endregion

        /// <summary>
        /// создать материал по шейдеру и параметрам
        /// </summary>
        public void Create()
        {
            // Create runs only once; a later call keeps the first material with its parameter
            // values.
            if (Material != null)
            {
                // материал уже создан
                return;
            }

            // Looks the shader up by name.
            Material = new Material( Shader.Find( _shaderName ) );

            foreach ( MaterialParam materialParam in _params )
            {
                switch ( materialParam.ParamType )
                {
                    case ShaderParamType.Color:
                        Material.SetColor( materialParam.name, materialParam.Color );

                        break;
                    case ShaderParamType.Texture:
                        if ( !string.IsNullOrEmpty( materialParam.TextureId ) )
                        {
                            TextureResource textureResource = _repositories.Textures[materialParam.TextureId];
                            // TextureType 0 assigns Texture and 1 assigns TextureCube. Any other
                            // value leaves the slot unset, but scale and offset are still applied.
                            switch ( textureResource.TextureType )
                            {
                                case 0:
                                    Material.SetTexture( materialParam.name, textureResource.Texture );
                                    break;
                                case 1:
                                    Material.SetTexture( materialParam.name, textureResource.TextureCube );
                                    break;
                            }
                            Material.SetTextureScale( materialParam.name, materialParam.Tiling );
                            Material.SetTextureOffset( materialParam.name, materialParam.Offset );
                        }

                        break;
                    case ShaderParamType.Value:
                        Material.SetFloat( materialParam.name, materialParam.Value );

                        break;
                    case ShaderParamType.Vector4:
                        Material.SetVector( materialParam.name, materialParam.Vector4 );

                        break;
                }
            }
        }

        /// <summary>
        /// Returns a separate Material copied from the built one, so Create must have run first.
        /// </summary>
        public Material GetCopy()
        {
            return new Material( Material );
        }

        protected override void OnLoadWWW()
        {
            // Each texture is registered with the checker before its load starts.
            foreach ( string textureId in GetTextures() )
            {
                // ReSharper disable once PossibleNullReferenceException
                TextureResource textureResource = _repositories.Textures[ textureId ];
                _progressChecker.Add(textureResource);
                textureResource.LoadWWW(true, _async);
            }

            // Runs after the loop, once every texture is registered; a material with no texture
            // parameters registers nothing before this call.
            _progressChecker.CheckEmptyWithCallComplete();
        }

        #region GameResource
        /// <summary>
        /// Yields one id per texture parameter with a non-empty id, repeats included, so loading
        /// and releasing stay paired: two parameters with the same id mean two loads and two
        /// releases.
        /// </summary>
        private IEnumerable<string> GetTextures()
        {
            foreach ( MaterialParam materialParam in _params )
            {
                if ( !CheckName( materialParam.name, ShaderParamType.Texture ) || string.IsNullOrEmpty( materialParam.TextureId ) )
                {
                    continue;
                }

                yield return materialParam.TextureId;
            }
        }

        protected override void OnTryUnload()
        {
            foreach ( string textureId in GetTextures() )
            {
                // One TryUnload per parameter, matching the one LoadWWW per parameter in
                // OnLoadWWW.
                _repositories.Textures[textureId].TryUnload();
            }
        }

        protected override void OnFinalUnload()
        {
            _params.Clear();

            // Local materials were never put in SharedCustomMaterials, so only shared ones are
            // removed there, by Id.
            if ( Local )
            {
                Trace.Log("CustomMaterial_Destroy material");
            }
            else
            {
                _repositories.SharedCustomMaterials.Remove( Id );
                Trace.Log("CustomSharedMaterial_Destroy material: " + Id);
            }

            if ( Material != null )
            {
                // Destroys only the built material; copies returned by GetCopy are separate
                // objects.
                UnityEngine.Object.Destroy( Material );
            }

            Material = null;
        }
        #endregion
    }
}
