/*
 * Runs the subclass's Validate on every text change and stores Ok, or a failed Result carrying the
 * thrown exception's message. It recolors the box before the base handler and Edited run.
 * UpdateErrorMark works out the current state by comparing each color with its error color, and it
 * saves a color only when that color is not already the error one. Error colors default to white
 * on red and, like the default text color, are replaced from the active theme in UpdateTheme.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;

using System;

namespace RhinoCodeEditor.Controls
{
    /// <summary>
    /// Represents a <see cref="TextBox"/> that implements <see cref="IValidatedContext"/>.
    /// </summary>
    public abstract class ValidatedTextBox : BaseTextBox, IValidatedContext
    {
        private Color _errorTextColor = Colors.White;
        private Color _errorColor = Colors.Red;

        private Color _defaultTextColor;
        private Color _defaultBackgroundColor;

        /// <inheritdoc/>
        protected ValidatedTextBox()
        {
        }

        /// <summary>
        /// Validates the text.
        /// </summary>
        public abstract void Validate();

        /// <inheritdoc/>
        public event ValidatedContextHandler Edited;

        /// <inheritdoc/>
        public Result Result { get; protected set; } = Result.Ok;

        /// <inheritdoc/>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            UpdateErrorMark();
        }

        /// <inheritdoc/>
        protected override void OnTextChanged(EventArgs e)
        {
            // Validation runs first so TextChanged and Edited listeners see the current Result.
            ValidateInput();
            base.OnTextChanged(e);
            OnEdited();
        }

        /// <summary>
        /// Validates the input.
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
                // Control did not validate, set error and return
                Result = Result.Fail(ex.Message);
                UpdateErrorMark();
                return;
            }
        }

        /// <summary>
        /// Called when edited.
        /// </summary>
        protected virtual void OnEdited()
        {
            Edited?.Invoke(this);
        }

        /// <inheritdoc/>
        public override void UpdateTheme()
        {
            base.UpdateTheme();

            var theme = ThemeRegistry.ActiveTheme;
            // Sets the text color that a later recovery may restore, replacing any color saved on
            // entering error.
            _defaultTextColor = theme.ActiveTextColor;
            _errorTextColor = theme.MessageTextColor;
            _errorColor = theme.MessageErrorColor;
        }

        /// <summary>
        /// Updates the error.
        /// </summary>
        void UpdateErrorMark()
        {
            if (Result.Success)
            {
                // The text color is reset only if it still shows the error color, so a color set
                // elsewhere in the meantime is kept.
                if (TextColor == _errorTextColor)
                    TextColor = _defaultTextColor;
                if (BackgroundColor != _errorColor)
                    return;
                BackgroundColor = _defaultBackgroundColor;
            }
            else
            {
                // Comparing with the error color stops a second failure from saving the error
                // color as the default.
                if (TextColor != _errorTextColor)
                {
                    _defaultTextColor = TextColor;
                    TextColor = _errorTextColor;
                }
                if (BackgroundColor == _errorColor)
                    return;
                _defaultBackgroundColor = BackgroundColor;
                BackgroundColor = _errorColor;
            }
        }
    }
}
