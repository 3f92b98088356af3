/*
 * Gives each DAO's table type one fixed system table name. Every subclass passes its name to
 * DaoTable once, and the name stays read-only after that. The DAOs take these classes as their
 * first generic argument, so FormTemplateDao works on c_formtemplate and TemplateFileDao on
 * c_templatefile. Each subclass has a public parameterless constructor, so an instance can be made
 * from the type alone.
 */
namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Names the system table a DAO works on; its columns are the entity's simple public properties.
    /// </summary>
    public abstract class DaoTable
    {
        /// <summary>
        /// Protected, so only a subclass can fix a name; the value is stored as given, null
        /// included.
        /// </summary>
        protected DaoTable(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Set only by the constructor; the private setter keeps the name fixed for the object's
        /// whole life.
        /// </summary>
        public string Name { get; private set; }
    }

    public class FormTable : DaoTable
    {
        public FormTable() : base("c_form")
        {
        }
    }

    public class FormSettingTable : DaoTable
    {
        public FormSettingTable() : base("c_formsetting")
        {
        }
    }

    public class FormGroupTable : DaoTable
    {
        public FormGroupTable() : base("c_formgroup")
        {
        }
    }

    public class AttachmentTable : DaoTable
    {
        public AttachmentTable() : base("c_attachment")
        {
        }
    }

    public class ClipboardTable : DaoTable
    {
        public ClipboardTable() : base("c_clipboard")
        {
        }
    }

    public class CustomFormLayoutTable : DaoTable
    {
        public CustomFormLayoutTable() : base("c_customformlayout")
        {
        }
    }

    public class DatabaseSourceTable : DaoTable
    {
        public DatabaseSourceTable() : base("c_databasesource")
        {
        }
    }

    public class ExtendTable : DaoTable
    {
        public ExtendTable() : base("c_extend")
        {
        }
    }

    public class JSExtendTable : DaoTable
    {
        public JSExtendTable() : base("c_jsextend")
        {
        }
    }

    public class ExtendSqlExecuteTable : DaoTable
    {
        public ExtendSqlExecuteTable() : base("c_extendsqlexecute")
        {
        }
    }

    public class FileResourcesTable : DaoTable
    {
        public FileResourcesTable() : base("c_fileresources")
        {
        }
    }

    public class FileResourcesDetailTable : DaoTable
    {
        public FileResourcesDetailTable() : base("c_fileresourcesdetail")
        {
        }
    }

    /// <summary>
    /// The table of FormTemplateDao, whose ParentId column links templates into a tree.
    /// </summary>
    public class FormTemplateTable : DaoTable
    {
        public FormTemplateTable() : base("c_formtemplate")
        {
        }
    }

    public class TemplateFileTable : DaoTable
    {
        public TemplateFileTable() : base("c_templatefile")
        {
        }
    }

    public class LanguageTable : DaoTable
    {
        public LanguageTable() : base("c_language")
        {
        }
    }

    public class StaticDataSourceTable : DaoTable
    {
        public StaticDataSourceTable() : base("c_staticdatasource")
        {
        }
    }
}
