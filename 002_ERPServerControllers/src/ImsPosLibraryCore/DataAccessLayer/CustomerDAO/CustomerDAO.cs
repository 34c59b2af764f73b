// The namespace ImsPosLibraryCore.DataAccessLayer.CustomerDAO, which controller pieces name in a
// using line and call nothing of.
namespace ImsPosLibraryCore.DataAccessLayer.CustomerDAO
{
}
