/*
 * Namespaces that files import with a using line while every type they held now lives elsewhere.
 */
namespace Pelrovan.Common.Core { }

namespace Pelrovan.Common.Helpers { }

namespace Pelrovan.Common.Taskbar { }

namespace PelroVan.Common.Security.ContextSecurity { }
