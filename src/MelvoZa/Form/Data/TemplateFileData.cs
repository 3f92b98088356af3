/*
 * Carries one uploaded template file: the ids of its template, file and folder, its size,
 * configuration text, file name, template name and code, and who created and last changed it and
 * when.
 */
using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// An uploaded document template file.
    /// </summary>
    public class TemplateFileData
    {
        public string Id { get; set; }

        public string Template_Id { get; set; }

        public string FileId { get; set; }

        public long FileSize { get; set; }

        public string Configure { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        /// <summary>
        /// CreatorID and ModifiedID are integers, unlike the string Id fields.
        /// </summary>
        public int CreatorID { get; set; }

        public int ModifiedID { get; set; }

        public string FileName { get; set; }

        public string Template_Name { get; set; }

        public string FolderId { get; set; }

        public string Template_Code { get; set; }
    }
}
