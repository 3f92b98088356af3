using System;
using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A node of the template category tree; ParentId is empty at the top level.
    /// </summary>
    public class FormTemplateData
    {
        public string Id { get; set; }

        public string TemplateName { get; set; }

        public string TemplateCode { get; set; }

        public string ParentId { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        public string CreatorId { get; set; }

        public string ModifiedId { get; set; }

        public string CreatorOperatorName { get; set; }

        public string ModifiedfyOperatorName { get; set; }

        public long TemplateSize { get; set; }

        public string IsSystem { get; set; }

        /// <summary>
        /// The direct children; not a column.
        /// </summary>
        public List<FormTemplateData> Children { get; set; }
    }
}
