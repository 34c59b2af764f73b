// The namespace ERPServer.Hubs, which controller pieces name in a using line and call nothing of.
namespace ERPServer.Hubs
{
}
