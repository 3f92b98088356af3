/*
 * A plain row type with no logic, read and written by the layout DAO, whose list filters on
 * LayoutName.
 */
using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A saved custom layout.
    /// </summary>
    public class CustomFormLayoutData
    {
        public string Id { get; set; }

        public string CreatorId { get; set; }

        public string ModifierId { get; set; }

        public string LayoutName { get; set; }

        public string LayoutCode { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        public string Remarks { get; set; }
    }
}
