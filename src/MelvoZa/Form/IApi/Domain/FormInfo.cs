using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelvoZa.Form.IApi.Domain
{
    /// <summary>
    /// A form and its layout: Container holds blocks, blocks hold columns, columns hold controls,
    /// and a control may hold nested containers. Stored as JSON.
    /// </summary>
    public class FormInfo
    {
        public FormInfo()
        {
            Container = new ContainerInfo();
        }

        public string Id { get; set; }
        public string FormName { get; set; }
        public string Description { get; set; }
        public string TableName { get; set; }
        public DataSourceType DataSourceType { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime? ModifiedTime { get; set; }
        public PublishStatus Status { get; set; }
        public string Theme { get; set; }
        public string Style { get; set; }
        public string JsExtend { get; set; }
        public string ChartTheme { get; set; }
        public string VerRemark { get; set; }
        public string Resources { get; set; }
        public string Assembly { get; set; }
        public string GroupId { get; set; }
        public string RootGroupId { get; set; }
        public string FormSettingId { get; set; }
        public int FormVer { get; set; }
        public PageType PageType { get; set; }
        public string CreatorId { get; set; }
        public bool Readonly { get; set; }
        public bool RequiredMark { get; set; }
        public string PrimaryKey { get; set; }
        public string ConnStringKey { get; set; }
        public ContainerInfo Container { get; set; }

        /// <summary>
        /// Every control of the form in a new list, each parent before the controls of its nested
        /// containers (depth first).
        /// </summary>
        public IList<ControlInfo> GetControls()
        {
            IList<ControlInfo> controls = new List<ControlInfo>();
            Container.AddControls(controls);
            return controls;
        }

        /// <summary>
        /// Appends the controls of the column, nested ones included, to controls.
        /// </summary>
        public void GetControlsByColumn(ColumnInfo column, IList<ControlInfo> controls)
        {
            column.AddControls(controls);
        }

        /// <summary>
        /// Removes every control with this id, wherever it sits; lists already handed out stay as
        /// they are.
        /// </summary>
        public void RemoveControl(string controlId)
        {
            Container.RemoveControl(controlId);
        }
    }

    /// <summary>
    /// The 1.2 layout, with the blocks at the top level.
    /// </summary>
    public class Compatible12To13FormInfo
    {
        public IList<BlockInfo> Blocks { get; set; }
    }

    public class ContainerInfo
    {
        public ContainerInfo()
        {
            Blocks = new List<BlockInfo>();
        }

        public string Id { get; set; }
        public IList<BlockInfo> Blocks { get; set; }

        internal void AddControls(IList<ControlInfo> controls)
        {
            foreach (BlockInfo block in Blocks)
            {
                foreach (ColumnInfo column in block.Columns)
                {
                    column.AddControls(controls);
                }
            }
        }

        internal void RemoveControl(string controlId)
        {
            foreach (BlockInfo block in Blocks)
            {
                foreach (ColumnInfo column in block.Columns)
                {
                    for (int i = column.Controls.Count - 1; i >= 0; i--)
                    {
                        ControlInfo control = column.Controls[i];
                        if (control.Id == controlId)
                        {
                            column.Controls.RemoveAt(i);
                        }
                        else if (control.Containers != null)
                        {
                            foreach (ContainerInfo container in control.Containers)
                            {
                                container.RemoveControl(controlId);
                            }
                        }
                    }
                }
            }
        }
    }

    public class BlockInfo
    {
        public BlockInfo()
        {
            Columns = new List<ColumnInfo>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public object Merge { get; set; }
        public object Show { get; set; }
        public IList<ColumnInfo> Columns { get; set; }

        /// <summary>
        /// The control of this block with the given id, nested ones included, or null.
        /// </summary>
        public ControlInfo GetControl(string controlId)
        {
            IList<ControlInfo> controls = new List<ControlInfo>();
            foreach (ColumnInfo column in Columns)
            {
                column.AddControls(controls);
            }
            return controls.FirstOrDefault(c => c.Id == controlId);
        }
    }

    public class ColumnInfo
    {
        public ColumnInfo()
        {
            Controls = new List<ControlInfo>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public object Width { get; set; }
        public IList<ControlInfo> Controls { get; set; }

        internal void AddControls(IList<ControlInfo> controls)
        {
            foreach (ControlInfo control in Controls)
            {
                controls.Add(control);
                if (control.Containers != null)
                {
                    foreach (ContainerInfo container in control.Containers)
                    {
                        container.AddControls(controls);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One control; its settings (id/value pairs) carry the HTML id and the bound field.
    /// </summary>
    public class ControlInfo
    {
        public ControlInfo()
        {
            Setting = new List<PropertyInfo>();
        }

        public string Id { get; set; }
        public string ControlType { get; set; }
        public string Name { get; set; }
        public IList<PropertyInfo> Setting { get; set; }
        public IList<ContainerInfo> Containers { get; set; }

        /// <summary>
        /// The "controlId" setting, or null.
        /// </summary>
        [JsonIgnore]
        public string ControlId
        {
            get { return GetPropertyInfo("controlId")?.value; }
        }

        /// <summary>
        /// The "fieldName" setting, or "" when there is none.
        /// </summary>
        [JsonIgnore]
        public string FiledName
        {
            get { return GetPropertyInfo("fieldName")?.value ?? string.Empty; }
        }

        /// <summary>
        /// The first setting with this id, or null.
        /// </summary>
        public PropertyInfo GetPropertyInfo(string id)
        {
            return Setting.FirstOrDefault(p => p.id == id);
        }
    }

    /// <summary>
    /// One control setting.
    /// </summary>
    public class PropertyInfo
    {
        public string id { get; set; }
        public string name { get; set; }
        public string value { get; set; }
    }
}
