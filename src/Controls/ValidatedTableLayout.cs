using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;


namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Base for table layouts that validate their content; unlike the other validated controls,
    /// Result is not set here and Validate is not wrapped, so deriving types set Result and raise
    /// OnEdited themselves.
    /// </summary>
    public abstract class ValidatedTableLayout : BaseTableLayout, IValidatedContext
    {
        /// <summary>
        /// Validates the value in this control.
        /// </summary>
        public abstract void Validate();

        /// <summary>
        /// Raised when this editor's value is changed.
        /// </summary>
        public event ValidatedContextHandler Edited;

        /// <summary>
        /// Called when edited.
        /// </summary>
        protected virtual void OnEdited()
        {
            Edited?.Invoke(this);
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public Result Result { get; protected set; } = Result.Ok;
    }
}
