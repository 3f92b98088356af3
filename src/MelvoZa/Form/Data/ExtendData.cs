using System;

namespace MelvoZa.Form.Data
{
    /// <summary>
    /// A server-side page-load handler: AssemblyName is "folder/file", ClassName the type to create.
    /// </summary>
    public class ExtendData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public DateTime ModifyTime { get; set; }
    }
}
