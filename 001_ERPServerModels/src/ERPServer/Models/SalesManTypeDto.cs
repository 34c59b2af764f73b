namespace ERPServer.Models
{
    /// <summary>
    /// A salesman type (table SALESMANTYPE): its id and name, as a salesman's TYPE names it.
    /// </summary>
    public class SalesManTypeDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
