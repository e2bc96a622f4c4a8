/*
 * Turns raw WMI property values into GroupKeyValue rows. Convert walks the settings in order, and
 * for each key present in the values it has that setting build a "Known" row via GetGroupKeyValue.
 * It then appends every unmatched value as an "Unknown" row under its raw key.
 */
using IxneLio.Pages;
using System.Collections.Generic;

namespace IxneLio.Model
{
    public class WMI_Converter
    {
        public string FriendlyKey { get; set; }
        public Dictionary<object, object> FriendlyValueParams { get; set; }

        internal static List<GroupKeyValue> Convert(Dictionary<string, WMI_Converter> settings, Dictionary<string, object> wmi_values)
        {
            List<GroupKeyValue> data = new List<GroupKeyValue>();
            HashSet<string> processed_key_sets = new HashSet<string>();
            foreach (KeyValuePair<string, WMI_Converter> setting in settings)
            {
                if (wmi_values.TryGetValue(setting.Key, out object value))
                {
                    data.Add(setting.Value.GetGroupKeyValue(value));
                    if (!processed_key_sets.Contains(setting.Key))
                        processed_key_sets.Add(setting.Key);
                }
            }
            // Unmatched values come after all known rows, in wmi_values order; settings {"A"} with
            // values {"A":1,"B":2} yields Known A, then Unknown B.
            foreach (KeyValuePair<string, object> wmi_value in wmi_values)
            {
                if (!processed_key_sets.Contains(wmi_value.Key))
                {
                    data.Add(new GroupKeyValue() { Group = "Unknown", Key = wmi_value.Key, Value = wmi_value.Value});
                }
            }

            return data;
        }

        public GroupKeyValue GetGroupKeyValue(object value)
        {
            GroupKeyValue groupKeyValue = new GroupKeyValue();
            groupKeyValue.Key = FriendlyKey;
            groupKeyValue.Value = value;
            groupKeyValue.Group = "Known";
            if(FriendlyValueParams != null && FriendlyValueParams.Count > 0)
            {
                // A null value throws at Equals below whenever value mappings exist.
                foreach(var keyvaluepair in FriendlyValueParams)
                {
                    // The first matching entry wins, and matching uses the value's own Equals, so
                    // a boxed int 1 matches key 1 but not 1L or "1".
                    if(value.Equals(keyvaluepair.Key))
                    {
                        groupKeyValue.Value = keyvaluepair.Value;
                        break;
                    }
                }
            }


            return groupKeyValue;
        }

    }
}
