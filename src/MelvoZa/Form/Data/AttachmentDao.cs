using System.Collections.Generic;

namespace MelvoZa.Form.Data
{
    public interface IAttachmentDao : IBaseServiceDao<AttachmentTable, AttachmentData>
    {
        /// <summary>
        /// The attachments of a record's control, ordered by <paramref name="orderField"/> (a property name;
        /// by Id when empty), descending unless <paramref name="ascending"/>.
        /// </summary>
        IEnumerable<AttachmentData> GetAttachments(string recordId, string controlId, string orderField = null, bool ascending = false);
    }

    public class AttachmentDao : BaseServiceDao<AttachmentTable, AttachmentData>, IAttachmentDao
    {
        public IEnumerable<AttachmentData> GetAttachments(string recordId, string controlId, string orderField = null, bool ascending = false)
        {
            return Query("`RefId` = @recordId AND `ControlId` = @controlId", new { recordId, controlId }, OrderBy(orderField, ascending ? "asc" : "desc"));
        }
    }
}
