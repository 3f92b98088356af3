namespace MelvoZa.Form.Data
{
    /// <summary>
    /// Paging of a DAO query: PageIndex is 1-based (below 1 means page 1); the DAO sets TotalCount
    /// to the number of matching rows.
    /// </summary>
    public class PagingContext
    {
        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalCount { get; set; }
    }
}
