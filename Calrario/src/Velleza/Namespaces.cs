// Engine namespaces that game files import but take nothing from.
namespace Velleza.Mesh
{
}

namespace Velleza.Scene
{
}
