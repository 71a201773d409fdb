// Stand-in: namespaces of the maker's platform that the penalty files import but whose types
// they do not use; each holds one empty marker so the using directives resolve.
namespace Welririx.Core.UDF { internal class NamespaceMarker { } }
namespace Welririx.Core.AccessControl { internal class NamespaceMarker { } }
namespace Welririx.UI.Web.Bindings { internal class NamespaceMarker { } }
namespace Welririx.UI.Web.Bindings.Data { internal class NamespaceMarker { } }
namespace Welririx.UI.Web.Search { internal class NamespaceMarker { } }
namespace Welririx.UI.Web.Services { internal class NamespaceMarker { } }
namespace Welririx.ServerControls { internal class NamespaceMarker { } }
namespace Welririx.Security.DataPrivileges { internal class NamespaceMarker { } }
