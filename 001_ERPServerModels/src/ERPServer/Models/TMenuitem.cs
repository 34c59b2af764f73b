namespace ERPServer.Models
{
    /// <summary>
    /// A group row of MENUITEM, as the catalogue import reads a parent group.
    /// </summary>
    public class TMenuitem
    {
        public string MCODE { get; set; }
        public string MGROUP { get; set; }
        public int? LEVELS { get; set; }
        public string PATH { get; set; }
        public int? FCODE { get; set; }
    }
}
