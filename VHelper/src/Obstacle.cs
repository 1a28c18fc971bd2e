/*
 * Holds one obstacle's ID, name, colour, class ID, height, elevation, visibility and closed flags,
 * tag pairs and outline points as mutable fields with no checks. Colour starts at 51 and class ID
 * at 1, both flags start false, and the tag and outline lists start empty. The tag list stays the
 * same instance for the object's life and is handed out by reference, so callers fill it in place,
 * while the outline can be replaced whole.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public sealed class Obstacle
{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private long id;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int color = 51;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int classId = 1;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string name;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double height;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private double elevation;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Boolean isVisible = false;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Boolean isClosed = false;

		/// <summary>
		/// Readonly fixes the list instance, not its contents; GetTags returns this same list, so
		/// additions made through it are kept on the obstacle.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>();

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private List<Point> polygon = new List<Point>();

		public long ID
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public int GetColor()
		{
			return this.color;
		}

		public void SetColor(int value)
		{
			this.color = value;
		}

		public int GetClassId()
		{
			return this.classId;
		}

		public void SetClassId(int value)
		{
			this.classId = value;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public double GetHeight()
		{
			return this.height;
		}

		public void SetHeight(double value)
		{
			this.height = value;
		}

		public double GetElevation()
		{
			return this.elevation;
		}

		public void SetElevation(double value)
		{
			this.elevation = value;
		}

		public Boolean GetIsVisible()
		{
			return this.isVisible;
		}

		public void SetIsVisible(Boolean value)
		{
			this.isVisible = value;
		}

		public Boolean GetIsClosed()
		{
			return this.isClosed;
		}

		public void SetIsClosed(Boolean value)
		{
			this.isClosed = value;
		}

		internal List<KeyValuePair<string, string>> GetTags()
		{
			return this.tags;
		}

		/// <summary>
		/// Returns the stored list itself, so edits to it change this obstacle's outline.
		/// </summary>
		public List<Point> GetPolygon()
		{
			return this.polygon;
		}

		/// <summary>
		/// Accepts null, after which GetPolygon returns null too.
		/// </summary>
		public void SetPolygon(List<Point> value)
		{
			this.polygon = value;
		}
}
