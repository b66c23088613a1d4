// The controllers and Startup import these namespaces; the view models, middleware and extension
// methods they use are declared in Aras.OAuth.Server and the packages, so here the namespaces hold
// no types.
namespace Aras.OAuth.Server.ViewModel
{
}

namespace Aras.OAuth.Server.Middlewares
{
}

namespace Aras.OAuth.Server.Infrastructure.Extensions
{
}
