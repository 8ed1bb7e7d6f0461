using System;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor.Commands
{
    /// <summary>
    /// In scope only for the duration of a command which also wants to pass a set of args to another command in the
    /// middle of its execution.
    /// </summary>
    sealed class ArgsProvider<TArgType> : IDisposable where TArgType : struct
    {
        private readonly ICommandWithArgs<TArgType> _command;

        public ArgsProvider(ICommandWithArgs<TArgType> command, TArgType args)
        {
            _command = command;
            _command.Arguments = args;
        }

        public void Dispose()
        {
            _command.Arguments = null;
        }
    }

    readonly struct CodeArgs
    {
        public ICode TargetCode { get; }

        public CodeArgs(ICode code)
        {
            TargetCode = code;
        }
    }

    readonly struct CodeIdArgs
    {
        public Guid TargetCodeId { get; }

        public CodeIdArgs(Guid id)
        {
            TargetCodeId = id;
        }
    }

    /// <summary>
    /// The code to open and whether it goes after the active code.
    /// </summary>
    readonly struct CodeOpenArgs
    {
        public ICode Code { get; }
        public bool AddAfterActive { get; }

        public CodeOpenArgs(ICode code, bool addAfterActive = true)
        {
            Code = code;
            AddAfterActive = addAfterActive;
        }
    }

    readonly struct CodeOpenDroppedArgs
    {
        public bool AddAfterActive { get; }
    }

    readonly struct EditorLayoutToggleArgs
    {
        public bool Show { get; }

        public EditorLayoutToggleArgs(bool show)
        {
            Show = show;
        }
    }

    readonly struct StorageSiteCommandArgs
    {
        /// <returns>Arguments instance was not null</returns>
        static public bool TryGetStorage(ICommandWithArgs<StorageSiteCommandArgs> command,
            out IStorageSite site)
        {
            // A null site with a true result is possible when the arguments were built with a null
            // site.
            site = default;

            if (command.Arguments is { } args)
            {
                site = args.Site;
                return true;
            }

            return false;
        }

        public IStorageSite Site { get; }

        public StorageSiteCommandArgs(IStorageSite site)
        {
            Site = site;
        }
    }
}
