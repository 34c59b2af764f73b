// The namespace PDFCreator, which controller pieces name in a using line. It is a namespace,
// not a class; the types that later files call in it (PDFCreator.Document_Model.*) are added here.
namespace PDFCreator
{
}
