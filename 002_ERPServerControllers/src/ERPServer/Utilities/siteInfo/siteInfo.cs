// The namespace ERPServer.Utilities.siteInfo, which controller pieces name in a using line and
// call nothing of.
namespace ERPServer.Utilities.siteInfo
{
}
