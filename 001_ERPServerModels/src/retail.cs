/*
 * Declares retail in the global namespace with four string properties, so it is used without a
 * using directive.
 */
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;


public class retail
{
    public string ParentId { get; set; }

    public string ACNAME { get; set; }
    public string ACID { get; set; }
    public string PANNO { get; set; }


}
