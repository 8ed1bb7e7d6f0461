/*
 * Pairs a GUID with a display name to identify an action; the name-only constructor draws a fresh
 * GUID each time, and None uses Guid.Empty.
 */
using System;

namespace RhinoCodeEditor.Editor.Commands
{
    sealed class ActionIdentity
    {
        public Guid Id { get; }
        public string Name { get; }

        public ActionIdentity(string name) : this(Guid.NewGuid(), name) { }

        public ActionIdentity(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        static public ActionIdentity None { get; } = new ActionIdentity(Guid.Empty, string.Empty);
    }
}
