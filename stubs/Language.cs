// Stand-in for LordaNia's Language: loads translation files (<folder>/<code>.json, a JSON object
// of key to text), switches the language and raises LanguageChanged.
using System;
using System.Collections.Generic;
using System.IO;
using LordaNia.Model;
using Newtonsoft.Json;

namespace LordaNia
{
    public class Language
    {
        private readonly string _folder;
        private Dictionary<string, string> _translations;

        public event Action<LanguageMeta> LanguageChanged;

        public Language(string folder, string code)
        {
            _folder = folder;
            ChangeLanguage(code);
        }

        public void ChangeLanguage(string code)
        {
            _translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(_folder, code + ".json")));
            LanguageChanged?.Invoke(new LanguageMeta { Code = code });
        }

        public string GetTranslation(string key)
        {
            return _translations.TryGetValue(key, out string text) ? text : null;
        }
    }
}

namespace LordaNia.Model
{
    public class LanguageMeta
    {
        public string Code { get; set; }
    }
}
