// The namespace ImsPosLibraryCore.Options, which controller pieces name in a using line; they use
// no type from it.
namespace ImsPosLibraryCore.Options
{
}
