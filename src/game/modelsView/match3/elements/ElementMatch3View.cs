/*
 * Describes one match3 board element by merging two config entries. Hp and Category come from the
 * gameplay entry, while sizes, scales, sounds, prefab lists and flags come from the presentation
 * entry. List fields are copied into new lists. Size and center fall back to fixed defaults when
 * their sections are absent, so Width, Height and the center values are set on every path.
 */
using System.Collections.Generic;

namespace Assets.game.modelsView.match3.elements
{
    using assets.framework.core.repositories;

    public class ElementMatch3View : ModelView
    {
        public ElementMatch3View(RawNode node, RawNode match3Node) : base(node)
        {
            // Gameplay values are read from match3Node; everything below comes from node.
            Hp = match3Node.GetInt("hp");
            Category = match3Node.GetString("category");
            
            OffsetSize = node.GetInt("offset_size");
            DamagePrefabs = new List<string>(node.GetStringArray("damage_prefabs"));
            FullnessEffectPrefabs = new List<string>(node.GetStringArray("fullness_effect_prefabs"));
            IdleSoundFx = node.GetString("idle_sound", string.Empty);
            ActivateSoundFx = node.GetString("activate_sound", string.Empty);
            CombineSoundFx = node.GetString("combine_sound", string.Empty);
            // Destroy and selected sounds are lists, unlike the single-name sound fields around
            // them.
            DestroySoundsFx = new List<string>(node.GetStringArray("destroy_sound"));
            SelectedSounds = new List<string>(node.GetStringArray("selected_sound"));
            DefaultSoundFx = node.GetString("default_sound", string.Empty);
            UniqueSoundFx = node.GetString("unique_sound", string.Empty);
            AppearSoundFx = node.GetString("appear_sound", string.Empty);
            PreparationSoundFx = node.GetString("preparation_sound", string.Empty);
            CreateSoundFx = node.GetString("create_sound", string.Empty);
            
            ShowInHint = node.GetBool("show_in_hint");
            DescriptionTasks = node.GetString("description_task", string.Empty);

            // IsBoss and CanPull are plain flags read with no explicit default.
            IsBoss = node.GetBool("is_boss");

            CanPull = node.GetBool("can_pull");

            // Both scales default to 0.8 when their keys are absent.
            MinScale = node.GetFloat("min_scale", 0.8f);
            MinTaskScale = node.GetFloat("min_task_scale", 0.8f);

            // An absent size section gives a 1 by 1 element. In a present section, a missing width
            // or height also defaults that side to 1. Example: size {width: 2} gives 2 by 1.
            var rn = node.GetNode("size", '/');
            if (rn != RawNode.emptyNode)
            {
                Width = rn.GetInt("width", 1);
                Height = rn.GetInt("height", 1);
            }
            else
            {
                Width = 1;
                Height = 1;
            }

            // An absent center section gives 0 and 0. In a present section, the values are read
            // with no explicit default.
            var cr = node.GetNode("center", '/');
            if (cr != RawNode.emptyNode)
            {
                CenterWidth = cr.GetInt("width");
                CenterHeight = cr.GetInt("height");
            }
            else
            {
                CenterWidth = 0;
                CenterHeight = 0;
            }
            
        }

        public string IdleSoundFx { get; private set; }
        
        public string ActivateSoundFx { get; private set; }
        
        public List<string> DestroySoundsFx { get; private set; }

        public List<string> SelectedSounds { get; private set; }

        public string CombineSoundFx { get; private set; }

        public string DefaultSoundFx { get; private set; }

        public string UniqueSoundFx { get; private set; }

        public string AppearSoundFx { get; private set; }

        public string PreparationSoundFx { get; private set; }

        public string CreateSoundFx { get; private set; }

        public List<string>  DamagePrefabs { get; private set; }

        public List<string> FullnessEffectPrefabs { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int CenterWidth { get; private set; }
        
        public int CenterHeight { get; private set; }

        public bool ShowInHint { get; private set; }

        public string DescriptionTasks { get; private set; }

        public float MinScale { get; private set; }
        public float MinTaskScale { get; private set; }
        public int OffsetSize { get; private set; }
        public int Hp { get; private set; }
        public string Category { get; private set; }
        public bool IsBoss { get; private set; }
        public bool CanPull { get; private set; }
    }
}
