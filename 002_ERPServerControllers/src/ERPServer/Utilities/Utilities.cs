// The namespace ERPServer.Utilities, which controller pieces name in a using line and call
// nothing of.
namespace ERPServer.Utilities
{
}
