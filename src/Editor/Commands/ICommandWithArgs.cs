/*
 * Command taking value-type arguments. Arguments is nullable so an unset value can be told apart,
 * and Execute receives them directly.
 */
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands;

internal interface ICommandWithArgs<TArgType> : ICommand where TArgType : struct
{
    TArgType? Arguments { get; set; }

    void Execute(TArgType args);
}
