// The namespace SchemeEngine, which controllers name in a using line. It is a namespace, not a
// class; the types that later files call in it are added here.
namespace SchemeEngine
{
}
