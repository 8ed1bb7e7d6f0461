/*
 * Runs the subclass's Validate on each text or selection change. A thrown exception becomes a
 * failed Result carrying its message, and the control is marked white on red until a later check
 * passes. Validation runs before the base handler and Edited is raised last, so listeners of both
 * see the new Result.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;

using System;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Provides a way to edit an editor value of a specific type from a validated assets combo box.
    /// </summary>
    public abstract class ValidatedComboBox : BaseComboBox, IValidatedContext
    {
        /// <inheritdoc/>
        public event ValidatedContextHandler Edited;

        /// <inheritdoc/>
        public Result Result { get; protected set; } = Result.Ok;

        /// <inheritdoc />
        public ValidatedComboBox()
        {
            // Captured at construction, before any error coloring, and put back whenever
            // validation passes.
            _defaultTextColor = TextColor;
            Style = "dialogs.dropDown";
        }

        /// <inheritdoc />
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Reapplies the mark for the current Result once the control is shown.
            UpdateErrorMark();
        }

        /// <inheritdoc />
        protected override void OnTextChanged(EventArgs e)
        {
            ValidateInput();
            base.OnTextChanged(e);
            OnEdited();
        }

        /// <inheritdoc />
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            ValidateInput();
            base.OnSelectedIndexChanged(e);
            OnEdited();
        }

        /// <summary>
        /// Called when edited.
        /// </summary>
        protected virtual void OnEdited()
        {
            Edited?.Invoke(this);
        }

        /// <summary>
        /// Validates this item.
        /// </summary>
        protected abstract void Validate();

        /// <summary>
        /// Checks the validation.
        /// </summary>
        protected void ValidateInput()
        {
            try
            {
                Validate();
                Result = Result.Ok;
                UpdateErrorMark();
            }
            catch (Exception ex)
            {
                // The exception message becomes the Result's failure text.
                Result = Result.Fail(ex.Message);
                UpdateErrorMark();
                return;
            }
        }

        private Color _defaultTextColor;
        private Color _defaultBackgroundColor;

        /// <summary>
        /// Updates the error.
        /// </summary>
        void UpdateErrorMark()
        {
            if (Result.Success)
            {
                TextColor = _defaultTextColor;

                // Only a red background counts as the error mark, so any other background is left
                // as it is.
                if (BackgroundColor != Colors.Red)
                    return;
                BackgroundColor = _defaultBackgroundColor;
                return;
            }

            TextColor = Colors.White;
            // An already red background means the saved color dates from before the error, and
            // saving again would overwrite it with red.
            if (BackgroundColor == Colors.Red)
                return;
            _defaultBackgroundColor = BackgroundColor;
            BackgroundColor = Colors.Red;
        }
    }
}
