using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A custom language entry: one text per language (Cn zh-cn, Tw zh-tw, En en, Ja ja); GroupId null when ungrouped.
    /// </summary>
    public class LanguageData
    {
        public string Id { get; set; }

        public string LangKey { get; set; }

        public string Cn { get; set; }

        public string Tw { get; set; }

        public string En { get; set; }

        public string Ja { get; set; }

        public string GroupId { get; set; }

        public DateTime CreateTime { get; set; }

        public string CreatorId { get; set; }

        public DateTime ModifiedTime { get; set; }

        public string ModifierId { get; set; }
    }
}
