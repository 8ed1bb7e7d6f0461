/*
 * Runs the subclass's Validate on each selection change and stores an Ok Result, or a failed
 * Result with the exception's message when it throws, then raises Edited. A failure swaps in error
 * colors, which are white on red until UpdateTheme replaces them with the active theme's message
 * colors. The next passing check restores the colors saved when the error began. The errored flag
 * makes both swaps happen only on a transition.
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
    /// Represents a base editor for validated <see cref="DropDown"/>.
    /// </summary>
    public abstract class ValidatedDropDown : BaseDropDown, IValidatedContext
    {
        /// <summary>
        /// True while error colors are applied, and it guards both the saving and the restoring of
        /// colors.
        /// </summary>
        private bool errored;
        private Color _defaultTextColor;
        private Color _defaultBackgroundColor;

        /// <inheritdoc/>
        public event ValidatedContextHandler Edited;

        /// <inheritdoc/>
        public Result Result { get; protected set; } = Result.Ok;

        private Color _errorTextColor = Colors.White;
        private Color _errorColor = Colors.Red;

        /// <inheritdoc/>
        public ValidatedDropDown()
        {
            Style = "dialogs.dropDown";
        }

        /// <inheritdoc/>
        public override void UpdateTheme()
        {
            base.UpdateTheme();

            var theme = ThemeRegistry.ActiveTheme;
            // If the theme changes while errored, recovery restores this theme text color rather
            // than the one saved on entry. Error colors that are already applied stay until the
            // next transition.
            _defaultTextColor = theme.ActiveTextColor;
            _errorTextColor = theme.MessageTextColor;
            _errorColor = theme.MessageErrorColor;
        }

        /// <summary>
        /// Called when edited.
        /// </summary>
        protected virtual void OnEdited()
        {
            Edited?.Invoke(this);
        }

        /// <inheritdoc/>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            UpdateErrorMark();
        }

        /// <inheritdoc/>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Validation runs before the base call so selection-change listeners see the new
            // Result.
            ValidateInput();
            base.OnSelectedIndexChanged(e);
            Edited?.Invoke(this);
        }

        /// <summary>
        /// Validates this item.
        /// </summary>
        protected abstract void Validate();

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
                // Repeated failures keep the colors saved on the first failure, because
                // UpdateErrorMark does nothing while errored.
                UpdateErrorMark();
                return;
            }
        }

        private void UpdateErrorMark()
        {
            if (Result.Success)
            {
                if (!errored)
                    return;
                TextColor = _defaultTextColor;
                BackgroundColor = _defaultBackgroundColor;
                errored = false;
            }
            else
            {
                if (errored)
                    return;
                // The current colors are saved before being overwritten so that recovery can
                // restore them.
                _defaultTextColor = TextColor;
                _defaultBackgroundColor = BackgroundColor;
                TextColor = _errorTextColor;
                BackgroundColor = _errorColor;
                errored = true;
            }
        }
    }
}
