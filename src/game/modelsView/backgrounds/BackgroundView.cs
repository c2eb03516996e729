/*
 * Reads one background's display and sound settings from its node, using defaults for missing
 * scalar values. Float arrays become Vector3 shifts and int arrays become Color32 panel colours.
 * An empty array yields a zero vector or a default colour.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.game.modelsView.backgrounds {
    public class BackgroundView : ModelView {
        public string Background { get; private set; }
        public string Tile { get; private set; }
        public int PercentRain { get; private set; }
        public bool NoTiles { get; private set; }
        public float CameraSizeVertical { get; private set; }
        public float CameraSizeHorizontal { get; private set; }
        public Vector3 FieldShiftHorizontal { get; private set; }
        public Vector3 FieldShiftVertical { get; private set; }
        public List<string> SoundAtmosphere { get; private set; }
        public List<string> SpecialSoundAtmosphere { get; private set; }
        public Color32 PanelMainColor { get; private set; }
        public Color32 PanelGradientColor { get; private set; }
        public Color32 PanelTaskColor { get; private set; }
        public Color32 PanelTaskColorDefault { get; private set; }

        public BackgroundView(RawNode node) : base(node) {
            Background = node.GetString("background", string.Empty);
            Tile = node.GetString("tile", "tile_island");
            NoTiles = node.GetBool("no_tiles", false);
            SoundAtmosphere = new List<string>(node.GetStringArray("sound_atmosphere"));
            SpecialSoundAtmosphere = new List<string>(node.GetStringArray("spec_sound_atmosphere"));
            PercentRain = node.GetInt("percent_rain", 0);
            // Both camera sizes default to 1 when absent.
            CameraSizeVertical = node.GetFloat("camera_size_vertical", 1f);
            CameraSizeHorizontal = node.GetFloat("camera_size_horizontal", 1f);
            // A non-empty array is read as x, y and z, so it needs at least three values. Values
            // past the third are ignored.
            var floatList = node.GetFloatArray("field_shift_horizontal");

            if(floatList.Length > 0)
                FieldShiftHorizontal = new Vector3(floatList[0], floatList[1], floatList[2]);
            else
                FieldShiftHorizontal = Vector3.zero;
            
            floatList = node.GetFloatArray("field_shift_vertical");
            
            if(floatList.Length > 0)
                FieldShiftVertical = new Vector3(floatList[0], floatList[1], floatList[2]);
            else
                FieldShiftVertical = Vector3.zero;

            // A non-empty array is read as r, g, b and a and needs at least four values. Each int
            // is cast to byte, which in the default unchecked context keeps only the low 8 bits,
            // so 300 becomes 44. An empty array gives new Color32(), with all channels zero.
            var intList = node.GetIntArray("panel_main_color");
            PanelMainColor = intList.Length > 0 ? new Color32((byte)intList[0], (byte)intList[1], (byte)intList[2], (byte)intList[3]) : new Color32();
            
            // The same four-value rule and empty-array default apply to each colour below.
            intList = node.GetIntArray("panel_gradient_color");
            PanelGradientColor = intList.Length > 0 ? new Color32((byte)intList[0], (byte)intList[1], (byte)intList[2], (byte)intList[3]) : new Color32();
            
            intList = node.GetIntArray("panel_task_color");
            PanelTaskColor = intList.Length > 0 ? new Color32((byte)intList[0], (byte)intList[1], (byte)intList[2], (byte)intList[3]) : new Color32();
            
            intList = node.GetIntArray("panel_task_color_default");
            PanelTaskColorDefault = intList.Length > 0 ? new Color32((byte)intList[0], (byte)intList[1], (byte)intList[2], (byte)intList[3]) : new Color32();
        }
    }
}
