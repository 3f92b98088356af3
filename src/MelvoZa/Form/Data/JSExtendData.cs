/*
 * Holds one script add-on record: its id, its name, the path of its scripts and when it last
 * changed.
 */
using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A client-side script add-on.
    /// </summary>
    public class JSExtendData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ScriptsPath { get; set; }

        public DateTime ModifiedTime { get; set; }
    }
}
