// Stand-in for the host's code runtime (Rhino.Runtime.Code.Environments): package environments
// of a language.
namespace Rhino.Runtime.Code.Environments;

public interface IEnviron
{
    string Id { get; }
    string Location { get; }
}

public interface IEnvirons
{
    string Id { get; }
    IEnumerable<IEnviron> QueryEnvirons();
    IEnviron OfIdentity(string id);
}
