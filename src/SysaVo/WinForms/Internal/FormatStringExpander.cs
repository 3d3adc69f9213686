using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// The drawing surface renderable items paint on.
	/// </summary>
	public interface IGraphicsEx
	{
		void DrawString(string text, Font font, Brush brush, float x, float y, StringFormat format);
		void DrawImage(Image image, RectangleF rectangle);
	}

	/// <summary>
	/// Expands the <c>{Macro}</c> tokens of a title or format string through a callback.
	/// </summary>
	public class FormatStringExpander : ICloneable, IPersistable
	{
		/// <summary>
		/// Renders the token into the item; leaving the item null keeps the token's text.
		/// </summary>
		public delegate void MacroExpander(ref IRenderableItem item, Token token, CultureInfo culture);

		private string format;
		// Literal strings and tokens, in order; null until parsed.
		private List<object> parts;

		public FormatStringExpander()
		{
		}

		public FormatStringExpander(string format)
		{
			this.format = format;
		}

		/// <summary>
		/// The string holding the macros.
		/// </summary>
		public string Format
		{
			get { return format; }
			set
			{
				format = value;
				parts = null;
			}
		}

		/// <summary>
		/// Splits the format into literal text and tokens, unless done already.
		/// </summary>
		public void ParseXmlIfNeeded()
		{
			if (parts != null)
				return;
			parts = new List<object>();
			string text = format ?? string.Empty;
			int position = 0;
			while (position < text.Length)
			{
				int open = text.IndexOf('{', position);
				int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
				if (close < 0)
				{
					parts.Add(text.Substring(position));
					break;
				}
				if (open > position)
					parts.Add(text.Substring(position, open - position));
				parts.Add(new Token(text.Substring(open + 1, close - open - 1)));
				position = close + 1;
			}
		}

		/// <summary>
		/// Renders each part: literal text as a text item, each token through the callback.
		/// </summary>
		public IRenderableItem[] Expand(MacroExpander expandMacro, CultureInfo culture)
		{
			ParseXmlIfNeeded();
			List<IRenderableItem> items = new List<IRenderableItem>(parts.Count);
			foreach (object part in parts)
			{
				IRenderableItem item = null;
				Token token = part as Token;
				if (token != null)
					expandMacro(ref item, token, culture);
				if (item == null)
				{
					item = new TextItem();
					item.Value = token != null ? "{" + token.Value + "}" : part;
				}
				items.Add(item);
			}
			return items.ToArray();
		}

		/// <summary>
		/// The expanded format as a string.
		/// </summary>
		public string ExpandToString(MacroExpander expandMacro, CultureInfo culture)
		{
			StringBuilder result = new StringBuilder();
			foreach (IRenderableItem item in Expand(expandMacro, culture))
				result.Append(Convert.ToString(item.Value, culture));
			return result.ToString();
		}

		object ICloneable.Clone()
		{
			return MemberwiseClone();
		}

		void IPersistable.Save(IPersistWriter writer)
		{
			writer.Write("Format", format);
		}

		void IPersistable.Load(IPersistReader reader)
		{
			string value = null;
			if (reader.Read("Format", ref value) || (reader.Style & PersistStyle.ApplyProperties) == PersistStyle.None)
				Format = value;
		}

		/// <summary>
		/// A part of an expanded format that can be measured and painted.
		/// </summary>
		public interface IRenderableItem
		{
			void Paint(IGraphicsEx graphics, Font font, Brush brush, PointF location);
			SizeF Measure(IGraphicsEx graphics, Font font);
			object Value { get; set; }
		}

		/// <summary>
		/// A macro of the format: the name between the braces.
		/// </summary>
		public class Token
		{
			private readonly string value;

			public Token(string value)
			{
				this.value = value;
			}

			public string Value
			{
				get { return value; }
			}
		}

		/// <summary>
		/// An item rendered as text.
		/// </summary>
		public class TextItem : IRenderableItem
		{
			private object value;

			public TextItem()
			{
			}

			public object Value
			{
				get { return value; }
				set { this.value = value; }
			}

			public void Paint(IGraphicsEx graphics, Font font, Brush brush, PointF location)
			{
				if (value != null)
					graphics.DrawString(Convert.ToString(value), font, brush, location.X, location.Y, StringFormat.GenericDefault);
			}

			public SizeF Measure(IGraphicsEx graphics, Font font)
			{
				return value == null ? SizeF.Empty : (SizeF)TextRenderer.MeasureText(Convert.ToString(value), font);
			}
		}
	}
}
