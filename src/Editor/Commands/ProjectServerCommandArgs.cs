/*
 * Argument wrapper that carries a project server to commands accepting ProjectServerCommandArgs.
 * TryGetPlatform pulls the server out of a command's optional arguments.
 */
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Commands
{
    internal readonly struct ProjectServerCommandArgs
    {
        /// <summary>
        /// Returns true with the carried server whenever arguments are present. Otherwise it
        /// returns false with server set to null.
        /// </summary>
        public static bool TryGetPlatform(ICommandWithArgs<ProjectServerCommandArgs> command, out IProjectServer? server)
        {
            server = null;

            if (command.Arguments.HasValue)
            {
                server = command.Arguments.Value.Server;
                return true;
            }

            return false;
        }

        public IProjectServer Server { get; }
        public ProjectServerCommandArgs(IProjectServer server)
        {
            Server = server;
        }
    }
}
