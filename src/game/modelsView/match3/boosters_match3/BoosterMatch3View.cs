/*
 * Describes one match3 booster by combining its presentation entry with its gameplay entry. Most
 * fields come from node, while Damage, LifeCount and any localization parameter found there come
 * from match3Node. The constructor parses everything once. GetFormattedDescription later joins the
 * localized description, the collected parameters and a cooldown line into display text.
 * GetUsePremiumAction maps a count to one of three stored action names.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.match3.boosters_match3
{
    public class BoosterMatch3View : ModelView
    {
        public BoosterMatch3View(RawNode node, RawNode match3Node) : base(node)
        {
            // IsFree defaults to true when absent, unlike the other flags, which pass no default.
            // Weight below defaults to 100.
            IsFree = node.GetBool("is_free", true);
            IsUiBooster = node.GetBool("is_ui_booster");
            ResetAllCooldown = node.GetBool("reset_cooldown");
            UseAction = node.GetString("use", string.Empty);
            UsePremiumAction = node.GetString("use_premium", string.Empty);
            BuyAction = node.GetString("buy", string.Empty);
            UsePremiumAction0 = node.GetString("use_premium_0", string.Empty);
            UsePremiumAction1 = node.GetString("use_premium_1", string.Empty);
            UsePremiumAction2 = node.GetString("use_premium_2", string.Empty);
            Buy3Action = node.GetString("buy3", string.Empty);
            Buy3FirstAction = node.GetString("buy3_first", string.Empty);
            Buy9Action = node.GetString("buy9", string.Empty);
            Recource = node.GetString("resource", string.Empty);
            Title = node.GetString("title", string.Empty);
            Icon = node.GetString("icon", string.Empty);
            Fon = node.GetString("fon", string.Empty);
            Direction = node.GetString("direction", string.Empty);
            CooldownStepCount = node.GetInt("cooldown_step", 0);
            CooldownModifer = node.GetInt("cooldown_modifer", 0);
            Weight = node.GetInt("weight", 100);
            DelayAfterUse = node.GetFloat("delay_after_use");
            Description = node.GetString("description", string.Empty);
            SoundFx = node.GetString("sound_fx", string.Empty);
            IsDamage = node.GetBool("is_damage");
            IsPeriodicDamage = node.GetBool("is_periodic_damage");
            Effect = node.GetString("effect");
            InitEffect = node.GetString("init_effect");
            Animation = node.GetString("animation");
            ActionName = node.GetString("action_name");

            // Damage and LifeCount come from the gameplay entry, not the presentation entry.
            Damage = match3Node.GetInt("damage");
            LifeCount = match3Node.GetInt("life_count");

            LocalizationParams = new List<string>();
            var rn = node.GetNode("localization_params", '/');
            // Parameters are read by consecutive string indices "0", "1" and so on, up to the
            // node's entry count. Each entry names a key, which is looked up in match3Node when
            // that node has it and otherwise in node. Example: {"0":"damage"} with damage 30 in
            // match3Node adds "30".
            for (var i = 0; i < rn.Dictionary.Count; i++)
            {
                var locPar = rn.GetString(i.ToString(), string.Empty);

                string temp = !match3Node.CheckKey(locPar) ? GetString(node, locPar) : GetString(match3Node, locPar);
                LocalizationParams.Add(temp);
            }
        }

        public bool IsFree { get; private set; }

        public bool IsUiBooster { get; private set; }

        public bool ResetAllCooldown { get; private set; }

        public string UseAction { get; private set; }

        public string UsePremiumAction { get; private set; }

        public string BuyAction { get; private set; }

        public string UsePremiumAction0 { get; private set; }

        public string UsePremiumAction1 { get; private set; }

        public string UsePremiumAction2 { get; private set; }

        public string Buy3Action { get; private set; }

        public string Buy3FirstAction { get; private set; }

        public string Buy9Action { get; private set; }

        public string Recource { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public string Icon { get; private set; }

        public string Fon { get; private set; }

        public string Direction { get; private set; }

        public int CooldownStepCount { get; private set; }

        public int CooldownModifer { get; private set; }

        public int Weight { get; private set; }

        public float DelayAfterUse { get; private set; }

        public bool IsDamage { get; private set; }

        public bool IsPeriodicDamage { get; private set; }

        public string SoundFx { get; private set; }

        public string Effect { get; private set; }

        public string InitEffect { get; private set; }

        public string Animation { get; private set; }

        public string ActionName { get; private set; }

        public int Damage { get; private set; }

        public int LifeCount { get; private set; }

        public List<string> LocalizationParams { get; private set; }

        /// <summary>
        /// Returns the value stored under key, converted with ToString, or defaultValue when node
        /// is null or the key is absent.
        /// </summary>
        public string GetString(RawNode node, string key, string defaultValue = "")
        {
            if (node != null)
            {
                object value;
                if (node.Dictionary.TryGetValue(key, out value))
                {
                    return value.ToString();
                }
            }
            return defaultValue;
        }

        public string GetFormattedDescription()
        {
            string str = Localization.Get(Description, string.Empty);
            // Placeholders are filled only when the localized text is non-empty and there is at
            // least one parameter. The text must not reference more placeholders than there are
            // parameters, or string.Format throws.
            if (!string.IsNullOrEmpty(str) && LocalizationParams.Count != 0)
            {
                object[] parameters = LocalizationParams.ToArray();
                str = string.Format(str, parameters);
            }
            if (CooldownStepCount > 0)
            {
                string key;
                // Single digits get a leading zero so the last two digits can always be cut out,
                // and the moves key is picked from those two digits. Examples: 3 becomes "03",
                // then 3, so ui-moves_4; 12 gives ui-moves_5; 101 becomes "01", then 1, so
                // ui-moves_1.
                string str3 = ((CooldownStepCount < 10) ? "0" : string.Empty) + CooldownStepCount;
                int num = int.Parse(str3.Substring(str3.Length - 2, 2));
                if (num == 1)
                {
                    key = "ui-moves_1";
                }
                else if ((num <= 1) || (num >= 5))
                {
                    key = "ui-moves_5";
                }
                else
                {
                    key = "ui-moves_4";
                }

                // The cooldown line is appended even when the description is empty, and it shows
                // the full step count, not the two-digit part.
                str = str + "\n\n" + Localization.Get("ui-cooldown", string.Empty) + CooldownStepCount + " " + Localization.Get(key, string.Empty);
            }
            return str;
        }

        /// <summary>
        /// Counts 0, 1 and 2 select the matching premium action; any other count, including a
        /// negative one, returns an empty string.
        /// </summary>
        public string GetUsePremiumAction(int count)
        {
            if (count == 0)
                return UsePremiumAction0;
            if (count == 1)
                return UsePremiumAction1;
            if (count == 2)
                return UsePremiumAction2;
            return string.Empty;
        }

    }
}
