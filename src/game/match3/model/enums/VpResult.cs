using System.IO;
using UnityEngine;

namespace Assets.game.match3.model.enums
{
    /// <summary>
    /// The virtual player's statistics log: each batch's details are appended to one text file.
    /// </summary>
    public class VpResult
    {
        private const string FileName = "vp_result.txt";

        public void Save(string details)
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, FileName), details);
        }
    }
}
