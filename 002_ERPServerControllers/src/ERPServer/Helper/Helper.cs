// The namespace ERPServer.Helper (not ERPServer.Helpers), which controller pieces name in a
// using line and call nothing of.
namespace ERPServer.Helper
{
}
