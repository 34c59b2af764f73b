namespace ERPServer.Models
{
    /// <summary>
    /// The weekdays on which a salesman serves a route (table ROUTESCHEDULE, key RouteCode and SalesmanID).
    /// </summary>
    public class RouteSchedule
    {
        public string RouteCode { get; set; }
        public int SalesmanID { get; set; }
        public bool Sunday { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
    }
}
