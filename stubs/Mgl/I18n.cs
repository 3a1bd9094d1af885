// Stand-in for Mgl's I18n, a small Unity i18n library: the texts come from the locale file Locales/en-US
// under Resources, a JSON object of key to text.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Mgl
{
    public class I18n
    {
        readonly Dictionary<string, string> texts;

        protected I18n()
        {
            texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(((TextAsset)Resources.Load("Locales/en-US")).text);
        }

        /// <summary>The key's text, or the key itself where the locale has none.</summary>
        public string __(string key) => texts.TryGetValue(key, out var text) ? text : key;
    }
}
