using fastJSON;

namespace Assets.framework.models.incoming.pvp
{
    public class IncomingReplay
    {
        /// <summary>
        /// Parses a JSON string with fastJSON into a dictionary, then reads the "replay", "stars"
        /// and "percent" keys. A result that is not a JSON object leaves result null, and a missing
        /// key throws KeyNotFoundException.
        /// </summary>
        public IncomingReplay(string replayData)
        {
            var result = JSON.Instance.Parse(replayData) as System.Collections.Generic.Dictionary<string, System.Object>;
            Replay = (string)result["replay"];
            // Convert.ToInt32 accepts whatever numeric type the parser produced for the number.
            Stars = System.Convert.ToInt32(result["stars"]);
            Percent = System.Convert.ToInt32(result["percent"]);
        }

        public string Replay { get; private set; }
        public int Stars { get; private set; }
        public int Percent { get; private set; }
    }
}
