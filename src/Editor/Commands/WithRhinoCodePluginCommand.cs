/*
 * Gives initialization-time commands access to the persistent settings of the plug-in whose id is
 * held in s_rhinocode. GetSettings looks them up through Rhino.PersistentSettings.FromPlugInId.
 */
using System;

namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithRhinoCodePluginCommand : WithInitCommand
    {
        // {c9cba87a-23ce-4f15-a918-97645c05cde7}
        static readonly Guid s_rhinocode = new Guid(0xc9cba87a, 0x23ce, 0x4f15, 0xa9, 0x18, 0x97, 0x64, 0x5c, 0x05, 0xcd, 0xe7);

        protected Rhino.PersistentSettings GetSettings()
            => Rhino.PersistentSettings.FromPlugInId(s_rhinocode);
    }
}
