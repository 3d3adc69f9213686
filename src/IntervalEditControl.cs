/*
 * Lays out a grouping's intervals as a row of rectangles between a left and a right button panel
 * and lets the user pick, add or delete intervals in it. It works on either a numeric grouping or
 * a string grouping, and where both are set, layout, adding and clicking test the string grouping
 * first. Each interval's width follows its size plus one, scaled to the free width. The rectangles
 * are cached in m_listSubAreas: ResetSegments drops the cache, and FindSubareas rebuilds it on the
 * next paint or mouse event. A change to the list or the selection raises the IntervalAdded event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using SysaVo.WinForms;
using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// T1 is the type of a numeric interval's Size, which the grouping turns into a double for
	/// layout; T0 only appears as the grouping's first type argument.
	/// </summary>
	internal class IntervalEditControl<T0, T1> : UserControl where T0 : struct, IComparable<T0>
	{
		private System.ComponentModel.IContainer components;

		private Panel m_panelUpperGroup;
		private Panel m_panelLowerGroup;
		private PictureBox m_pictureBoxUpperGroup;
		private PictureBox m_pictureBoxLowerGroup;
		private PictureBox m_pictureBoxAddBefore;
		private PictureBox m_pictureBoxAddAfter;
		private DataField.VariableSizeIntervalGrouping<T0, T1> m_varsizeIntervalGrouping;
		private DataField.IntervalDefinition<T1> m_varsizeIntervalDefinition;
		private StringDataField.IntervalGrouping m_stringIntervalGrouping;
		private StringDataField.IntervalDefinition m_stringIntervalDefinition;
		/// <summary>
		/// The segment under the cursor, compared by value against the cached rectangles; Empty
		/// means no hover frame is drawn.
		/// </summary>
		private Rectangle m_areaMouseHover = Rectangle.Empty;
		/// <summary>
		/// The rectangle drawn highlighted, set from the selected index when the layout is rebuilt
		/// or from the clicked segment; Empty draws no highlight.
		/// </summary>
		private Rectangle m_areaSelectedInterval = Rectangle.Empty;
		/// <summary>
		/// Null marks the layout as stale, so FindSubareas recomputes it.
		/// </summary>
		private List<Rectangle> m_listSubAreas = null;
		/// <summary>
		/// Raised on any selection or list change, including deletes and plain clicks, not only on
		/// additions.
		/// </summary>
		private EventHandler IntervalAddedEvent;
		private EventHandler UpperGroupClickedEvent;
		private EventHandler LowerGroupClickedEvent;

		#region Public Interface

        public IntervalEditControl() :
            base()
		{
			InitializeComponent();

			SetStyle (ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// AddStrip cuts the strip into 16x16 images from left to right, so the indices below
			// follow their order in the strip, which must hold at least four images.
			ImageList images = new ImageList();
			images.ColorDepth = ColorDepth.Depth32Bit;
			images.ImageSize = new Size (16, 16);
			images.Images.AddStrip(Resources.intervalEditImages);

			m_pictureBoxAddBefore.Image = images.Images[3];
			m_pictureBoxAddAfter.Image = images.Images[2];
			m_pictureBoxUpperGroup.Image = images.Images[0];
			m_pictureBoxLowerGroup.Image = images.Images[1];
		}

		public DataField.VariableSizeIntervalGrouping<T0, T1> GetNumericGrouping()
		{
			return m_varsizeIntervalGrouping;
		}

		/// <summary>
		/// Only a non-empty grouping selects its first interval and raises IntervalAdded; a null or
		/// empty one keeps the old selection. The segment cache is not cleared here; ResetSegments
		/// does that.
		/// </summary>
		public void SetNumericGrouping(DataField.VariableSizeIntervalGrouping<T0, T1> value)
		{
			m_varsizeIntervalGrouping = value;

			if (m_varsizeIntervalGrouping != null)
			{
				if (m_varsizeIntervalGrouping.Intervals.Count > 0)
				{
					SetNumericSelected(m_varsizeIntervalGrouping.Intervals[0]);
					if (IntervalAddedEvent != null) IntervalAddedEvent(this, EventArgs.Empty);
				}
			}
		}

		public DataField.IntervalDefinition<T1> GetNumericSelected()
		{
			return m_varsizeIntervalDefinition;
		}

		/// <summary>
		/// Only stores the value; callers repaint or raise events themselves.
		/// </summary>
		private void SetNumericSelected(DataField.IntervalDefinition<T1> value)
		{
			m_varsizeIntervalDefinition = value;
		}

		public StringDataField.IntervalGrouping GetStringGrouping()
		{
			return m_stringIntervalGrouping;
		}

		public void SetStringGrouping(StringDataField.IntervalGrouping value)
		{
			m_stringIntervalGrouping = value;

			if (m_stringIntervalGrouping != null)
			{
				if (m_stringIntervalGrouping.Intervals.Count > 0)
				{
					SetStringSelected(m_stringIntervalGrouping.Intervals[0]);
					if (IntervalAddedEvent != null) IntervalAddedEvent(this, EventArgs.Empty);
				}
			}
		}

		public StringDataField.IntervalDefinition GetStringSelected()
		{
			return m_stringIntervalDefinition;
		}

		private void SetStringSelected(StringDataField.IntervalDefinition value)
		{
			m_stringIntervalDefinition = value;
		}

		public void SubscribeIntervalAdded(EventHandler value)
		{
			IntervalAddedEvent += value;
		}

		public void UnsubscribeIntervalAdded(EventHandler value)
		{
			IntervalAddedEvent -= value;
		}

		public void SubscribeUpperGroupClicked(EventHandler value)
		{
			UpperGroupClickedEvent += value;
		}

		public void UnsubscribeUpperGroupClicked(EventHandler value)
		{
			UpperGroupClickedEvent -= value;
		}

		public void SubscribeLowerGroupClicked(EventHandler value)
		{
			LowerGroupClickedEvent += value;
		}

		public void UnsubscribeLowerGroupClicked(EventHandler value)
		{
			LowerGroupClickedEvent -= value;
		}

		/// <summary>
		/// The next FindSubareas call recomputes every rectangle, and Invalidate makes that happen
		/// on the next paint.
		/// </summary>
		public void ResetSegments()
		{
			m_listSubAreas = null;
			Invalidate();
		}

		/// <summary>
		/// The numeric selection is checked before the string one. After removal, the interval that
		/// slid into the removed slot is selected, or the last one if the removed interval was
		/// last. Example: with four intervals, deleting index 3 leaves three and selects Min(3, 2)
		/// = 2; deleting index 1 selects the interval that was at index 2.
		/// </summary>
		public void DeleteSelectedInterval()
		{
			bool intervalRemoved = false;

			if (GetNumericSelected() != null)
			{
				int startIndex = m_varsizeIntervalGrouping.Intervals.IndexOf(GetNumericSelected());
				m_varsizeIntervalGrouping.Intervals.Remove(GetNumericSelected());

				if (m_varsizeIntervalGrouping.Intervals.Count > 0)
				{
					SetNumericSelected(m_varsizeIntervalGrouping.Intervals[Math.Min(startIndex, m_varsizeIntervalGrouping.Intervals.Count-1)]);
				}
				else
				{
					SetNumericSelected(null);
				}

				intervalRemoved = true;
			}
			else
			{
				if (GetStringSelected() != null)
				{
					int startIndex = m_stringIntervalGrouping.Intervals.IndexOf(GetStringSelected());
					m_stringIntervalGrouping.Intervals.Remove(GetStringSelected());

					if (m_stringIntervalGrouping.Intervals.Count > 0)
					{
						SetStringSelected(m_stringIntervalGrouping.Intervals[Math.Min(startIndex, m_stringIntervalGrouping.Intervals.Count-1)]);
					}
					else
					{
						SetStringSelected(null);
					}

					intervalRemoved = true;
				}
			}

			if (intervalRemoved)
			{
				// Removing an interval shifts the segments, so the old rectangle would mark the
				// wrong place; the rebuild sets it again from the selected index.
				m_areaSelectedInterval = Rectangle.Empty;
				ResetSegments();
				if (IntervalAddedEvent != null) IntervalAddedEvent(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Private Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The lower panel docks left with Lower Group and Add Before, and the upper panel docks
		/// right with Add After and Upper Group. Each button is 18 px wide inside a 36 px panel,
		/// and the space between the panels holds the painted segments.
		/// </summary>
		private void InitializeComponent()
		{
			m_panelUpperGroup = new Panel();
			m_pictureBoxAddAfter = new PictureBox();
			m_pictureBoxUpperGroup = new PictureBox();
			m_panelLowerGroup = new Panel();
			m_pictureBoxAddBefore = new PictureBox();
			m_pictureBoxLowerGroup = new PictureBox();
			m_panelUpperGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxAddAfter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxUpperGroup)).BeginInit();
			m_panelLowerGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxAddBefore)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLowerGroup)).BeginInit();
			this.SuspendLayout();
			// 
			// m_panelUpperGroup
			// 
			m_panelUpperGroup.Controls.Add(this.m_pictureBoxAddAfter);
			m_panelUpperGroup.Controls.Add(this.m_pictureBoxUpperGroup);
			m_panelUpperGroup.Dock = System.Windows.Forms.DockStyle.Right;
			m_panelUpperGroup.Location = new System.Drawing.Point(206, 0);
			m_panelUpperGroup.Margin = new System.Windows.Forms.Padding(0);
			m_panelUpperGroup.Name = "m_panelUpperGroup";
			m_panelUpperGroup.Size = new System.Drawing.Size(36, 40);
			m_panelUpperGroup.TabIndex = 2;
			// 
			// m_pictureBoxUpperGroup
			// 
			m_pictureBoxUpperGroup.Dock = System.Windows.Forms.DockStyle.Right;
			m_pictureBoxUpperGroup.Location = new System.Drawing.Point(18, 0);
			m_pictureBoxUpperGroup.Name = "m_pictureBoxUpperGroup";
			m_pictureBoxUpperGroup.Size = new System.Drawing.Size(18, 40);
			m_pictureBoxUpperGroup.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			m_pictureBoxUpperGroup.TabIndex = 4;
			m_pictureBoxUpperGroup.TabStop = false;
			m_pictureBoxUpperGroup.Click += Action_UpperGroup;
			m_pictureBoxUpperGroup.MouseEnter += ShowControlBorder;
			m_pictureBoxUpperGroup.MouseLeave += HideControlBorder;
			// 
			// m_pictureBoxAddBefore
			// 
			m_pictureBoxAddBefore.Dock = System.Windows.Forms.DockStyle.Left;
			m_pictureBoxAddBefore.Location = new System.Drawing.Point(18, 0);
			m_pictureBoxAddBefore.Name = "m_pictureBoxAddBefore";
			m_pictureBoxAddBefore.Size = new System.Drawing.Size(18, 40);
			m_pictureBoxAddBefore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			m_pictureBoxAddBefore.TabIndex = 3;
			m_pictureBoxAddBefore.TabStop = false;
			m_pictureBoxAddBefore.Click += Action_AddBefore;
			m_pictureBoxAddBefore.MouseEnter += ShowControlBorder;
			m_pictureBoxAddBefore.MouseLeave += HideControlBorder;
			// 
			// m_panelLowerGroup
			// 
			m_panelLowerGroup.Controls.Add(this.m_pictureBoxAddBefore);
			m_panelLowerGroup.Controls.Add(this.m_pictureBoxLowerGroup);
			m_panelLowerGroup.Dock = System.Windows.Forms.DockStyle.Left;
			m_panelLowerGroup.Location = new System.Drawing.Point(0, 0);
			m_panelLowerGroup.Margin = new System.Windows.Forms.Padding(0);
			m_panelLowerGroup.Name = "m_panelLowerGroup";
			m_panelLowerGroup.Size = new System.Drawing.Size(36, 40);
			m_panelLowerGroup.TabIndex = 3;
			// 
			// m_pictureBoxAddAfter
			// 
			m_pictureBoxAddAfter.Dock = System.Windows.Forms.DockStyle.Right;
			m_pictureBoxAddAfter.Location = new System.Drawing.Point(0, 0);
			m_pictureBoxAddAfter.Name = "m_pictureBoxAddAfter";
			m_pictureBoxAddAfter.Size = new System.Drawing.Size(18, 40);
			m_pictureBoxAddAfter.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			m_pictureBoxAddAfter.TabIndex = 5;
			m_pictureBoxAddAfter.TabStop = false;
			m_pictureBoxAddAfter.Click += Action_AddAfter;
			m_pictureBoxAddAfter.MouseEnter += ShowControlBorder;
			m_pictureBoxAddAfter.MouseLeave += HideControlBorder;
			// 
			// m_pictureBoxLowerGroup
			// 
			m_pictureBoxLowerGroup.Dock = System.Windows.Forms.DockStyle.Left;
			m_pictureBoxLowerGroup.Location = new System.Drawing.Point(0, 0);
			m_pictureBoxLowerGroup.Name = "m_pictureBoxLowerGroup";
			m_pictureBoxLowerGroup.Size = new System.Drawing.Size(18, 40);
			m_pictureBoxLowerGroup.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			m_pictureBoxLowerGroup.TabIndex = 2;
			m_pictureBoxLowerGroup.TabStop = false;
			m_pictureBoxLowerGroup.Click += Action_LowerGroup;
			m_pictureBoxLowerGroup.MouseEnter += ShowControlBorder;
			m_pictureBoxLowerGroup.MouseLeave += HideControlBorder;
			// 
			// IntervalEditControl
			// 
			this.Controls.Add(m_panelLowerGroup);
			this.Controls.Add(m_panelUpperGroup);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "IntervalEditUserControl";
			this.Size = new System.Drawing.Size(242, 40);
			m_panelUpperGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxAddAfter)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxUpperGroup)).EndInit();
			m_panelLowerGroup.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxAddBefore)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxLowerGroup)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Computes the layout only while the cache is null, so repeated paints and mouse moves
		/// reuse one list.
		/// </summary>
		private List<Rectangle> FindSubareas()
		{
			if (m_listSubAreas == null)
			{
				m_listSubAreas = CalculateSubareas();
			}
			return m_listSubAreas;
		}

		/// <summary>
		/// Each interval weighs its size plus one, so a zero-size interval still gets room. A
		/// string interval's size is CompareText(From, To). The free width is the control width
		/// minus both panels and 2 px. Example: 242 - 36 - 36 - 2 = 168 px.
		/// </summary>
		private List<Rectangle> CalculateSubareas()
		{
			double htmlSizeSum = 0;
			int htmlSizeCount = 0;

			if (GetStringGrouping() != null)
			{
				// For strings, the group buttons are hidden the first time only, since they are
				// then invisible. This narrows both panels before the free width is measured.
				if (m_pictureBoxLowerGroup.Visible)
				{
					HideGroupButtons();
				}

				htmlSizeCount = m_stringIntervalGrouping.Intervals.Count;

				foreach(StringDataField.IntervalDefinition stringIntervalDefinition in m_stringIntervalGrouping.Intervals)
				{
					htmlSizeSum += m_stringIntervalGrouping.CompareText(stringIntervalDefinition.From, stringIntervalDefinition.To) + 1;
				}
			}
			else if (m_varsizeIntervalGrouping != null)
			{
				htmlSizeCount = m_varsizeIntervalGrouping.Intervals.Count;

				foreach (DataField.IntervalDefinition<T1> varsizeIntervalDefinition in m_varsizeIntervalGrouping.Intervals)
				{
					htmlSizeSum += m_varsizeIntervalGrouping.ConvertSizeToDouble(varsizeIntervalDefinition.Size) + 1d;
				}
			}

			Rectangle area = Bounds;

			// One pixel is taken off so the bottom edge of DrawRectangle, which reaches Y +
			// Height, stays inside the control.
			area.Height -= 1;
			area.Width -= m_panelUpperGroup.Width + m_panelLowerGroup.Width + 2;

			return InitializeSubareas(area, htmlSizeSum, htmlSizeCount);
		}

		/// <summary>
		/// Gives each interval a width of rect.Width * weight / sum, raised to a minimum of Min(10,
		/// width / count), then trims the row when the minimums push it past rect.Width. Rectangles
		/// start at the lower panel's width, so they are in control coordinates and match mouse
		/// locations. A zero sum, as with no intervals, returns an empty list, which also avoids
		/// dividing by a zero count.
		/// </summary>
		private List<Rectangle> InitializeSubareas (Rectangle rect, double htmlSizeSum, int htmlSizeCount)
		{
			List<Rectangle> list = new List<Rectangle>();

			// Is there work to do?
			if (htmlSizeSum > 0)
			{
				int enlargedCount = 0;
				int selectedIndex = -1;
				int offset = m_panelLowerGroup.Width;
				// Caps the minimum so that count times the minimum never exceeds the free width.
				int margin = Math.Min(10, (int) Math.Floor((double) rect.Width/(double) htmlSizeCount));

				if (GetStringGrouping() != null)
				{
					selectedIndex = m_stringIntervalGrouping.Intervals.IndexOf(GetStringSelected());

					foreach(StringDataField.IntervalDefinition stringIntervalDefinition in m_stringIntervalGrouping.Intervals)
					{
						double htmlSize = m_stringIntervalGrouping.CompareText(stringIntervalDefinition.From, stringIntervalDefinition.To) + 1;
						int subwidth = (int) Math.Round(rect.Width * htmlSize / htmlSizeSum);

						if (subwidth < margin)
						{
							enlargedCount++;
							subwidth = margin;
						}

						list.Add(new Rectangle(offset, 0, subwidth, rect.Height));

						offset += subwidth;
					}
				}
				else
				{
					selectedIndex = m_varsizeIntervalGrouping.Intervals.IndexOf(GetNumericSelected());

					foreach(DataField.IntervalDefinition<T1> varsizeIntervalDefinition in m_varsizeIntervalGrouping.Intervals)
					{
						double htmlSize = m_varsizeIntervalGrouping.ConvertSizeToDouble(varsizeIntervalDefinition.Size) + 1d;
						int subwidth = (int) Math.Round(rect.Width * htmlSize / htmlSizeSum);

						if (subwidth < margin)
						{
							enlargedCount++;
							subwidth = margin;
						}

						list.Add(new Rectangle(offset, 0, subwidth, rect.Height));

						offset += subwidth;
					}
				}

				// The offset started at the lower panel's width, so this turns it into the row's
				// total width.
				offset -= m_panelLowerGroup.Width;

				if ((offset - rect.Width) > 0)
				{
					// Spreads the overflow over the segments not raised to the minimum. Example:
					// free width 168 with weights 1, 1 and 98 (sum 100) gives 2 → 10, 2 → 10 and
					// 165, a total of 185. The overflow is 17 and one segment is not enlarged, so
					// marginX = 17. Only the third segment can lose 17 and stay at 10 px or more,
					// so it becomes 148 and the total is 168.
					int marginX = (int) Math.Ceiling ((double) (offset - rect.Width) / (double) Math.Max (1, htmlSizeCount - enlargedCount));

					// Each pass trims marginX from every segment that stays at least the minimum,
					// until the row fits. A pass that trims nothing halves marginX, and the loop
					// stops at 0 even if the row is still too wide.
					while (marginX > 0 && offset > rect.Width)
					{
						bool shrunk = false;

						for (int ix = 0; ix < list.Count && offset > rect.Width; ix++)
						{
							Rectangle rectCr = list[ix];

							if (rectCr.Width - marginX >= margin)
							{
								list.RemoveAt (ix);
								list.Insert (ix, new Rectangle (rectCr.X, rectCr.Y, rectCr.Width - marginX, rectCr.Height));

								offset -= marginX;
								shrunk = true;

								// Later segments move left by the same amount, so the row stays
								// gapless.
								for (int next = ix + 1; next < list.Count; next++)
								{
									Rectangle rectNext = list[next];

									list.RemoveAt (next);
									list.Insert (next, new Rectangle (rectNext.X - marginX, rectNext.Y, rectNext.Width, rectNext.Height));
								}
							}
						}

						if (!shrunk)
						{
							marginX /= 2;
						}
					}
				}

				// IndexOf gives -1 when nothing is selected, and then the stored highlight is left
				// as it is.
				if (selectedIndex >= 0)
				{
					m_areaSelectedInterval = list[selectedIndex];
				}
			}

			return list;
		}

		/// <summary>
		/// Shrinks each panel by its button's width so the segments can use the freed space.
		/// </summary>
		private void HideGroupButtons()
		{
			m_panelLowerGroup.Width -= m_pictureBoxLowerGroup.Width;
			m_panelUpperGroup.Width -= m_pictureBoxUpperGroup.Width;
			m_pictureBoxLowerGroup.Visible = false;
			m_pictureBoxUpperGroup.Visible = false;
		}

		private void HideControlBorders()
		{
			m_pictureBoxAddAfter.BorderStyle = BorderStyle.None;
			m_pictureBoxUpperGroup.BorderStyle = BorderStyle.None;
			m_pictureBoxAddBefore.BorderStyle = BorderStyle.None;
			m_pictureBoxLowerGroup.BorderStyle = BorderStyle.None;
		}

		#region - Event Handlers -

		/// <summary>
		/// Inserts an empty interval at the selected index, so it lands before the selection. With
		/// no selection, IndexOf's -1 is raised to 0 and the interval goes first. The new interval
		/// becomes the selection, and the cache rebuild highlights its rectangle.
		/// </summary>
		private void Action_AddBefore (object sender, EventArgs e)
		{
			m_pictureBoxLowerGroup.BackColor = SystemColors.Control;
			m_pictureBoxUpperGroup.BackColor = SystemColors.Control;

			if (GetStringGrouping() != null)
			{
				int index = Math.Max(0, m_stringIntervalGrouping.Intervals.IndexOf(GetStringSelected()));
				StringDataField.IntervalDefinition stringIntervalDefinition = new StringDataField.IntervalDefinition();

				m_stringIntervalGrouping.Intervals.Insert(index, stringIntervalDefinition);

				SetStringSelected(stringIntervalDefinition);
			}
			else
			{
				int index = Math.Max(0, m_varsizeIntervalGrouping.Intervals.IndexOf(GetNumericSelected()));
				DataField.IntervalDefinition<T1> varsizeIntervalDefinition = new DataField.IntervalDefinition<T1>();

				m_varsizeIntervalGrouping.Intervals.Insert(index, varsizeIntervalDefinition);

				SetNumericSelected(varsizeIntervalDefinition);
			}

			ResetSegments();

			if (IntervalAddedEvent != null)
			{
				IntervalAddedEvent(this, EventArgs.Empty);
			}
		}

		private void Action_AddAfter (object sender, EventArgs e)
		{
			m_pictureBoxLowerGroup.BackColor = SystemColors.Control;
			m_pictureBoxUpperGroup.BackColor = SystemColors.Control;

			if (GetStringGrouping() != null)
			{
				// With no selection, -1 + 1 = 0, so the interval is inserted first, as Add Before
				// does.
				int index = Math.Min(m_stringIntervalGrouping.Intervals.Count, m_stringIntervalGrouping.Intervals.IndexOf(GetStringSelected()) + 1);
				StringDataField.IntervalDefinition stringIntervalDefinition = new StringDataField.IntervalDefinition();

				m_stringIntervalGrouping.Intervals.Insert(index, stringIntervalDefinition);

				SetStringSelected(stringIntervalDefinition);
			}
			else
			{
				int index = Math.Min(m_varsizeIntervalGrouping.Intervals.Count, m_varsizeIntervalGrouping.Intervals.IndexOf(GetNumericSelected()) + 1);
				DataField.IntervalDefinition<T1> varsizeIntervalDefinition = new DataField.IntervalDefinition<T1>();
	
				m_varsizeIntervalGrouping.Intervals.Insert(index, varsizeIntervalDefinition);

				SetNumericSelected(varsizeIntervalDefinition);
			}

			ResetSegments();

			if (IntervalAddedEvent != null)
			{
				IntervalAddedEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Marks the upper button as the current choice and drops the segment highlight. In numeric
		/// mode it clears any selected interval and always raises UpperGroupClicked; in string mode
		/// only the colours change.
		/// </summary>
		private void Action_UpperGroup (object sender, EventArgs e)
		{
			m_pictureBoxLowerGroup.BackColor = SystemColors.Control;
			m_pictureBoxUpperGroup.BackColor = ControlStyleUtils.HighlightBackgroundColor;
			m_areaSelectedInterval = Rectangle.Empty;

			if (GetNumericGrouping() != null)
			{
				if (GetNumericSelected() != null)
				{
					SetNumericSelected(null);
					ResetSegments();
				}

				if (UpperGroupClickedEvent != null)
				{
					UpperGroupClickedEvent(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Mirrors Action_UpperGroup for the lower button and LowerGroupClicked.
		/// </summary>
		private void Action_LowerGroup (object sender, EventArgs e)
		{
			m_pictureBoxLowerGroup.BackColor = ControlStyleUtils.HighlightBackgroundColor;
			m_pictureBoxUpperGroup.BackColor = SystemColors.Control;
			m_areaSelectedInterval = Rectangle.Empty;

			if (GetNumericGrouping() != null)
			{
				if (GetNumericSelected() != null)
				{
					SetNumericSelected(null);
					ResetSegments();
				}

				if (LowerGroupClickedEvent != null)
				{
					LowerGroupClickedEvent(this, EventArgs.Empty);
				}
			}
		}

		#endregion Event Handlers

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);

			// Reaches here only while the control has focus.
			if (e.KeyCode == Keys.Delete)
			{
				DeleteSelectedInterval();
			}
		}


		protected override void OnMouseMove (MouseEventArgs e)
		{
			base.OnMouseMove (e);

			// The cursor is over the strip, so no button frame should remain.
			HideControlBorders();

			// Only a move onto a segment other than the stored hover sets the hover and repaints.
			// Every other move, including further moves inside the same segment, ends by clearing
			// the stored hover without a repaint.
			foreach (Rectangle rectangle in FindSubareas())
			{
				if (rectangle.Contains(e.Location))
				{
					if (m_areaMouseHover != rectangle)
					{
						m_areaMouseHover = rectangle;
						Invalidate();

						return;
					}
				}
			}

			m_areaMouseHover = Rectangle.Empty;
		}

        protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			// Counts the segments before the hit one. A miss leaves index at the segment count,
			// which is the interval count while the cache is current, so the selection is cleared.
			// Example: a click in the third segment gives index 2.
			int index = 0;
			bool saveChanges = false;

			m_areaSelectedInterval = Rectangle.Empty;

			foreach (Rectangle rectangle in FindSubareas())
			{
				if (rectangle.Contains(e.Location))
				{
					m_areaSelectedInterval = rectangle;
					m_pictureBoxLowerGroup.BackColor = SystemColors.Control;
					m_pictureBoxUpperGroup.BackColor = SystemColors.Control;

					break;
				}
				else
				{
					index++;
				}
			}

			if (GetStringGrouping() != null)
			{
				if (index < m_stringIntervalGrouping.Intervals.Count)
				{
					// Identity comparison, so re-clicking the selected interval changes nothing
					// and raises no event.
					if (!ReferenceEquals(GetStringSelected(), m_stringIntervalGrouping.Intervals[index]))
					{
						SetStringSelected(m_stringIntervalGrouping.Intervals[index]);
						saveChanges = true;
					}
				}
				else
				{
					if (GetStringSelected() != null)
					{
						SetStringSelected(null);
						saveChanges = true;
					}
				}
			}
			else if (m_varsizeIntervalGrouping != null)
			{
				if (index < m_varsizeIntervalGrouping.Intervals.Count)
				{
					if (!ReferenceEquals(GetNumericSelected(), m_varsizeIntervalGrouping.Intervals[index]))
					{
						SetNumericSelected(m_varsizeIntervalGrouping.Intervals[index]);
						saveChanges = true;
					}
				}
				else
				{
					if (GetNumericSelected() != null)
					{
						SetNumericSelected(null);
						saveChanges = true;
					}
				}
			}

			if (saveChanges == true)
			{
				Invalidate();
				if (IntervalAddedEvent != null) IntervalAddedEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Draws the frame of each sub-interval, the sub-interval under the mouse cursor and the selected sub-interval.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			if (GetNumericGrouping() == null && GetStringGrouping() == null)
			{
				return;
			}

			// With no segments, one blank frame spans the whole space between the panels; width
			// and height lose 1 px because DrawRectangle reaches one pixel past them.
			if (FindSubareas().Count == 0)
			{
				using (Pen pen = new Pen (ControlStyleUtils.BorderHoverColor))
				{
					int offset = m_panelLowerGroup.Width;
					int controlWidth = Width - m_panelUpperGroup.Width - m_panelLowerGroup.Width;
					Rectangle rect = new Rectangle (offset, 0, controlWidth - 1, Height - 1);

					e.Graphics.DrawRectangle (pen, rect);
					rect.Inflate (-1,-1);

					using (Brush whiteBrush = new SolidBrush (SystemColors.Window))
					{
						e.Graphics.FillRectangle (whiteBrush, rect);
					}
				}
			}

			using (Pen pen = new Pen (ControlStyleUtils.BorderHoverColor))
			{
				foreach (Rectangle rectangle in FindSubareas())
				{
					Rectangle rect = rectangle;

					// Neighbouring segments touch, so each frame's right edge lands on the next
					// one's left edge and they share that pixel column.
					e.Graphics.DrawRectangle (pen, rect);
					rect.Inflate (-1,-1);

					using (Brush whiteBrush = new SolidBrush (SystemColors.Window))
					{
						e.Graphics.FillRectangle (whiteBrush, rect);
					}
				}
			}

			if (m_areaMouseHover != Rectangle.Empty)
			{
				using (Pen pen = new Pen (ControlStyleUtils.BorderHoverColor))
				{
					Rectangle rect = m_areaMouseHover;

					// The hover frame is drawn 1 px inside the segment frame, so both stay
					// visible.
					rect.Inflate (-1,-1);
					e.Graphics.DrawRectangle (pen, rect);
				}
			}

			if (m_areaSelectedInterval != Rectangle.Empty)
			{
				using (Pen pen = new Pen (ControlStyleUtils.BorderHighlightColor))
				{
					Rectangle rect = m_areaSelectedInterval;

					e.Graphics.DrawRectangle (pen, rect);
					rect.Inflate (-1,-1);

					using (Brush brush = new SolidBrush (ControlStyleUtils.HighlightBackgroundColor))
					{
						e.Graphics.FillRectangle (brush, rect);
					}

					// Redrawing the frame on the inset rectangle after the fill gives the
					// selection a two-pixel border.
					e.Graphics.DrawRectangle (pen, rect);
				}
			}
		}

		private void HideControlBorder(object sender, EventArgs e)
		{
			HideControlBorders();
			Invalidate();
		}

		private void ShowControlBorder (object sender, EventArgs e)
		{
			// Clears every button frame first, so only the button under the cursor shows one.
			HideControlBorders();

			PictureBox control = (PictureBox) sender;

			control.BorderStyle = BorderStyle.FixedSingle;
			Invalidate (control.ClientRectangle);
		}

		/// <summary>
		/// It is used to clear the border shown behind the mouse pointer shape when the mouse leaves the control.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave (EventArgs e)
		{
			base.OnMouseLeave (e);

			HideControlBorders();

			m_areaMouseHover = Rectangle.Empty;
			Invalidate();
		}


		#endregion
	}
}
