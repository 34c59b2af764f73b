using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace ERPServer.DataAccess.Notification
{
    /// <summary>
    /// The SignalR hub (mapped at /notificationHub) on which clients hear of new vouchers. An
    /// injected hub has no Clients of its own, so it sends through the hub context.
    /// </summary>
    public class NotificationHub : Hub
    {
        private readonly IHubContext<NotificationHub> _context;

        public NotificationHub(IHubContext<NotificationHub> context)
        {
            _context = context;
        }

        public Task SendMessage(NotificationDto notification)
        {
            return _context.Clients.All.SendAsync("ReceiveMessage", notification);
        }
    }

    public class NotificationDto
    {
        public string MESSAGE { get; set; }
    }

    /// <summary>
    /// A row of POS_NOTIFICATION: a message from one company to another about a voucher.
    /// </summary>
    public class PosNotification
    {
        public string FROMCOMPANY { get; set; }
        public string TOCOMPANY { get; set; }
        public DateTime TIMESTAMP { get; set; }
        public string MESSAGE { get; set; }
        public string TYPE { get; set; }
        public string REFNO { get; set; }
        public string REMARKS { get; set; }
        public int ISSEEN { get; set; }
        public int ISDOWNLOADED { get; set; }
        public string USERID { get; set; }
        public int ISUPLOADED { get; set; }
        public decimal BILLAMOUNT { get; set; }
    }
}
