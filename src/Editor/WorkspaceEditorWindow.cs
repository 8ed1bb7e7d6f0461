/*
 * Records an editor window's position and client size. The position is stored as an offset from
 * the top-left of its screen's working area. GetBoundedWindow turns that offset back into desktop
 * coordinates against the form's current screen, and returns Empty when no screen's working area
 * contains the result. Equality compares hash codes built from location and size.
 */
using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor
{
	internal class WorkspaceEditorWindow : ISerializable
	{
		public static WorkspaceEditorWindow Empty { get; } = new WorkspaceEditorWindow();

		public Point Location { get; private set; } = Point.Empty;
		public Size Size { get; private set; } = Size.Empty;

		[DataConstructorAttribute]
		public WorkspaceEditorWindow()
		{ }

		public WorkspaceEditorWindow(Point location, Size size)
		{
			// A zero size also drops the location, so a window with no size is stored with
			// Point.Empty.
			Location = size.IsZero ? Point.Empty : location;
			Size = size;
		}

		public WorkspaceEditorWindow(Form form)
		{
			// The owner's screen takes precedence, so a child window is measured against the same
			// screen as its owner.
			var screen = form.Owner?.Screen ?? form.Screen;

			// Example: a form at (1950, 40) on a screen whose working area starts at (1920, 0) is
			// stored as (30, 40).
			Location = form.ClientSize.IsZero ? Point.Empty : form.Location - (Point)screen.WorkingArea.TopLeft;
			Size = form.ClientSize;
		}

		/// <summary>
		/// Переводит в экранные координаты.
		/// </summary>
		public WorkspaceEditorWindow GetBoundedWindow(Form form)
		{
			var screen = form.Owner?.Screen ?? form.Screen;

			// Example: a stored (30, 40) against a working area at (1920, 0) becomes (1950, 40).
			// The result is kept only if some screen's working area contains that point.
			if (AdjustForDesktop(Location, screen, out var point, out var desktop))
			{
				return new WorkspaceEditorWindow(point, Size);
			}
			else return Empty;
		}

		private static bool AdjustForDesktop(Point location, Screen screen,
			out Point adjustedPoint, out Screen adjustedScreen)
		{
			adjustedScreen = null;
			adjustedPoint = default;

			var desktopPoint = (Point)screen.WorkingArea.TopLeft + location;
			var desktop = Screen.Screens.FirstOrDefault(s => s.WorkingArea.Contains(desktopPoint));

			if (desktop != null)
			{
				adjustedScreen = desktop;
				adjustedPoint = desktopPoint;
				return true;
			}
			else return false;
		}

		public static bool operator !=(WorkspaceEditorWindow left, WorkspaceEditorWindow right)
		{
			return !(left == right);
		}

		public static bool operator ==(WorkspaceEditorWindow left, WorkspaceEditorWindow right)
		{
			if (left is null)
			{
				if (right is null) return true;
				else return false;
			}
			else return left.Equals(right);
		}

		public bool Equals(WorkspaceEditorWindow other)
		{
			if (other is null) return false;
			return GetHashCode() == other.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as WorkspaceEditorWindow);
		}

		public override int GetHashCode()
		{
			return (17 * 23 + Location.GetHashCode()) * 23 + Size.GetHashCode();
		}

		public void Read(IReader reader)
		{
			// Missing keys leave the out values at 0. Absent coordinates or sizes therefore read
			// back as zero, matching the Point.Empty and Size.Empty values that Write omits.
			reader.TryReadInt32("x", out var x);
			reader.TryReadInt32("y", out var y);
			Location = new Point(x, y);

			reader.TryReadInt32("width", out var width);
			reader.TryReadInt32("height", out var height);
			Size = new Size(width, height);
		}

		public void Write(IWriter writer)
		{
			if (Location != Point.Empty)
			{
				writer.WriteInt32("x", Location.X);
				writer.WriteInt32("y", Location.Y);
			}
			if (Size != Size.Empty)
			{
				writer.WriteInt32("width", Size.Width);
				writer.WriteInt32("height", Size.Height);
			}
		}
	}
}
