/*
 * Defines a DataField for image columns. Values stored as Image, byte[] or System.Data.Linq.Binary
 * are turned into an Image or a byte array. Sorting, grouping, pivoting, filtering and leaf
 * operands are switched off, and the source property descriptor is wrapped so reads come back as
 * an Image. Cells are painted at DisplaySize when it is set, otherwise at the picture's own size.
 * A group's value is the value of its first row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed class ImageDataField : DataField
	{
		public ImageDataField()
		{
			// The parameterless constructor defaults Type to Image, while the other constructor
			// lets the caller declare byte[] or a Binary type instead.
			this.Type = typeof(Image);
		}

		public ImageDataField(Type type)
		{
			this.Type = type;
		}

		protected override bool IsSortableType
		{
			get { return false; }
		}

		protected override bool IsGroupableType
		{
			get { return false; }
		}

		protected override bool IsPivotableType
		{
			get { return false; }
		}

		protected override bool IsFilterableType
		{
			get { return false; }
		}

		public override Type Type
		{
			get { return base.Type; }

			set { base.Type = value; }
		}

		/// <summary>
		/// Null and DBNull give null, an Image is returned as is, and bytes are decoded. Any other
		/// type also gives null rather than throwing.
		/// </summary>
		public static Image GetImage(object value)
		{
			byte[] array;

			Image img;

			if ((value == null) || (value == DBNull.Value))
			{
				return null;
			}
			else if ((img = (value as Image)) != null)
			{
				return img;
			}
			else if ((array = (value as byte[])) != null)
			{
				// Image.FromStream throws if the bytes are not a readable image.
				return Image.FromStream(new MemoryStream(array));
			}
			else if ((value.GetType().FullName == "System.Data.Linq.Binary"))
			{
				array = ((value.GetType().InvokeMember("ToArray", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, value, null)) as byte[]);

				return Image.FromStream(new MemoryStream(array));
			}
			else
			{
				return null;
			}
		}

		public static byte[] GetImageArray(object value)
		{
			byte[] array;

			Image img;

			MemoryStream stream;

			if ((value == null) || (value == DBNull.Value))
			{
				return null;
			}
			else if ((img = (value as Image)) != null)
			{
				array = null;

				using (stream = new MemoryStream())
				{
					// Saving with RawFormat re-encodes the image in the format it was loaded from,
					// such as PNG or JPEG, rather than a fixed format.
					img.Save(stream, img.RawFormat);

					array = stream.ToArray();
				}

				return array;
			}
			else if ((array = (value as byte[])) != null)
			{
				return array;
			}
			else if ((value.GetType().FullName == "System.Data.Linq.Binary"))
			{
				return ((value.GetType().InvokeMember("ToArray", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, value, null)) as byte[]);
			}
			else
			{
				return null;
			}
		}

		public static bool SupportsDataType(Type type)
		{
			// The Nullable wrapper is removed first, so only Image, Binary and byte[] are
			// accepted.
			type = DataField.RemoveNullableDecorator(type);

			if (type == typeof(Image))
			{
				return true;
			}
			else if ((type.FullName == "System.Data.Linq.Binary"))
			{
				return true;
			}
			else if (type == typeof(byte[]))
			{
				return true;
			}

			return false;
		}

		private Size displaySize;

		public Size DisplaySize
		{
			get { return this.displaySize; }

			set { this.displaySize = value; }
		}

		/// <summary>
		/// A cell item that FormatStringExpander measures and paints. An empty FixedSize means the
		/// picture's own size is used.
		/// </summary>
		private class RenderableImage : FormatStringExpander.IRenderableItem
		{
			public Image Picture;

			public Size FixedSize;

			public RenderableImage()
			{
			}

			public RenderableImage(Size fixedSize)
			{
				this.FixedSize = fixedSize;
			}

			public void Paint(IGraphicsEx graphics, Font font, Brush brush, PointF location)
			{
				Size size;

				if ((this.Picture == null))
				{
					return;
				}

				// For example, with an empty FixedSize a 64x48 picture is drawn 64x48 at location.
				// With a DisplaySize of 32x32, the same picture is scaled into 32x32.
				size = (this.FixedSize.IsEmpty ? this.Picture.Size : this.FixedSize);

				graphics.DrawImage(this.Picture, new RectangleF(location, size));
			}

			private SizeF GetSize()
			{
				// FixedSize takes priority even with no picture, so the space stays reserved for
				// null cells while Paint draws nothing there.
				if ((this.FixedSize.IsEmpty == false))
				{
					return this.FixedSize;
				}
				else if ((this.Picture == null))
				{
					return SizeF.Empty;
				}
				else
				{
					return this.Picture.Size;
				}
			}

			public SizeF Measure(IGraphicsEx graphics, Font font)
			{
				return this.GetSize();
			}

			object FormatStringExpander.IRenderableItem.Value
			{
				get { return this.Picture; }

				// Going through GetImage lets byte[] or Binary cell values be stored as an Image.
				set { this.Picture = ImageDataField.GetImage(value); }
			}
		}

		protected internal override FormatStringExpander.IRenderableItem CreateRenderableItem()
		{
			return new RenderableImage(this.DisplaySize);
		}

		private class ImagePropertyDescriptor : TypedPropertyDescriptor
		{
			private PropertyDescriptor innerDescriptor;

			public ImagePropertyDescriptor(string name, Type type, PropertyDescriptor innerDescriptor) : base(name, type)
			{
				this.innerDescriptor = innerDescriptor;
			}

			public override object GetValue(object component)
			{
				if ((this.innerDescriptor != null))
				{
					return ImageDataField.GetImage(this.innerDescriptor.GetValue(component));
				}

				return null;
			}
		}

		protected internal override PropertyDescriptor[] PropertyDescriptors
		{
			get { return base.PropertyDescriptors; }

			set
			{
				// Only the first incoming descriptor is kept, wrapped so that GetValue yields an
				// Image. A null or empty array still installs a wrapper with no inner descriptor,
				// whose reads return null.
				if (((value != null) && (value.Length != 0)))
				{
					base.PropertyDescriptors = new PropertyDescriptor[] { new ImagePropertyDescriptor(this.DisplayName, this.Type, value[0]) } ;
				}
				else
				{
					base.PropertyDescriptors = new PropertyDescriptor[] { new ImagePropertyDescriptor(this.DisplayName, this.Type, null) } ;
				}
			}
		}

		protected internal override ILeafOperand CreateLeafOperand(object value)
		{
			return null;
		}

		protected internal override ILeafOperand CreateLeafOperand()
		{
			return null;
		}

		private IAggregationMethod<Image> aggregationMethod;

		private IAggregationMethod GetAggregationMethod()
		{
			// The FirstAggregationMethod is created once and then reused.
			if ((this.aggregationMethod == null))
			{
				this.aggregationMethod = new FirstAggregationMethod<Image>();
			}

			return this.aggregationMethod;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public override IAggregationMethod AggregationMethod
		{
			get { return this.GetAggregationMethod(); }

			// The aggregation is fixed; assigning any method throws.
			set { throw (new ArgumentException("ImageDataField cannot be aggregated")); }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[TypeConverter(typeof(ExpandableObjectConverter))]
		public override IGroupMembership GroupMembership
		{
			// Returns null because image fields cannot be grouped; assigning throws.
			get { return null; }

			set { throw (new ArgumentException("Cannot group by ImageDataField")); }
		}

		protected override IAggregationMethod[] DefaultAggregationMethodList
		{
			get { return new IAggregationMethod[0] ; }
		}

		protected override IGroupMembership[] DefaultGroupMembershipList
		{
			get { return new IGroupMembership[0] ; }
		}

		/// <summary>
		/// An empty group or a null first value falls back to NullValue unless NullUsage is
		/// Ignore, in which case null is kept.
		/// </summary>
		protected internal override object AggregateGroup(IDataGroup group)
		{
			object value = null;

			if ((group.Count > 0))
			{
				// Only the first row is read. For example, a group of three rows yields row 0's
				// image.
				value = this.GetValue(group[0]);
			}

			if (value == null)
			{
				if (this.NullUsage != NullUsage.Ignore)
				{
					value = this.NullValue;
				}
			}

			return value;
		}
	}
}
