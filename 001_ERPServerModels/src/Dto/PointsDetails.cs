namespace ERPServer.Models.Dto
{
    /// <summary>
    /// One line of a customer's points; its fields come with the controller that reads them.
    /// </summary>
    public class PointsDetails
    {
    }
}
