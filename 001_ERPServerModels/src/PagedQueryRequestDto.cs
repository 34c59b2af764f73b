namespace ERPServer.Models
{
    /// <summary>
    /// The query string of a paged list: the page (from 1), its size, the sort and the filters
    /// (a JSON list of ERPServerLibrary.Filter).
    /// </summary>
    public class PagedQueryRequestDto
    {
        public int currentPage { get; set; }
        public int maxResultCount { get; set; }
        public string sort { get; set; }
        public string filters { get; set; }
    }
}
