// Stand-in for the host's code runtime (Rhino.Runtime.Code): a group of execution contexts (the
// contexts a debugger command resumes).
using System.Collections.ObjectModel;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code;

/// <summary>
/// An observable group of execution contexts.
/// </summary>
public class ContextIdentityGroup : ObservableCollection<ContextIdentity>
{
}
